/*
 * Runs the end-of-year celebration screen. Awake shrinks the diploma to zero scale, and Start
 * hides the close button, spins the rays forever and launches diploma and teacher loading as
 * un-awaited tasks. The diploma is filled from injected view data, then fanfare and applause play
 * and a DOTween sequence grows the diploma, punches it and fades in the close button. Clicking
 * close plays a click, stops the applause, unloads this view's own scene and dispatches
 * CelebrationClosedEvent. closeButtonCanvasGroup is assigned in Start before diploma loading
 * begins. This matters because PopulateDiploma completes synchronously, so AnimateDiplomaIn can
 * run inside Start.
 */
using DG.Tweening;

using Syvovo.Events;
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using UniRx;
using SRF;

using Cysharp.Threading.Tasks;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Localization;

namespace MelvoRio.CantWaitToLearn.Celebration
{
    public class CelebrationView : MonoBehaviour
    {
        /// <summary>
        /// Optional, so when nothing is bound the diploma keeps the avatar and texts authored in
        /// the scene.
        /// </summary>
        [Inject(Optional = true)] private CelebrationViewData viewData;
        
        [Inject] protected AudioController audioController;
        [Inject] private SpritesheetProvider spritesheetProvider;
        [Inject] private Syvovo.Events.IEventDispatcher eventDispatcher;
        [Inject] private AvatarImageProvider avatarImageProvider;
        [Inject] private LocalizationProvider localizationProvider;
        
        [SerializeField] private RectTransform raysContainer;
        [SerializeField] private RectTransform diplomaTransform;
        
        [Header("Diploma fields")]
        [SerializeField] private Image avatarImage;
        [SerializeField] private TMP_Text programmeAndGradeTextField;
        [SerializeField] private TMP_Text playerNameTextField;
        
        [SerializeField] private Button closeButton;
        [SerializeField] private AnimationComponent teacherAnimationComponent;
        private CanvasGroup closeButtonCanvasGroup;
        
        /// <summary>
        /// Seconds per full ray turn; at 15 the rays turn 24 degrees per second.
        /// </summary>
        [SerializeField] private float rayContainerTweenDuration = 15f;

        private void Awake()
        {
            InitializeAnimations();
        }

        private void Start()
        {
            // Must be set before LoadAndAnimateDiploma below, because the diploma sequence fades
            // this group in.
            closeButtonCanvasGroup = closeButton.gameObject.GetIComponent<CanvasGroup>();
            // Keeps the button invisible until the diploma sequence ends, about 3 seconds later
            // (1.5 + 0.5 + 1).
            closeButtonCanvasGroup.alpha = 0f;
            
            RotateRayContainer();
            LoadAndAnimateDiploma().Forget();
            LoadTeacher().Forget();

            closeButton.OnClickAsObservable().Subscribe(_ =>
            {
                audioController.PlayOneShot(AudioIds.Click);
                audioController.StopSfx(AudioIds.Applause);
                // Unloads the additively loaded scene that contains this view, not the scene that
                // opened it.
                SceneManager.UnloadSceneAsync(gameObject.scene);
                
                eventDispatcher.DispatchEvent(new CelebrationClosedEvent());
            }).AddTo(this);
        }

        private async UniTask LoadTeacher()
        {
            // Give a frame to meet Unity constraints in loading sprite data of a later scene.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

            var animationName = "CharacterIdle";
            // The idle animation is fetched and built only once; later runs reuse what the
            // component already holds.
            if (!teacherAnimationComponent.HasAnimation(animationName))
            {
                var spritesheetData = await spritesheetProvider.GetSpritesheetData(animationName);
                teacherAnimationComponent.CreateAnimation(animationName, spritesheetData);
            }

            teacherAnimationComponent.PlayAnimation(animationName);
        }

        private async UniTask LoadAndAnimateDiploma()
        {
            await PopulateDiploma();

            audioController.PlayOneShot(AudioIds.Fanfare);
            audioController.PlaySfx(AudioIds.Applause);
            
            AnimateDiplomaIn();
        }

        private UniTask PopulateDiploma()
        {
            if (viewData == null)
            {
                return UniTask.CompletedTask;
            }

            var avatarSprite = avatarImageProvider.GetAvatarSpriteById(viewData.playerAvatarId);
            // A null sprite leaves the scene's default avatar in place.
            if (avatarSprite != null)
            {
                avatarImage.sprite = avatarSprite;
            }

            var grade = localizationProvider.GetText("end-of-year-celebration-grade");
            // For example, label "Maths", localized text "grade" and gradeNumber 2 produce "Maths
            // grade 2".
            programmeAndGradeTextField.text = $"{viewData.programmeLabel} {grade} {viewData.gradeNumber}";
            playerNameTextField.text = viewData.playerName;
            
            return UniTask.CompletedTask;
        }

        private void InitializeAnimations()
        {
            diplomaTransform.localScale = Vector3.zero;
        }

        private void RotateRayContainer()
        {
            var endValue = new Vector3(0, 0, 360);
            
            // FastBeyond360 makes the 0 to 360 target a full turn instead of a no-op. Loops of -1
            // repeat forever, and linear easing keeps the speed constant across loop seams.
            raysContainer
                .DORotate(endValue, rayContainerTweenDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear).SetLoops(-1);
        }

        private void AnimateDiplomaIn()
        {
            // Starts tilted 10 degrees, then straightens in parallel with the scale-up.
            diplomaTransform.localRotation = Quaternion.Euler(0, 0, 10f);
            
            var diplomaPopInTween = diplomaTransform.DOScale(1f, 1.5f).SetEase(Ease.InExpo);
            // Overshoots the scale by 0.3 for 0.5 s with 5 vibrations and 0.5 elasticity.
            // Appending it makes it start only after the pop-in ends.
            var diplomaPunchTween = diplomaTransform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 5, 0.5f).SetEase(Ease.OutSine);
            
            DOTween.Sequence()
                .Append(diplomaPopInTween)
                .Append(diplomaPunchTween)
                .Append(closeButtonCanvasGroup.DOFade(1f, 1f));

            // Kept outside the sequence so the rotation runs alongside the 1.5 s pop-in rather
            // than after it.
            diplomaTransform.DOLocalRotate(Vector3.zero, 1.5f).SetEase(Ease.InExpo);
        }
    }
}
