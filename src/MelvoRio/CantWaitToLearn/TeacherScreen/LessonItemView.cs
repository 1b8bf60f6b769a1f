/*
 * Displays one lesson as a collapsible entry: a numbered label, a localized description and a list
 * of exercise views cloned from a hidden template. Populate awaits each exercise in turn, so the
 * order of the list follows the lesson configuration. Expand, Collapse and ToggleExpansion switch
 * the exercises' active state together with the arrow rotation. The height getters report
 * measurements of the built layout to other views.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Polyglot;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Grades;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class LessonItemView : MonoBehaviour
    {
        [SerializeField] private LocalizedTextMeshProUGUI lessonLabelTextField = null;
        [SerializeField] private LocalizedTextMeshProUGUI lessonDescriptionTextField = null;
        [SerializeField] private RectTransform rectTransform = null;

        [SerializeField] private VerticalLayoutGroup verticalLayoutGroup = null;
        [SerializeField] private RectTransform exerciseContainer = null;
        [SerializeField] private ExerciseItemView exerciseItemTemplate = null;
        [SerializeField] private Button button = null;
        [SerializeField] private RectTransform collapseArrowTransform = null;

        [Inject] private DiContainer diContainer = null;
        public Button Button => button;

        private bool isExpanded = false;
        /// <summary>
        /// The setter also starts the arrow animation, so every state change should go through this
        /// property rather than the field.
        /// </summary>
        public bool IsExpanded
        {
            get => isExpanded;
            private set
            {
                isExpanded = value;
                UpdateCollapseArrow();
            }
        }

        /// <summary>
        /// Populate only appends to this list, so calling it twice on one view adds a second set of
        /// exercises.
        /// </summary>
        private List<ExerciseItemView> exerciseItemViews = new List<ExerciseItemView>();

        public async UniTask Populate (Lesson lesson, int lessonIndex)
        {
            await InitializeExercises(lesson.Configuration);
            lessonLabelTextField.SetParameters(lessonIndex);
            lessonDescriptionTextField.Key = lesson.DescriptionLocalizationKey;
        }

        public Vector2 GetSizeDelta ()
        {
            return rectTransform.sizeDelta;
        }

        /// <summary>
        /// Height above the first exercise: label height plus layout spacing plus description
        /// height, for example 40 + 10 + 60 = 110.
        /// </summary>
        public float GetLessonCheckmarkSpaceHeight ()
        {
            return lessonLabelTextField.GetComponent<RectTransform>().sizeDelta.y +
                verticalLayoutGroup.spacing +
                lessonDescriptionTextField.GetComponent<RectTransform>().sizeDelta.y;
        }

        /// <summary>
        /// Keys are exercise ids, so two exercises sharing an id make ToDictionary throw. Heights
        /// are current sizeDelta values and depend on the layout having been built.
        /// </summary>
        public Dictionary<string, float> GetExerciseHeights ()
        {
            return exerciseItemViews.ToDictionary(
                (exerciseItemView) => exerciseItemView.ExerciseId, 
                (exerciseItemView) => exerciseItemView.SizeDelta.y
                );
        }

        public void ToggleExpansion ()
        {
            if (IsExpanded)
            {
                Collapse();
            }
            else
            {
                Expand();
            }
        }

        public void Expand ()
        {
            SetExercisesVisible(true);
            IsExpanded = true;
        }

        public void Collapse ()
        {
            SetExercisesVisible(false);
            IsExpanded = false;
        }

        private void SetExercisesVisible (bool visible)
        {
            foreach (var exerciseItemView in exerciseItemViews)
            {
                exerciseItemView.gameObject.SetActive(visible);
            }
        }

        private async UniTask InitializeExercises (IEnumerable<ButtonConfig> exercises)
        {
            // Hidden so the template itself never shows up as an exercise.
            exerciseItemTemplate.gameObject.SetActive(false);

            foreach (var exercise in exercises)
            {
                // Awaited one at a time: each icon load finishes before the next item is created.
                var exerciseItem = await CreateExerciseItem(exercise);
                exerciseItemViews.Add(exerciseItem);
            }
        }

        private async UniTask<ExerciseItemView> CreateExerciseItem (ButtonConfig exercise)
        {
            var exerciseItem = diContainer.InstantiatePrefabForComponent<ExerciseItemView>(exerciseItemTemplate, exerciseContainer);
            await exerciseItem.Populate(exercise);

            return exerciseItem;
        }

        private void UpdateCollapseArrow()
        {
            // 0 degrees when collapsed and 180 when expanded, tweened over 0.3 seconds.
            int targetRotation = 0;

            if (IsExpanded)
            {
                targetRotation = 180;
            }

            collapseArrowTransform.DORotate(new Vector3(0, 0, targetRotation), 0.3f);
        }
    }
}
