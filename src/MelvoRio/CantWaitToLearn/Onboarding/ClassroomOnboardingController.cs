using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    /// <summary>
    /// Welcome flow of a new classroom account. The classroom login leaves the account in the
    /// account builder; once the avatar is confirmed the account is created with the chosen
    /// avatar, logged in, and sent on as the login sends an existing account: a teacher to the
    /// students panel, a pupil to its only class or to the class picker.
    /// </summary>
    public class ClassroomOnboardingController : MonoBehaviour
    {
        [Inject] private ClassroomOnboardingView view;
        [Inject] private AvatarSelectionView avatarSelectionView;
        [Inject] private ExerciseInteractionBlockView interactionBlocker;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected LoaderView globalLoaderView;
        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] protected IUserService userService;
        [Inject] private AccountBuilder accountBuilder;
        [Inject] private ClassDataProvider classDataProvider;

        private void Start()
        {
            // Each submitted page leads on to the next one.
            view.PageSubmittedRx.Subscribe(_ => view.NextPage()).AddTo(this);
            view.AvatarConfirmed += OnAvatarConfirmed;
            view.CloseButtonClicked += OnCloseButtonClicked;

            globalLoaderView.HideAsync().Forget();
        }

        private void OnDestroy()
        {
            view.AvatarConfirmed -= OnAvatarConfirmed;
            view.CloseButtonClicked -= OnCloseButtonClicked;
        }

        private void OnAvatarConfirmed()
        {
            FinishOnboarding().Forget();
        }

        private void OnCloseButtonClicked()
        {
            GoBack().Forget();
        }

        private async UniTaskVoid FinishOnboarding()
        {
            // Input stays blocked until the next scene, so the account is created only once.
            interactionBlocker.Activate();
            await globalLoaderView.ShowAsync();

            // The avatar goes with the account's first save: a second save before the first has
            // reached Drive would write nothing there.
            accountBuilder.SetAvatar(avatarSelectionView.GetSelectedAvatarId());
            Guid userId = await accountBuilder.CreateAccount();
            await userService.LogInAs(userId);

            if (userService.Profile.IsTeacher)
            {
                await sceneLoader.LoadSceneAsync("CaregiverMenu", container =>
                {
                    container.BindInstance<PanelName?>(PanelName.Students).WhenInjectedInto<CaregiverInstaller>();
                });
                return;
            }

            string sceneName = "ClassroomSelection";
            List<CWTLClass> classes = await classDataProvider.GetAllClasses();
            if (classes.Count == 1)
            {
                await classDataProvider.SetCurrentClass(userId, classes[0]);
                sceneName = "Programme";
            }

            Debug.Log($"[{GetType().Name}] Loading scene {sceneName}...");
            await sceneLoader.LoadSceneAsync(sceneName);
        }

        /// <summary>
        /// Leaves without an account, as the back button of the classroom login does.
        /// </summary>
        private async UniTaskVoid GoBack()
        {
            await globalLoaderView.ShowAsync();
            await sceneLoader.LoadSceneAsync("ChooseContext");
        }
    }
}
