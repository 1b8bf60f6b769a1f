/*
 * Drives onboarding prompts in which a teacher character speaks a voice line or a hand icon points
 * at a button to press. Each prompt blocks other input through the optional interaction blocker
 * and page swiper, and unblocks it when the prompt ends. ActiveWithSound plays the clip with a
 * talking animation and completes when the clip's length has elapsed or, if allowed, on a tap.
 * ActiveWithHandIcon lifts the button into this view until it is clicked. ActivateWithButton runs
 * the two in sequence. BlockAndDelay only blocks input and waits.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Syvovo.Demo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Shared;
using Zenject;

public class VirtualTeacherOnboardingView : MonoBehaviour
{
    #region Injections

    [Inject] AudioController                   audioController = null;
    /// <summary>
    /// Optional bindings may be null, so each use of them is null-checked.
    /// </summary>
    [InjectOptional] IPageSwiper               swiper = null;
    [InjectOptional] ExerciseInteractionBlockView interactionBlocker = null;
    [Inject] DemoMode                          demoMode = null;
    [Inject] InteractionAudioHelper            audioHelper = null;

    #endregion

    [SerializeField] private ExerciseCharacterView character;
    [SerializeField] private HandIcon              handIcon;
    [SerializeField] private AudioSource           audioSource;
    
    public async UniTask ActiveWithSound(string audioId, Action onComplete = null, bool skippable = false, bool hideAfterComplete = false)
    {
        gameObject.SetActive(true);

        character.gameObject.SetActive(true);
        handIcon.gameObject.SetActive(false);

        interactionBlocker?.Activate();

        if (swiper != null)
            swiper.SetInteractivity(false);

        // The clip must be loaded before the timer starts, because the timer's length is read from
        // it.
        await LoadAndPlayAudio(audioId);

        character.PlayAnimation(CharacterAnim.Talk);
        var taskCompletionSource      = new UniTaskCompletionSource();
        IDisposable timerDispose  = null;
        IDisposable OnTapAnywhereDispose = null;
        // The timer starts right after Play and lasts as long as the clip. Without a tap, the
        // prompt ends when the voice line finishes.
        timerDispose = Observable.Timer(TimeSpan.FromSeconds(audioSource.clip.length))
                                 .Subscribe(x =>
                                            {
                                                CleanupAndComplete();
                                            })
                                 .AddTo(this);

        // Tap-to-skip listens to the input blocker, so it is only available when the blocker is present.
        if((skippable || demoMode.IsDemo) && interactionBlocker != null)
            OnTapAnywhereDispose = interactionBlocker.OnBlockedTapRX
                                                     .Subscribe(evtData =>
                                                                {
                                                                    audioSource?.Stop();
                                                                    CleanupAndComplete();
                                                                })
                                                     .AddTo(this);

        // Suspends until CleanupAndComplete resolves the source, from either the timer or the tap.
        await taskCompletionSource.Task;
        
        // Runs from whichever fires first. Both subscriptions are disposed here, so the other
        // source does not call it a second time.
        void CleanupAndComplete()
        {
            if (hideAfterComplete)
                this.gameObject.SetActive(false);
            
            interactionBlocker?.Deactivate();

            if (swiper != null)
                swiper.SetInteractivity(true);

            character.PlayAnimation(CharacterAnim.Idle);
            // onComplete runs before the subscriptions are disposed and before the clip is
            // cleared.
            onComplete?.Invoke();
            timerDispose.Dispose();
            timerDispose = null;

            if (OnTapAnywhereDispose != null)
            {
                OnTapAnywhereDispose.Dispose();
                OnTapAnywhereDispose = null;
            }

            audioSource.clip = null;
            
            taskCompletionSource.TrySetResult();
        }
    }
    
    public void ActiveWithHandIcon(Button button, Action onComplete = null)
    {
        base.gameObject.SetActive(true);
        
        handIcon.gameObject.SetActive(true);

        interactionBlocker?.Activate();

        if (swiper != null)
            swiper.SetInteractivity(false);
        
        Transform origParent = null;
        int origIndex = 0;
        
        // Remembers the button's parent and sibling slot so the click handler can put it back in
        // the same place.
        origParent = button.transform.parent;
        origIndex = button.transform.GetSiblingIndex();
        // Moving the button into this view as the last child draws it over this view's other
        // children. The hand icon is then made last so it draws over the button.
        button.transform.SetParent(this.transform);
        button.transform.SetAsLastSibling();
        handIcon.transform.SetAsLastSibling();
        
        // Places the hand at the world position of the button rect's centre, which differs from
        // the pivot when the pivot is not centred.
        var localRectCenter = button.transform.GetComponent<RectTransform>().rect.center;
        Vector3 buttonPosition = button.transform.TransformPoint(localRectCenter);
        handIcon.transform.position = buttonPosition;
                      
        // First() takes only the first click. The handler hides this view, unblocks input,
        // restores the button's parent and index, then calls onComplete.
        button.OnPointerClickAsObservable()
              .First()
              .Subscribe(x =>
                         {
                             this.gameObject.SetActive(false);
                             handIcon.gameObject.SetActive(false);

                             interactionBlocker?.Deactivate();

                             if (swiper != null)
                                 swiper.SetInteractivity(true);
                             
                             button.transform.SetParent(origParent);
                             button.transform.SetSiblingIndex(origIndex);
                             onComplete?.Invoke();
                         })
              .AddTo(this);
	}
    
    /// <summary>
    /// Being async void, this cannot be awaited by callers. The sound step runs unskippable and
    /// does not hide itself.
    /// </summary>
    public async void ActivateWithButton(Button button, string audioId, Action onComplete = null, bool hideAfterComplete = false)
    {
        await ActiveWithSound(audioId, null, false, false);
        
        if (hideAfterComplete)
            this.gameObject.SetActive(false);
        ActiveWithHandIcon(button, () =>
              {
                  onComplete?.Invoke();

                  if (hideAfterComplete)
                      this.gameObject.SetActive(false);
              });
    }

    /// <summary>
    /// Blocks input and waits delay seconds, 0.6 by default. The blocker stays active after the
    /// await returns.
    /// </summary>
    public async UniTask BlockAndDelay(float delay = 0.6f)
    {
        interactionBlocker?.Activate();

        if (swiper != null)
            swiper.SetInteractivity(false);
        
        await UniTask.Delay(TimeSpan.FromSeconds(delay));
    }

    private async UniTask LoadAndPlayAudio(string audioId)
    {
        // Builds an entry whose audio reference is the id with an .ogg extension. It then plays
        // the first clip the helper returns, or null if none is returned.
        IPlayableEntry entry = new CharacterEntry() { AudioReference = new AudioReference() { hash = audioId, ext = ".ogg" } };
        audioSource.clip     = (await audioHelper.GetAudioClipsForPlayableEntry(entry)).FirstOrDefault();
        audioSource.Play();
    }
    
    /// <summary>
    /// Stops any playing line when the view is destroyed and drops the audio source reference.
    /// </summary>
    private void OnDestroy()
    {
        audioSource?.Stop();
        audioSource = null;
    }
}
