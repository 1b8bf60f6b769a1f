/*
 * Runs the class-selection screen. Start subscribes to the view's events, hides confirm, fills the
 * list and then fades out the global loader. Picking a class stores it and shows confirm. Confirm
 * shows the loader, saves that class as the current user's class and loads Programme. Back shows
 * the loader, logs out, resets the Google data service and loads ChooseContext. Refresh asks the
 * provider to refresh before the list is filled again.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using UnityEngine;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.ClassroomLogin;
using MelvoRio.CantWaitToLearn.User;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
    public class ClassroomSelectionController : MonoBehaviour
    {
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected LoaderView globalLoaderView;

        [Inject]
        protected GoogleDataService googleDataService;
        [Inject]
        protected ClassroomSelectionView classroomSelectionView;
        [Inject]
        protected ClassDataProvider classDataProvider;
        [Inject]
        protected ZenjectSceneLoader sceneLoader;
        [Inject]
        protected IUserService userService;

        /// <summary>
        /// Only OnClassSelected sets this. Confirm stays hidden until then, so the UI cannot reach
        /// HandleClassSelection with null.
        /// </summary>
        CWTLClass currentlySelectedClass;

        protected async UniTaskVoid Start()
        {
            classroomSelectionView.ClassSelected += OnClassSelected;
            classroomSelectionView.ConfirmButtonPushed += OnConfirmButtonPushed;
            classroomSelectionView.RefreshButtonPushed += OnRefreshButtonPushed;
            classroomSelectionView.BackButtonPushed += OnBackButtonPushed;
            classroomSelectionView.EnableConfirmButton(false);

            // The loader stays visible until the list is filled, so the screen is never revealed
            // half-loaded.
            await PopulateClasses();

            await globalLoaderView.HideAsync(instant: false);
        }

        protected void OnClassSelected(CWTLClass cwtlClass)
        {
            classroomSelectionView.EnableConfirmButton(true);
            currentlySelectedClass = cwtlClass;
        }

        protected void OnBackButtonPushed()
        {
            GoBack().Forget();
        }

        public async UniTask GoBack()
        {
            // The loader is shown before logout and scene loading so it covers the whole
            // transition.
            await globalLoaderView.ShowAsync(instant: false);

            await userService.LogOut();

            googleDataService.Reset();

            await sceneLoader.LoadSceneAsync("ChooseContext");
        }

        protected void OnRefreshButtonPushed()
        {
            RefreshClasses().Forget();
        }

        protected void OnConfirmButtonPushed()
        {
            HandleClassSelection(currentlySelectedClass).Forget();
        }

        protected async UniTask RefreshClasses()
        {
            await classDataProvider.RefreshClasses();

            await PopulateClasses();
        }

        protected async UniTask PopulateClasses()
        {
            List<CWTLClass> classes = await classDataProvider.GetAllClasses();

            classroomSelectionView.Populate(classes);

            // An empty list shows the no-classes panel, which also enables Refresh. A non-empty
            // list hides the panel and disables Refresh.
            classroomSelectionView.ShowNoClassesPanel(classes.Count == 0);
        }

        protected async UniTask HandleClassSelection(CWTLClass cwtlClass)
        {
            await globalLoaderView.ShowAsync(instant: false);

            // The scene load waits until the chosen class has been saved, so Programme starts with
            // it in place.
            await classDataProvider.SetCurrentUsersCurrentClass(cwtlClass);

            var sceneName = "Programme";

            Debug.Log($"[{GetType().Name}] Loading scene {sceneName}...");

            await sceneLoader.LoadSceneAsync(sceneName);
        }
    }
}
