/*
 * Opens the celebration scene on top of the current one with diploma data. OpenForCurrent reads
 * avatar id, name and player guid from the user profile, and the label from the current programme.
 * It then awaits the progress for the current programme and the user's grade index from it before
 * calling Open. Open packs the values into CelebrationViewData and loads "Celebration" additively.
 * It binds the data only into CelebrationSceneInstaller, which hands it on to CelebrationView.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Celebration.Context;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Celebration
{
    public class EndOfYearCelebrationCommand
    {
        public class Factory : PlaceholderFactory<EndOfYearCelebrationCommand>
        {
            public override EndOfYearCelebrationCommand Create() => base.Create();
        }

        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] private IUserService userService;
        [Inject] private ProgressProvider progressProvider;
        [Inject] private ProgrammeLibrary programmeLibrary;

        public async UniTask OpenForCurrent()
        {
            var userProfile = userService.Profile;
            var progressForCurrentProgram = await progressProvider.GetProgressForCurrentProgramme();

            var playerAvatarId = userProfile.PlayerAvatarId.Value;
            var playerName = userProfile.PlayerName.Value;
            var programmeLabel = programmeLibrary.CurrentProgramme.Label;
            // The grade index is passed unchanged as gradeNumber and printed as-is on the diploma.
            var gradeNumber = await progressForCurrentProgram.GetCurrentUserGradeIndex(userProfile.PlayerGuid.Value);

            await Open(playerAvatarId, playerName, programmeLabel, gradeNumber);
        }

        public async UniTask Open(string playerAvatarId, string playerName, string programmeLabel, int gradeNumber)
        {
            var viewData = new CelebrationViewData
            {
                playerAvatarId = playerAvatarId,
                playerName = playerName,
                programmeLabel = programmeLabel,
                gradeNumber = gradeNumber,
            };
            
            // Additive mode keeps the current scene loaded. The awaited task finishes when loading
            // completes, not when the celebration is closed.
            await sceneLoader.LoadSceneAsync("Celebration", LoadSceneMode.Additive, container =>
            {
                // The lambda adds bindings to the new scene's container before its installers run,
                // so CelebrationSceneInstaller can inject this data.
                container.BindInstance(viewData).WhenInjectedInto<CelebrationSceneInstaller>();
            });
        }
    }
}
