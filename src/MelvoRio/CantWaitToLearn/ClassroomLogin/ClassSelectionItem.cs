/*
 * Shows one class's name and description beside a toggle. When the toggle turns on, it raises
 * ClassSelected with the class it was given. Populate must run before the toggle can turn on, or
 * the raised class is null.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Classroom;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
  public class ClassSelectionItem : MonoBehaviour
  {
    public Action<CWTLClass> ClassSelected;

    public Toggle SelectionToggle => selectionToggle;

    [SerializeField]
    TextMeshProUGUI nameLabel;

    [SerializeField]
    TextMeshProUGUI descripionLabel;

    [SerializeField]
    Toggle selectionToggle;

    CWTLClass cwtlClass;

    void Start()
    {
      selectionToggle.onValueChanged.AddListener(OnToggleChanged);
    }

    void OnDestroy()
    {
      selectionToggle.onValueChanged.RemoveAllListeners();
      ClassSelected = null;
    }

    public void SetToggleGroup(ToggleGroup group)
    {
      selectionToggle.group = group;
    }

    public void Populate(CWTLClass cwtlClass)
    {
      this.cwtlClass = cwtlClass;

      nameLabel.text = cwtlClass.Name;
      descripionLabel.text = cwtlClass.Description;
    }

    void OnToggleChanged(bool value)
    {
      // Only the switch to on is reported. In a ToggleGroup, picking another item turns this one
      // off and fires false, which is ignored here.
      if (value)
        ClassSelected?.Invoke(cwtlClass);
    }
  }
}
