/*
 * Drives an on-screen character whose animations are built on demand from spritesheet data and
 * played through an AnimationComponent on the same GameObject. The instruction hooks switch
 * between the talking and idle animations. A per-frame counter lets OnInstructionsFinished tell
 * when instructions end on the frame right after they started. ShowFeedback plays a scale-up,
 * hold, scale-down tween on the character rect. PlaySound resolves a clip by id through the audio
 * helper and plays it on the serialized AudioSource.
 */
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Syvovo.Events;
using Syvovo.Extensions;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using Zenject;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.Character;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Events;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    public class ExerciseCharacterView : BaseCharacterView
    {
        [Header("Character")] [SerializeField] protected RectTransform characterRect;
        [SerializeField] protected Sprite Spritesheet;
        [SerializeField] protected Sprite Spritesheet2;

        [Header("AnimationSettings")] [SerializeField] protected float feedbackAnimationScale = 1.2f;
        [SerializeField] protected Ease feedbackAnimationEase = Ease.OutBack;
        [SerializeField] protected float feedbackAnimationDuration = 0.25f;
        [SerializeField] protected float feedbackAnimationHangDuration = 1f;

        protected Sequence feedbackSequence;

        [SerializeField] AudioSource audioSource;
        /// <summary>
        /// Counts Update calls; OnInstructionsStarted records it into frameStartCalled so the two
        /// can be compared later.
        /// </summary>
        int frame = 0;
        int frameStartCalled = 0;

        AnimationComponent animationComponent;
        bool loadedAnimations;

        [Inject] SpritesheetProvider spritesheetProvider;
        [Inject] InteractionAudioHelper audioHelper;

        void Start()
        {
            animationComponent = GetComponent<AnimationComponent>();
            if (animationComponent == null)
            {
                Debug.LogError("animationComponent IS NULL!");
                return;
            }

            animationComponent.Start();
        }

        public async void PlayAnimation(string name)
        {
            // Reruns Start, so GetComponent and animationComponent.Start execute on every play
            // request, not just once.
            Start();
            
            // Animations are created lazily: the first request for a name awaits its spritesheet
            // data and registers it, and later requests reuse the stored animation.
            if (!animationComponent.HasAnimation(name))
            {
                SpritesheetData spritesheet = await spritesheetProvider.GetSpritesheetData(name);
                animationComponent.CreateAnimation(name, spritesheet);
            }
            
            animationComponent.PlayAnimation(name);
        }


        void Update()
        {
            frame++;
        }

        public override void ShowFeedback(bool success)
        {
            // Killing the running sequence first means a rapid second call restarts from the
            // current scale instead of stacking tweens.
            feedbackSequence?.Kill();
            SetCharacterAnimation(success ? CharacterAnim.Idle : CharacterAnim.Idle);
            // With the defaults, the character scales to 1.2 over 0.25 s, holds for 1 s, then
            // returns to 1 over 0.25 s, for 1.5 s in total.
            feedbackSequence = DOTween.Sequence().Append(characterRect.DOScale(feedbackAnimationScale, feedbackAnimationDuration).SetEase(feedbackAnimationEase)).AppendInterval(feedbackAnimationHangDuration).AppendCallback(() => { SetCharacterAnimation(CharacterAnim.Idle); }).Append(characterRect.DOScale(1f, feedbackAnimationDuration).SetEase(feedbackAnimationEase));
        }

        protected void SetCharacterAnimation(string sprite)
        {
        }
        
        public override async void OnInstructionsStarted()
        {
            PlayAnimation(CharacterAnim.Talk);
            frameStartCalled = frame;
        }
        
        public override void OnNoInstructions()
        {
            PlayAnimation(CharacterAnim.Idle);
        }

        public override void OnInstructionsFinished()
        {
            // The component is null until Start has found it, so finishing before Start has run,
            // or without an AnimationComponent, does nothing.
            if (animationComponent == null)
            {
                return;
            }
            
            // Example: instructions start at frame 10, so frameStartCalled is 10. Finishing at
            // frame 11 skips the Idle switch. Finishing at frame 10 itself, or at frame 12 or
            // later, plays Idle.
            if (frameStartCalled != frame - 1)
            {
                PlayAnimation(CharacterAnim.Idle);
            }
        }

        public async UniTask<AudioSource> PlaySound(string audioId)
        {
            // Wraps the id in a CharacterEntry with an .ogg audio reference, so the shared audio
            // helper resolves it like any other playable entry.
            IPlayableEntry entry = new CharacterEntry()
            {
                AudioReference = new AudioReference
                {
                    hash = audioId, 
                    ext = ".ogg"
                }
            };
            // FirstOrDefault leaves the clip null when the helper returns no clips; the source is
            // returned so callers can follow its playback.
            audioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(entry)).FirstOrDefault();
            audioSource.Play();
            return audioSource;
        }
    }
}
