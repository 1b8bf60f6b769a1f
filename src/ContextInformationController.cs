/*
 * Runs a setup flow over numbered view screens. A correct caregiver-lock answer advances the
 * screen. A radio choice of learning context is saved to PlayerPrefs, and the "other" option leads
 * to a free-text screen whose text is saved too. Completion either runs an injected back action,
 * or prompts the download mode (and, without quick play, downloads content and waits for a
 * confirmation click), marks setup as done and loads the Onboarding scene. All button and view
 * streams are subscribed with AddTo(this), so they end with this object. The interaction blocker
 * is raised on each transition and released when the view reports entering a screen.
 */
using System;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

public class ContextInformationController : MonoBehaviour
{
    [Inject] private ContextInformationView view;
    [Inject] private CaregiverLockController caregiverlockController;

    [Inject(Id = LoaderInstances.GlobalLoader)]
    protected FadeLoaderView globalLoaderView;

    [Inject] protected IUserService userService;
    [Inject] protected ZenjectSceneLoader sceneLoader;

    [Inject] private ExerciseInteractionBlockView interactionBlocker;

    [Inject] private LaunchDownloadableContentCommand.Factory launchDownloadableContentFactory;
    [Inject] private LaunchDownloadModeCommand.Factory launchDownloadModeCommandFactory;

    [Inject] private ProgrammeLibrary programmeLibrary;
    [Inject] private FeatureFlags featureFlags;

    /// <summary>
    /// Holds the previous field text so that ConfirmButton2 pops up only when the text goes from
    /// empty to non-empty.
    /// </summary>
    private string previousInfoText = "";
    /// <summary>
    /// Stays null until a radio button is selected or restored; ConfirmButton1 is only shown after
    /// one of these, so the confirm handler can read its Key.
    /// </summary>
    private RadioButtonText currentRadioButtonText;
    /// <summary>
    /// Set through AssignBackAction. When it is set, completion runs it instead of the download and
    /// onboarding path, and BackButton1 is shown on screen 1.
    /// </summary>
    private Action backAction;

    private void Start()
    {
        // Subscribe runs before restoring, so the input field handler is already attached when the
        // restored text is assigned.
        Subscribe();
        view.Initialize();
        // Restoring runs one frame later, not inside Start.
        Observable.TimerFrame(1).Subscribe(x => { RestoreData(); }).AddTo(this);
        globalLoaderView.HideAsync().Forget();
        view.GotoScreen(0, true);
    }

    private void RestoreData()
    {
        // With no saved context, the default "" matches no key, so nothing is selected and
        // ConfirmButton1 stays hidden.
        string savedContext = PlayerPrefsUtils.GetString(PlayerPrefStrings.GameContext, "");
        foreach (RadioButtonText radioButtonText in view.RadioButtonTexts)
        {
            if (radioButtonText.text.Key == savedContext)
            {
                currentRadioButtonText = radioButtonText;
                radioButtonText.SetSelected(true);
                view.ConfirmButton1.gameObject.SetActive(true);
                break;
            }
        }

        // Assigning the text raises onValueChanged, so the handler below shows ConfirmButton2 when
        // the restored text is non-empty.
        view.InfoInputField.text = PlayerPrefsUtils.GetString(PlayerPrefStrings.GameContextMoreInfo, "");
    }

