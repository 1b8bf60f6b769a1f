/*
 * Drives the caregiver menu. On start it hides the global loader and shows the student and
 * curriculum tabs only to a teacher in classroom mode. It then routes the view's tab clicks back
 * to the view's ShowPanel and opens either the injected first page or the view's default panel.
 * Leaving the menu reloads content for the current programme, if there is one, then shows the
 * loader and loads the user's game-world scene, or "Programme" when none is set.
 */
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Services;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using UniRx;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class CaregiverMenuController : MonoBehaviour
    {
        [Inject(Id = LoaderInstances.GlobalLoader)] protected Syvovo.ScreenTransition.FadeLoaderView globalLoaderView;
        [Inject] protected CaregiverMenuView caregiverMenuView;
        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] protected IUserService userService;
        
        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private readonly ProgrammeLibrary programmeLibrary;
        [Inject] private GradeDataProvider gradeDataProvider;

        /// <summary>
        /// Optional binding. When nothing is bound it stays null, and Start falls back to the
        /// default panel.
        /// </summary>
        [InjectOptional] protected PanelName? firstPage;
        
        [Inject] GameContextController gameContextController;
        
        void Start()
        {
            globalLoaderView.HideAsync().Forget();
            
            // Both conditions must hold. A teacher outside classroom mode, or anyone else in
            // classroom mode, has both tabs hidden.
            SetTeacherMode(gameContextController.IsInClassroomMode && userService.Profile.IsTeacher);

            // The subscription ends when the view is destroyed, so it needs no manual disposal.
            caregiverMenuView.TabButtonPushed
                .TakeUntilDestroy(caregiverMenuView)
                .Subscribe(tabName => HandleTabPushed(tabName));

            if (firstPage == null)
            {
                caregiverMenuView.ShowDefaultPanel();
            }
            else
            {
                caregiverMenuView.ShowPanel(firstPage.Value);
            }
        }
        
        private void SetTeacherMode(bool teacherMode) {
            caregiverMenuView.EnablePanel(PanelName.Students, teacherMode);
            caregiverMenuView.EnablePanel(PanelName.Curriculum, teacherMode);
        }

        public void LeaveCaregiverPanel()
        {
            // With no current programme, no content is reloaded, but the scene change below still
            // happens.
            if (programmeLibrary.CurrentProgramme != null)
            {
                remoteContentService.LoadProgrammeContent(programmeLibrary.CurrentProgramme);
                gradeDataProvider.LoadConfigFromJson(null);
            }
            LoadHomeScene().Forget();
        }

        private void HandleTabPushed(PanelName tabName)
        {
            ShowTab(tabName);
        }

        private void ShowTab(PanelName tabName)
        {
            caregiverMenuView.ShowPanel(tabName);
        }

        protected async UniTask LoadHomeScene()
        {
            var gamemode = userService.GameworldScene ?? "Programme";
            // The loader is awaited before the scene load starts, so the switch happens behind it.
            await globalLoaderView.ShowAsync();
            Debug.Log($"[{GetType().Name}] Loading scene {gamemode}...");
            await sceneLoader.LoadSceneAsync(gamemode);
        }
    }
}
