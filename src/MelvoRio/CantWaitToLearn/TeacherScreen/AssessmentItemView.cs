/*
 * Fills one assessment row's label from a lesson and reports the row's size to whatever lays the
 * rows out. The injected localization provider must be set before Populate runs.
 */
using Polyglot;
using TMPro;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class AssessmentItemView : MonoBehaviour
    {
        [SerializeField] private LocalizedTextMeshProUGUI labelTextField = null;
        [SerializeField] private RectTransform rectTransform = null;

        [Inject] private LocalizationProvider localizationProvider = null;

        /// <summary>
        /// Resolves the localized description text first, then hands the row number and that text
        /// to the label as its format parameters.
        /// </summary>
        public void Populate (Lesson assessment, int index)
        {
            var lessonLabelText = localizationProvider.GetText(assessment.DescriptionLocalizationKey);
            labelTextField.SetParameters(index, lessonLabelText);
        }

        public Vector2 GetSizeDelta ()
        {
            return rectTransform.sizeDelta;
        }
    }
}
