/*
 * Defines the abstract base for a feedback character. Audio clip arrays for correct, incorrect,
 * hit and failure feedback are set in the inspector and exposed read-only. During Awake, a Button
 * on the same GameObject is wired so its clicks reach the OnTeacherClicked callback. Subclasses
 * implement ShowFeedback and may override the three instruction hooks, which do nothing here.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Character;


namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    public abstract class BaseCharacterView : MonoBehaviour
    {
        /// <summary>
        /// FeedbackCharactersConfig compares this config's Id against the requested id when it
        /// looks up a prefab.
        /// </summary>
        [SerializeField] protected CharacterIdConfig characterId;

        [Header("Audio")]
        [SerializeField] protected AudioClip[] correctAnswerFeedbackAudioClips;
        [SerializeField] protected AudioClip[] incorrectAnswerFeedbackAudioClips;
        [SerializeField] protected AudioClip[] hitAudios;
        [SerializeField] protected AudioClip[] failureFeedbackAudioClips;

        protected Button button;

        public string CharacterId => characterId.Id;
        public AudioClip[] CorrectAnswerFeedbackAudioClips => correctAnswerFeedbackAudioClips;
        public AudioClip[] IncorrectAnswerFeedbackAudioClips => incorrectAnswerFeedbackAudioClips;
        public AudioClip[] HitAudioClips => hitAudios;
        public AudioClip[] FailureFeedbackAudioClips => failureFeedbackAudioClips;
        

        public abstract void ShowFeedback(bool success);


        /// <summary>
        /// Invoked on each click of the attached button; while it is null, clicks have no effect.
        /// </summary>
        public Action OnTeacherClicked { get; set; }


        public virtual async void Awake()
        {
            // Subclasses that override Awake must call the base version, or the click wiring below
            // never happens.
            button = GetComponent<Button>();
            button?.onClick.AddListener(OnTeacherButtonClicked);
        }

        protected virtual void OnTeacherButtonClicked()
        {
            OnTeacherClicked?.Invoke();
        }

        public virtual void OnNoInstructions()
        {
        }

        public virtual void OnInstructionsStarted()
        {
        }

        public virtual void OnInstructionsFinished()
        {
        }
    }
}
