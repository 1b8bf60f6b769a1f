/*
 * Plays cutscenes requested through CutsceneEvent. It looks up the config, fades the view in,
 * shows one page at a time, and advances when the shade is clicked on a Visible page or when the
 * view's endCurrentCutsceneRX turns true. After the last page hides, it fades out and reports
 * completion. The back button instead ends the cutscene at once and reports it as cancelled. The
 * isPlaying flag rejects overlapping requests, and onboarding cutscenes dispatch Started and
 * Completed OnboardingEvents around the run.
 */
using MelvoRio.CantWaitToLearn.NarrativeCutscene.View;
using DG.Tweening;
using UnityEngine;
using Zenject;
using Syvovo.Events;
using UniRx;
using UniRx.Triggers;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Events;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;
using MelvoRio.CantWaitToLearn.Audio;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller
{
    public class NarrativeCutsceneController : MonoBehaviour
    {
        [Inject] NarrativeCutsceneView view;
        [Inject] NarrativeCutsceneConfigProvider configProvider;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject] protected AudioController audioController;

        NarrativeCutsceneData currentConfig;
        /// <summary>
        /// These hold the callbacks of the most recently accepted request and are overwritten by
        /// each new one.
        /// </summary>
        System.Action onCompleted, onCancelled;
        /// <summary>
        /// True from StartNewCutscene until EndCutscene. It rejects new requests and makes late
        /// fade or hide callbacks do nothing.
        /// </summary>
        bool isPlaying;
        /// <summary>
        /// This is an index into currentConfig.Pages.
        /// </summary>
        int currentPage;

        void Awake()
        {
            Subscribe();
        }

        void OnDestroy()
        {
            eventDispatcher?.RemoveEventListener<CutsceneEvent>(OnCutsceneEvent);
        }

        void Subscribe()
        {
            // The back-button handler runs one frame after the click.
            view.BackButton
                .OnPointerClickAsObservable()
                .TakeUntilDestroy(view.BackButton)
                .DelayFrame(1)
                .Subscribe(x =>
                {
                    audioController.PlayOneShot(Audio.AudioIds.Click);
                    // CurrentPage is null until the first ShowPage, so the reset is skipped then.
                    view.CurrentPage?.Reset();

                    EndCutscene(false);
                })
                .AddTo(this);

            view.Shade
                .OnPointerClickAsObservable()
                .TakeUntilDestroy(view.Shade)
                .DelayFrame(1)
                .Where(x => view.CurrentPage != null && view.CurrentPage.State == PageState.Visible)
                .Subscribe(x =>
                {
                    audioController.PlayOneShot(Audio.AudioIds.Click);
                    HideCurrentPage();
                })
                .AddTo(this);

            // The property emits its initial false on subscribe, and the filter drops it. Because
            // it only emits on change, setting it true again while it is already true does
            // nothing.
            view.endCurrentCutsceneRX
                .TakeUntilDestroy(view.Shade)
                .DelayFrame(1)
                .Where(x => x == true)
                .Subscribe(x =>
                {
                    HideCurrentPage();
                })
                .AddTo(this);

            eventDispatcher.AddEventListener<CutsceneEvent>(OnCutsceneEvent);
        }

        void StartNewCutscene(NarrativeCutsceneData config)
        {
            currentConfig = config;
            currentPage = 0;
            // isPlaying is set before the fade starts, so a request arriving during the fade-in is
            // rejected.
            isPlaying = true;

            view.Canvas.enabled = true;

            view.SetType(config.Type);

            FadeCanvasGroup(true, () =>
            {
                // If the back button cancelled during the 0.6 s fade-in, the first page is never
                // shown.
                if(isPlaying)
                {
                    // This flag marks the last page. With Pages.Count 1 it is true; with 3 it is
                    // false.
                    view.ShowPage(currentConfig.Pages[0], currentConfig.Pages.Count <= 1);

                    if (currentConfig.PlayTransitionInAudio)
                    {
                        audioController.PlayOneShot(currentConfig.TransitionInAudioId, 0.8f);
                    }
                }
            });

            if (currentConfig.Type == NarrativeCutsceneType.Onboarding)
            {
                eventDispatcher.DispatchEvent(new OnboardingEvent(currentConfig.CutsceneId, OnboardingEventState.Started));
            }

        }

        void EndCutscene(bool wasCompleted)
        {
            // The canvas is switched off with no fade. On the completion path the fade-out has
            // already finished by this point.
            isPlaying = false;
            view.Canvas.enabled = false;

            // Completed is dispatched for cancelled onboarding too, so objects hidden during
            // onboarding come back either way.
            if (currentConfig.Type == NarrativeCutsceneType.Onboarding)
            {
                eventDispatcher.DispatchEvent(new OnboardingEvent(currentConfig.CutsceneId, OnboardingEventState.Completed));
            }

            if (wasCompleted)
            {
                onCompleted?.Invoke();
            }
            else
            {
                onCancelled?.Invoke();
            }
        }

        void HideCurrentPage()
        {
            view.CurrentPage.Hide(OnPageHidden);
        }

        void OnPageHidden()
        {
            // A hide that finishes after a cancel is ignored.
            if (!isPlaying){ return; }

            // With 3 pages, currentPage 2 satisfies 2 >= 2, so the view fades out and ends. With
            // currentPage 0, the index moves to 1 and the isLastPage flag is 2 == 1, which is
            // false.
            if(currentPage >= currentConfig.Pages.Count - 1)
            {
                FadeCanvasGroup(false, () =>
                {
                    EndCutscene(true);
                });
                return;
            }

            currentPage ++;
            view.ShowPage(currentConfig.Pages[currentPage], currentConfig.Pages.Count-1 == currentPage);
        }

        

        void FadeCanvasGroup(bool show, System.Action onComplete)
        {
            // Killing the running fade stops its OnComplete from firing. Alpha is then set to the
            // start value, so the fade always runs a full 0.6 s. onComplete must be non-null,
            // because the method group is taken at once.
            view.CanvasGroup.DOKill();
            view.CanvasGroup.alpha = show ? 0f : 1f;
            view.CanvasGroup.DOFade(show ? 1f : 0f, 0.6f).OnComplete(onComplete.Invoke);
        }

        void OnCutsceneEvent(CutsceneEvent e)
        {
            if(isPlaying)
            {
                // A rejected request is dropped, and its callbacks are never called.
                Debug.LogWarning($"[{GetType().Name}] Cannot start a new cutscene (id: '{e.CutsceneId}') before the previous one has ended (id: '{currentConfig?.CutsceneId}').");
                return;
            }

            // The callbacks are stored before the lookup so the not-found path can still report
            // back.
            onCompleted = e.OnCompleted;
            onCancelled = e.OnCancelled;

            NarrativeCutsceneData config = configProvider.GetConfig(e.CutsceneId);

            if (config == null)
            {
                // When no config is found, no cutscene starts. The completed callback is called if
                // present, otherwise the cancelled one, so the requester is not left waiting.
                Debug.LogError($"[{GetType().Name}] Cutscene config with id '{e.CutsceneId}' was not found! Skipping it...");
                
                (onCompleted ?? onCancelled)?.Invoke();
                return;
            }

            StartNewCutscene(config);
        }
    }
}
