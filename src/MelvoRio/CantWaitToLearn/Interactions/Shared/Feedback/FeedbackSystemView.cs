/*
 * Owns the feedback UI: the character container, a feedback panel with shade and gradient images,
 * and a row of attempt icons. Start hides the panel and clears old icons, ShowAttempts fills the
 * row, and HideFeedbackPanel hides the panel and clears the row again. OnCompletedRX is the
 * completion signal the controller both publishes to and listens on. Bounce gives the character a
 * short punch-scale.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    public class FeedbackSystemView : MonoBehaviour
    {
        /// <summary>
        /// A plain UniRx Subject, so subscribers see only values sent after they subscribe.
        /// </summary>
        public ISubject<bool> OnCompletedRX { get; } = new Subject<bool>();

        [SerializeField] protected Image gradient;
        [SerializeField] protected Image shade;

        [Header("Character")] [SerializeField] protected GameObject characterContainer;
        [SerializeField] protected Transform characterParent;

        public Transform CharacterParent => characterParent;

        [Header("FeedbackPanel")] [SerializeField] protected RectTransform feedbackPanel;

        [Header("Attempts")] [SerializeField] protected Transform attemptsContainer;
        [SerializeField] protected CanvasGroup attemptsCanvasGroup;
        [SerializeField] protected AttemptImageView attemptImagePrefab;
        [SerializeField] protected HorizontalLayoutGroup horizontalLayoutGroup;
        [Inject] protected DiContainer diContainer;
        [Inject] protected AudioController audioController;

        protected Vector3 energyOrbStartPos;
        protected Sequence sequence;

        void Start()
        {
            Init();
        }

        protected virtual void Init()
        {
            feedbackPanel.gameObject.SetActive(false);

            // Children tagged DontDestroy are kept and all others are removed; Destroy defers
            // removal to the end of the frame, so removed children still exist until then.
            foreach (Transform t in attemptsContainer)
            {
                if (!t.gameObject.tag.Equals("DontDestroy"))
                {
                    Destroy(t.gameObject);
                }
            }
        }

        #region Character

        public void ShowCharacter()
        {
            characterContainer.SetActive(true);
        }

        public void HideCharacter()
        {
            characterContainer.SetActive(false);
        }

        #endregion

        #region FeedbackPanel

        public virtual void ShowFeedbackPanel(bool success, string explanation)
        {
            feedbackPanel.gameObject.SetActive(true);
            shade.enabled = false;
            gradient.enabled = true;
        }

        public virtual void HideFeedbackPanel()
        {
            feedbackPanel.gameObject.SetActive(false);
            shade.enabled = false;
            gradient.enabled = false;

            foreach (Transform t in attemptsContainer)
            {
                if (!t.gameObject.tag.Equals("DontDestroy"))
                {
                    Destroy(t.gameObject);
                }
            }

            // Drops the references to the full-attempt icons destroyed just above.
            fullAttempts.Clear();
        }

        #endregion

        #region Attempts

        /// <summary>
        /// Icons are appended, not replaced, so the row must be cleared first by Init or
        /// HideFeedbackPanel. Example: 2 left of 3 gives icons 1 and 2 added to fullAttempts, and
        /// icon 3 marked with SetImage(true).
        /// </summary>
        public virtual void ShowAttempts(int attemptsLeft, int totalAttempts)
        {
            for (int i = 1; i <= totalAttempts; i++)
            {
                // Creating the icon through the DI container lets Zenject inject the new instance.
                AttemptImageView attempt =
                    diContainer.InstantiatePrefabForComponent<AttemptImageView>(attemptImagePrefab, attemptsContainer);
                
                if (i > attemptsLeft)
                {
                    attempt.SetImage(true);
                }
                else
                {
                    fullAttempts.Add(attempt);
                }
            }
        }

        #endregion

        protected List<AttemptImageView> fullAttempts = new List<AttemptImageView>();

        public void Bounce()
        {
            // Resetting the scale and killing tweens first stops repeated bounces from
            // compounding. The punch is 5% of scale over 1 s, with 3 vibrations and 0.2
            // elasticity.
            characterParent.transform.localScale = Vector3.one;
            characterParent.transform.DOKill();
            characterParent.transform.DOPunchScale(Vector3.one * .05f, 1f, 3, 0.2f);
        }
    }
}