    private void Subscribe()
    {
        caregiverlockController.OnCorrectAnswerAfterFeedback.Subscribe(x => { view.NextScreen(); }).AddTo(this);

        view.ConfirmButton1.OnClickAsObservable().Subscribe(y =>
        {
            // Saves the selected option's localisation key, not its displayed text.
            PlayerPrefsUtils.SetString(PlayerPrefStrings.GameContext, currentRadioButtonText.text.Key);
            view.ConfirmButton1.GetComponent<ButtonPosNegFeedback>().PositiveFeedback().Forget();
            ConfirmScreen();
            // The blocker stays on until EnterScreenRx fires for the next screen, or until
            // Complete turns it off.
            interactionBlocker.Activate();
        }).AddTo(this);

        view.ConfirmButton2.OnClickAsObservable().Subscribe(y =>
        {
            PlayerPrefsUtils.SetString(PlayerPrefStrings.GameContextMoreInfo, view.InfoInputField.text);

            view.ConfirmButton2.GetComponent<ButtonPosNegFeedback>().PositiveFeedback().Forget();

            Complete().Forget();
            interactionBlocker.Activate();
        }).AddTo(this);

        view.BackButton1.OnClickAsObservable().Subscribe(y =>
        {
            if (view.CurrentScreen == 1 && backAction != null)
            {
                // The back action runs only after the loader has been shown with a 0.1-second
                // delay.
                globalLoaderView.ShowWithDelay(0.1f).Then(() => { backAction(); });
            }
        }).AddTo(this);

        view.BackButton2.OnClickAsObservable().Subscribe(y =>
        {
            if (view.CurrentScreen == 2)
            {
                view.PreviousScreen();
                interactionBlocker.Activate();
            }
        }).AddTo(this);

        view.BackButton3.OnClickAsObservable().Subscribe(y =>
        {
            view.BackButton3.GetComponent<ButtonPosNegFeedback>().PositiveFeedback().Forget();
            // Leaves this flow entirely by reloading the ChooseContext scene.
            GoBack().Forget();
        }).AddTo(this);

        view.EnterScreenRx.Subscribe(gameObjectName =>
        {
            // Back button visibility is recomputed on every screen entry, from backAction and the
            // current screen index.
            view.BackButton1.gameObject.SetActive(backAction != null);
            view.BackButton2.gameObject.SetActive(view.CurrentScreen == 2);

            interactionBlocker.Deactivate();
        }).AddTo(this);

        foreach (RadioButtonText radioButtonText in view.RadioButtonTexts)
        {
            radioButtonText.OnSelected.Subscribe(clickedRadioButtonText =>
            {
                currentRadioButtonText = clickedRadioButtonText;

                if (!view.ConfirmButton1.gameObject.activeInHierarchy)
                {
                    view.ConfirmButton1.gameObject.SetActive(true);
                    view.PopupGameObject(view.ConfirmButton1.gameObject);
                }
            }).AddTo(this);
        }

        view.InfoInputField.onValueChanged.AsObservable().Subscribe(text =>
        {
            // Leading whitespace is stripped from the field as the user types.
            view.InfoInputField.text = text.TrimStart();
            if (text.Length > 0)
            {
                if (previousInfoText.Length == 0)
                {
                    view.ConfirmButton2.gameObject.SetActive(true);
                    view.PopupGameObject(view.ConfirmButton2.gameObject);
                }
            }
            else
            {
                // Emptying the field hides ConfirmButton2 again; the next non-empty text pops it
                // back up.
                view.PopDownGameObject(view.ConfirmButton2.gameObject);
            }

            previousInfoText = text;
        }).AddTo(this);
    }

    public async UniTask GoBack()
    {
        await globalLoaderView.ShowAsync();
        await sceneLoader.LoadSceneAsync("ChooseContext");
    }

    /// <summary>
    /// Public hook for a caller that opens this flow from elsewhere; it shows BackButton1 at once
    /// instead of waiting for the next screen entry.
    /// </summary>
    public void AssignBackAction(Action action)
    {
        backAction = action;
        view.BackButton1.gameObject.SetActive(true);
    }

    private void ConfirmScreen()
    {
        // Every option except "context-information-option-other" finishes straight away; that
        // option first needs the free-text screen.
        if (currentRadioButtonText.text.Key != "context-information-option-other")
        {
            Complete().Forget();
        }
        else
        {
            view.NextScreen();
        }
    }

    private async UniTask PromptDownloadMode()
    {
        await launchDownloadModeCommandFactory.Create().PromptDownloadModeSelection(false, false);
    }

    /// <summary>
    /// If the content download is aborted, the mode prompt and the download repeat, with no limit
    /// on attempts.
    /// </summary>
    private async UniTask PromptDownloadModeAndDownloadContent()
    {
        await launchDownloadModeCommandFactory.Create().PromptDownloadModeSelection(false, false);

        var ret = await launchDownloadableContentFactory.Create().ExecuteDownloadSelection(true, true);
        if (ret.State == DownloadContentResult.ResultState.Aborted)
        {
            await PromptDownloadModeAndDownloadContent();
        }
    }

    private async UniTask Complete()
    {
        // With a back action, the loader is shown and control passes to the action; setup is not
        // marked complete here.
        if (backAction != null)
        {
            await globalLoaderView.ShowAsync();
            backAction();
        }
        else
        {
            await view.MoveCurrentScreenOut();

            if (featureFlags.EnableQuickPlay)
            {
                await PromptDownloadMode();
            }
            else
            {
                await PromptDownloadModeAndDownloadContent();

                var isConfirmed = false;
                view.ToggleContentConfirmation(true);
                // Take(1) ends the subscription after the first click, and WaitUntil checks the
                // flag each frame until then.
                view.ContentReadyConfirmationButton.OnClickAsObservable().Take(1)
                    .Subscribe(_ => isConfirmed = true).AddTo(this);
                await UniTask.WaitUntil(() => isConfirmed);
            }

            await globalLoaderView.HideAsync();

            interactionBlocker.Deactivate();

            // The setup flag is saved before the Onboarding scene starts loading.
            PlayerPrefsUtils.SetBool(PlayerPrefBools.HasCompletedSetup, true);
            await LoadCreateAccountScene();
        }
    }

    private async UniTask LoadCreateAccountScene()
    {
        await globalLoaderView.ShowAsync();
        await sceneLoader.LoadSceneAsync("Onboarding");
    }
}
