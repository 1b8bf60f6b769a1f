/*
 * Shows one student's progress through one lesson on the teacher screen: a lesson checkmark, a
 * background tint, markers for the placement starting point and for lessons before it, and one
 * cloned checkmark per exercise in a column that can be shown or hidden. SetProgress must run
 * first because it rebuilds the per-exercise checkmarks that ShowAsBeforeStartingPoint and
 * ShowExerciseCheckmarks loop over. The Image.enabled flags of the lesson checkmark and the
 * behind-placement marker store state. Their GameObject active flags control what is drawn now, so
 * the exercise column can hide those markers and HideExerciseCheckmarks can bring them back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class StudentLessonProgressionView : MonoBehaviour
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image lessonCheckmark;
        [SerializeField] private Image inProgressImage;
        [SerializeField] private Image exerciseCheckmarkTemplate;
        [SerializeField] private Image startingPointIndicatorImage;
        [SerializeField] private Image lessonBehindPlacementImage;

        [SerializeField] private RectTransform exerciseCheckmarkTopMarginSpacer;
        [SerializeField] private RectTransform exerciseCheckmarkContainer;

        /// <summary>
        /// Keyed by the lesson configuration's ExerciseId and rebuilt from scratch on every
        /// SetProgress call.
        /// </summary>
        private Dictionary<string, Image> exerciseCheckmarksByExerciseId = new Dictionary<string, Image>();

        private void Awake()
        {
            // Instantiate copies the active state, so every clone starts inactive and is switched
            // on when it is created, while the template itself stays hidden.
            exerciseCheckmarkTemplate.gameObject.SetActive(false);
        }

        private void Start()
        {
            // Start runs once before the first frame update, so a ShowExerciseCheckmarks call made
            // before that would be undone here.
            exerciseCheckmarkContainer.gameObject.SetActive(false);
        }

        public void SetProgress(Lesson curriculumLesson, LessonProgress lessonProgress, bool lastPlayedLesson)
        {
            if (curriculumLesson == null || lessonProgress == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot show progress for lessons that are null.");
                return;
            }

            // Both queries are lazy and are evaluated again for each mandatory exercise below.
            var mandatoryExercises = curriculumLesson.Configuration.Where((exercise) => exercise.IsMandatory);
            var completedExercises = lessonProgress.Games.Values.Where((exercise) => exercise.IsCompleted);

            // True when every mandatory exercise has a completed game with the same id, and a
            // lesson with no mandatory exercises counts as completed. Example: mandatory a and b
            // with only a completed gives false.
            bool lessonCompleted = mandatoryExercises
                .All((mandatoryExercise) => completedExercises
                    .Any((completedExercise) => completedExercise.Id == mandatoryExercise.ExerciseId)
                );

            // The enabled flag records completion for later calls, and the active flag decides
            // what is drawn right now.
            lessonCheckmark.enabled = lessonCompleted;
            lessonCheckmark.gameObject.SetActive(lessonCompleted);
            if (lessonCompleted)
            {
                // An incomplete lesson keeps whatever background it already has, because no color
                // is reset here.
                backgroundImage.color = new Color(0.3215686f, 0.7921569f, 0.5372549f, 1f);
            }

            // The checkmarks must exist before SetProgressForExercises can enable them.
            EnsureCheckmarksForExercisesInLesson(curriculumLesson);
            SetProgressForExercises(lessonProgress);
        }

        public void ShowAsStartingPoint(bool show)
        {
            startingPointIndicatorImage.enabled = show;
            startingPointIndicatorImage.gameObject.SetActive(show);
        }

        public void ShowAsBeforeStartingPoint(bool show)
        {
            // Greys out the background, the lesson checkmark and every exercise checkmark. Passing
            // false does not restore the earlier colors.
            if(show)
            {
                backgroundImage.color = new Color(0.9098039f, 0.9098039f, 0.9098039f, 1f);
                lessonCheckmark.color = new Color(0.6627451f, 0.6627451f, 0.6627451f, 1f);

                foreach (var checkmarkById in exerciseCheckmarksByExerciseId)
                {
                    string exerciseId = checkmarkById.Key;
                    Image exerciseCheckmark = checkmarkById.Value;

                    exerciseCheckmark.color = new Color(0.6627451f, 0.6627451f, 0.6627451f, 1f);
                }
            }
            // A completed lesson never shows the behind-placement marker, whatever the value of
            // show.
            if (lessonCheckmark.enabled)
            {
                return;
            }

            lessonBehindPlacementImage.enabled = show;
            lessonBehindPlacementImage.gameObject.SetActive(show);
        }

        public void ShowExerciseCheckmarks(float topMargin, Dictionary<string, float> heightsByExerciseId)
        {
            // Only the height changes, and the spacer keeps its current width.
            exerciseCheckmarkTopMarginSpacer.sizeDelta = new Vector2(exerciseCheckmarkTopMarginSpacer.sizeDelta.x, topMargin);
            foreach (var heightByExerciseId in exerciseCheckmarksByExerciseId)
            {
                string exerciseId = heightByExerciseId.Key;
                Image exerciseCheckmark = heightByExerciseId.Value;

                // heightsByExerciseId must contain every exercise id of the current lesson,
                // otherwise the indexer throws KeyNotFoundException.
                float height = heightsByExerciseId[exerciseId];
                exerciseCheckmark.rectTransform.sizeDelta = new Vector2(exerciseCheckmark.rectTransform.sizeDelta.x, height);
            }

            // The lesson markers are hidden but their enabled flags are kept, so
            // HideExerciseCheckmarks can restore them.
            lessonBehindPlacementImage.gameObject.SetActive(false);
            lessonCheckmark.gameObject.SetActive(false);
            exerciseCheckmarkContainer.gameObject.SetActive(true);
        }

        public void SetUninitialized()
        {
            lessonBehindPlacementImage.gameObject.SetActive(false);
            lessonCheckmark.gameObject.SetActive(false);
            exerciseCheckmarkContainer.gameObject.SetActive(false);
        }

        public void HideExerciseCheckmarks()
        {
            // Restores the lesson checkmark from its stored enabled flag. The behind-placement
            // marker is restored only when the lesson is not completed, so the two are never shown
            // together.
            lessonCheckmark.gameObject.SetActive(lessonCheckmark.enabled);
            if (!lessonCheckmark.enabled)
            {
                lessonBehindPlacementImage.gameObject.SetActive(lessonBehindPlacementImage.enabled);
            }
            exerciseCheckmarkContainer.gameObject.SetActive(false);
        }

        public void SetBackgroundColor(Color color)
        {
            backgroundImage.color = color;
        }

        private void EnsureCheckmarksForExercisesInLesson(Lesson lesson)
        {
			foreach (var checkmarkEntry in exerciseCheckmarksByExerciseId)
			{
                // Destroy takes effect at the end of the frame, but the dictionary is cleared at
                // once so no old entry is reused.
                GameObject.Destroy(checkmarkEntry.Value.gameObject);
			}
            exerciseCheckmarksByExerciseId.Clear();

			foreach (var exercise in lesson.Configuration)
			{
                Image exerciseCheckmark = GameObject.Instantiate(exerciseCheckmarkTemplate, exerciseCheckmarkContainer);
                exerciseCheckmark.gameObject.SetActive(true);
                // Add throws ArgumentException if the configuration repeats an ExerciseId.
                exerciseCheckmarksByExerciseId.Add(exercise.ExerciseId, exerciseCheckmark);
			}
		}

        private void SetProgressForExercises(LessonProgress lessonProgress)
        {
            foreach (var checkmarkById in exerciseCheckmarksByExerciseId)
            {
                string exerciseId = checkmarkById.Key;
                Image exerciseCheckmark = checkmarkById.Value;

                // An exercise with no game entry shows no checkmark. Any other exercise is enabled
                // exactly when its game is completed.
                if (lessonProgress.Games.ContainsKey(exerciseId) == false)
                {
                    exerciseCheckmark.enabled = false;
                    continue;
                }

                var exerciseProgress = lessonProgress.Games[exerciseId];
                exerciseCheckmark.enabled = exerciseProgress.IsCompleted;
            }
        }
    }
}
