/*
 * Renders one student's assessment cell: either a failed look, or a neutral look with up to three
 * attempt dots and a completion checkmark. SetUninitialized shows the empty state and SetProgress
 * applies a result. Both rely on the dots being built lazily from the first child of the dot
 * container.
 */
using IEnumerableExtensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class StudentAssessmentProgressionView : MonoBehaviour
    {
        [SerializeField] private Image checkmark = null;
        [SerializeField] private RectTransform remainingAttemptContainer = null;
        [SerializeField] private RectTransform notPlayedOrCompletedAppearance = null;
        [SerializeField] private RectTransform failedAppearance =null;

        private List<Image> remainingAttemptImages = null;

        public void SetProgress (UserProgressData userProgressData, LessonProgress lessonProgress)
        {
            // Only the first game entry of the lesson is read.
            var exerciseProgress = lessonProgress.Games.Values.FirstOrDefault();

            // Any incorrect interaction shows the failed look and returns early, leaving the dots
            // and the checkmark as they were.
            if (exerciseProgress.incorrectIteractions > 0)
            {
                notPlayedOrCompletedAppearance.gameObject.SetActive(false);
                failedAppearance.gameObject.SetActive(true);
                return;
            }

            EnsureRemainingAttemptDotsCreated();
            // Stars give the number of dots to light. With 0 stars the dots keep their previous
            // state, which after SetUninitialized is all hidden.
            if (exerciseProgress.Stars > 0)
            {
                SetAttemptsRemaining(exerciseProgress.Stars);

            }
               
            // Checked when this exercise is a completed assessment, or when the whole lesson is
            // completed.
            if ((exerciseProgress.IsCompleted && exerciseProgress.IsAssessment) || lessonProgress.IsCompleted)
            {
                checkmark.gameObject.SetActive(true);
            }
            else
            {
                checkmark.gameObject.SetActive(false);
            }

            notPlayedOrCompletedAppearance.gameObject.SetActive(true);
            failedAppearance.gameObject.SetActive(false);
        }

        public void SetUninitialized()
        {
            EnsureRemainingAttemptDotsCreated();

            SetAttemptsRemaining(0);
            checkmark.gameObject.SetActive(false);
            failedAppearance.gameObject.SetActive(false);
        }

        private void SetAttemptsRemaining (int attemptsRemaining)
        {
            // Example: a count of 2 lights dots 0 and 1 and hides dot 2.
            foreach ((var remainingAttemptDot, int index) in remainingAttemptImages.WithIndex())
            {
                remainingAttemptDot.enabled = index < attemptsRemaining;
            }
        }

        private void EnsureRemainingAttemptDotsCreated ()
        {
            if (remainingAttemptImages != null)
            {
                return;
            }

            remainingAttemptImages = new List<Image>();
            remainingAttemptContainer.gameObject.SetActive(true);

            // The container needs at least one child; that child is the model for every dot.
            var remainingAttemptDotTemplate = remainingAttemptContainer.GetChild(0).GetComponent<Image>();

            // Unity's Destroy is deferred to the end of the frame, so the template taken above can
            // still be cloned below. The clones are created after these calls, so they are not
            // removed.
            for (int i = 0; i < remainingAttemptContainer.childCount; i++)
            {
                Destroy(remainingAttemptContainer.GetChild(i).gameObject);
            }

            int maxAttemptCount = 3;
            for (int i = 0; i < maxAttemptCount; i++)
            {
                var remainingAttemptDot = Instantiate(remainingAttemptDotTemplate, remainingAttemptContainer);
                remainingAttemptImages.Add(remainingAttemptDot);
            }
        }
    }
}
