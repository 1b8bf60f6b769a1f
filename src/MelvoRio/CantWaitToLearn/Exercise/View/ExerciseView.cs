/*
 * Exercise screen MonoBehaviour. It exposes, as read-only properties, the back button, the
 * progress bar and rewards collection rects, and the assessment, assessment practice and video
 * practice buttons, all assigned in the inspector.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Exercise.View
{
    public class ExerciseView : MonoBehaviour
    {
        public Button BackButton => backButton;
        public RectTransform ProgressBarSystem => progressBarSystem;
        public RectTransform RewardsCollection => rewardsCollection;
        public Button AssessmentPracticeButton => assessmentPracticeButton;
        public Button AssessmentButton => assessmentButton;
        public Button PracticeModeVideo => videoPracticeMode;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private RectTransform progressBarSystem;

        [SerializeField]
        private RectTransform rewardsCollection;

        [SerializeField]
        private Button assessmentPracticeButton;

        [SerializeField]
        private Button assessmentButton;

        [SerializeField]
        private Button videoPracticeMode;

        /// <summary>
        /// Shows or hides the whole back button object, not only whether it is interactive.
        /// </summary>
        public void ToggleBackButton(bool isEnabled)
        {
            backButton.gameObject.SetActive(isEnabled);
        }

        private void OnDestroy()
        {
            // Kills every active DOTween tween, not only this view's, so tweens running elsewhere
            // stop as well.
            DOTween.KillAll();
        }
    }
}
