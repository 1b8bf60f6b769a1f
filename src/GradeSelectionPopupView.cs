/*
 * Runs a popup where the user picks a grade from a row of buttons and confirms it with an OK
 * button. Start subscribes to each grade button's clicks and preselects the first one. A click
 * moves the single selection and raises GradeButtonClicked, and OK raises OkButtonClicked with the
 * current choice. Both events pass a 1-based grade, which is the button index plus one. Populate
 * shows a programme's label and picks its image by course name, and ShowLoader toggles a blocking
 * overlay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using Polyglot;
using TMPro;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Programme.Model;

public class GradeSelectionPopupView : MonoBehaviour
{
    public Action<int> GradeButtonClicked;
    public Action<int> OkButtonClicked;
        
    [SerializeField]
    private List<GradeButton> gradeButtons;
    [SerializeField]
    private Button okButton;

    [SerializeField]
    private Image programmeImage;
    [SerializeField]
    private Sprite mathImage;
    [SerializeField]
    private Sprite readingImage;

    [SerializeField]
    private TextMeshProUGUI programmeLabel;

    [SerializeField]
    private GameObject blockingLoader;
        
    /// <summary>
    /// Stays -1 only until Start selects button 0.
    /// </summary>
    private int currentlySelectedButton = -1;
    
    /// <summary>
    /// A new dictionary is built on every read, and its only keys are "math" and "reading", so
    /// Populate throws KeyNotFoundException for any other Course value.
    /// </summary>
    private Dictionary<string, Sprite> imageLookup => new Dictionary<string, Sprite>
    {
        {"math", mathImage},
        {"reading", readingImage}
    };

    void Start()
    {
        InitButtons();
    }

    public void Populate(Programme programme)
    {
        programmeLabel.text = programme.Label;
        programmeImage.sprite = imageLookup[programme.Course];
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(programmeLabel.transform.parent.GetComponent<RectTransform>());
    }
        
    public void ShowLoader(bool show)
    {
        blockingLoader.SetActive(show);
    }

    private void InitButtons()
    {
        for (int i = 0; i < gradeButtons.Count; i++)
        {
            // Copies the loop variable so each lambda captures its own index rather than the
            // shared i.
            int buttonIndex = i;
            gradeButtons[i].OnPointerClickAsObservable().Subscribe(x => OnGradeButtonClicked(buttonIndex)).AddTo(this);
        }

        // Preselects the first button, so pressing OK without any grade click reports grade 1.
        SelectButton(0);
            
        okButton.onClick.AddListener(OnOkButtonClicked);
    }

    private void OnGradeButtonClicked(int index)
    {
        SelectButton(index);
        GradeButtonClicked?.Invoke(index + 1);
    }

    private void SelectButton(int index)
    {
        currentlySelectedButton = index;
        for (int i = 0; i < gradeButtons.Count; i++)
        {
            gradeButtons[i].SetSelected(index == i);
        }
    }

    private void OnOkButtonClicked()
    {
        OkButtonClicked?.Invoke(currentlySelectedButton + 1);
    }
}
