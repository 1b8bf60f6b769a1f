/*
 * Drives the programme tab buttons and the class dropdown of the teacher screen and re-raises
 * their input as index-based events. Start subscribes to every button and to the dropdown.
 * Populate labels the buttons by position and resets the highlight to the first tab, and
 * PopulateClassSelection fills the dropdown with shortened course names. The indices listeners
 * receive follow the order of the lists passed in.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Classroom;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class ClassProgrammeSelectionView : MonoBehaviour
    {
        public Action<int> ProgrammeButtonClicked;
        public Action<int> ClassSelectionChanged;

        [SerializeField] private ToggleHighlightView toggleHighlightView = null;
        [SerializeField] private List<ProgrammeSelectionButton> buttons = null;
        [SerializeField] private TMP_Dropdown classSelection = null;

        /// <summary>
        /// Dropdown entries longer than this are cut so that they are exactly this many characters
        /// long, ellipsis included.
        /// </summary>
        private const int courseCharacterLimit = 16;

        private void Start ()
        {
            // loop through buttons add on programme button listener
            foreach (var button in buttons)
            {
                button.OnProgrammeButtonClicked += OnProgrammeButtonClicked;
            }

            classSelection.onValueChanged.AddListener(OnClassSelectionChanged);

            // Rebuild layout to ensure ToggleHighlight is RectMatched at correct size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(buttons[0].transform.parent as RectTransform);
        }

        public void Populate (List<Programme.Model.Programme> programmes)
        {
            // Iterates over the buttons, not the programmes, so the list must hold at least as
            // many programmes as there are buttons; extra programmes get no button.
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Populate(programmes[i].Label, i);
            }

            // Rebuild layout to ensure ToggleHighlight is RectMatched at correct size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(buttons[0].transform.parent as RectTransform);
            toggleHighlightView.ResizeAndPositionMatch();

            // Resets to the first tab without animation, since the highlight was only just
            // resized.
            HighlightButton(0, false);
        }

        public void PopulateClassSelection (List<CourseData> courseData)
        {
            classSelection.ClearOptions();

            var classNames = new List<string>();

            foreach (var course in courseData)
            {
                classNames.Add(TruncateText(course.Name, courseCharacterLimit));
            }

            classSelection.AddOptions(classNames);
            classSelection.RefreshShownValue();
        }

        /// <summary>
        /// index must be a valid option index. Assigning value fires onValueChanged when it differs
        /// from the current selection, which in turn raises ClassSelectionChanged.
        /// </summary>
        public void SelectClassByIndex (int index)
        {
            if (classSelection.options[index] != null)
            {
                classSelection.value = index;
            }
        }

        private void OnProgrammeButtonClicked (int programmeIndex)
        {
            // Unlike the reset in Populate, a click moves the highlight with animation.
            HighlightButton(programmeIndex, true);

            ProgrammeButtonClicked?.Invoke(programmeIndex);
        }

        private void OnClassSelectionChanged (int classIndex)
        {
            ClassSelectionChanged?.Invoke(classIndex);
        }

        public void HighlightButton (int index, bool useAnimation = true)
        {
            toggleHighlightView.HighlightButton(index, useAnimation);
        }

        public void UpdateInteractionState (bool isInteractable)
        {
            foreach (var button in buttons)
            {
                button.UpdateState(isInteractable);
            }

            classSelection.interactable = isInteractable;
        }

        /// <summary>
        /// Example with limit 16: a 20-character name keeps its first 13 characters plus three
        /// dots, giving 16; a name of 16 characters or fewer is returned unchanged.
        /// </summary>
        private string TruncateText (string text, int characterLimit)
        {
            if (text.Length <= characterLimit)
            {
                return text;
            }

            return text.Substring(0, characterLimit - 3) + "...";
        }
    }
}
