/*
 * Builds the class list from a prefab and passes UI events to subscribers as plain actions. Every
 * item's toggle joins one ToggleGroup, so selecting one item clears the rest, and item picks
 * surface through ClassSelected. Populate clears old items first, so calling it again replaces the
 * list instead of appending to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Classroom;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
  public class ClassroomSelectionView : MonoBehaviour
  {
    public Action<CWTLClass> ClassSelected;
    public Action ConfirmButtonPushed;
    public Action RefreshButtonPushed;
    public Action BackButtonPushed;

    [SerializeField]
    GameObject classItemPrefab;

    [SerializeField]
    Transform classContent;

    [SerializeField]
    ToggleGroup toggleGroup;

    [SerializeField]
    Button ConfirmButton;

    [SerializeField]
    GameObject NoClassesPanel;

    [SerializeField]
    Button RefreshButton;

    [SerializeField]
    Button BackButton;

    List<ClassSelectionItem> classSelectionItems = new List<ClassSelectionItem>();

    void Start()
    {
      ConfirmButton.onClick.AddListener(OnConfirmButtonPushed);
      RefreshButton.onClick.AddListener(OnRefreshButtonPushed);
      BackButton.onClick.AddListener(OnBackButtonPushed);
    }

    void OnDestroy()
    {
      ConfirmButton.onClick.RemoveAllListeners();
      RefreshButton.onClick.RemoveAllListeners();
      BackButton.onClick.RemoveAllListeners();
    }

    void Update()
    {
    }

    public void ShowNoClassesPanel(bool show)
    {
        NoClassesPanel.SetActive(show);
        // Refresh can be clicked only while the no-classes panel shows. For example, after three
        // classes load, the controller passes false and Refresh is disabled.
        RefreshButton.interactable = show;
    }

    public void OnRefreshButtonPushed()
    {
        // Disabling the button before invoking blocks repeated presses while the refresh runs.
        // ShowNoClassesPanel enables it again only if the new list is still empty.
        RefreshButton.interactable = false;
        RefreshButtonPushed?.Invoke();
    }

    public void EnableConfirmButton(bool enable)
    {
        // The button is hidden as well as made non-interactive, so it is absent rather than greyed
        // out.
        ConfirmButton.gameObject.SetActive(enable);
        ConfirmButton.interactable = enable;
    }

    public void Populate(List<CWTLClass> classes)
    {
      Clear();

      foreach (var cwtlClass in classes)
      {
        var classSelectionItem = Instantiate(classItemPrefab, classContent).GetComponent<ClassSelectionItem>();
        classSelectionItem.SetToggleGroup(toggleGroup);
        classSelectionItem.Populate(cwtlClass);
        classSelectionItem.ClassSelected += OnClassSelected;

        classSelectionItems.Add(classSelectionItem);
      }
    }

    public void Clear()
    {
      foreach (var classSelection in classSelectionItems)
      {
        // Destroy takes effect at the end of the frame. Each item's OnDestroy then drops its
        // listeners and its ClassSelected subscribers.
        Destroy(classSelection.gameObject);
      }

      // A new list is assigned because the old one was only iterated, and its entries are about to
      // be destroyed.
      classSelectionItems = new List<ClassSelectionItem>();
    }

    void OnClassSelected(CWTLClass cwtlClass)
    {
      ClassSelected?.Invoke(cwtlClass);
    }

    void OnConfirmButtonPushed()
    {
      ConfirmButtonPushed?.Invoke();
    }

    void OnBackButtonPushed()
    {
      BackButtonPushed?.Invoke();
    }
  }
}
