using System;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Migration;
using UnityEngine;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Utils;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>B7 user service, B9 user data migrations.</summary>
    public class UsersTests : GameTest
    {
        private readonly Programme math = new Programme { Id = "ua-uk-math", Label = "Math", UserProgressDataPostfix = "ua-uk-math" };

        /// <summary>What start-up does before users are touched: the programme list, then the providers.</summary>
        private void StartUsers()
        {
            var library = Project.Resolve<ProgrammeLibrary>();
            library.AddProgrammes(math);
            library.SetCurrentProgramme(math);
            Await(Project.Resolve<IUserDataProvider>().Initialize());
        }

        [Fact]
        public void AccountIsCreatedLoggedInSavedReadBackAndLoggedOut()
        {
            StartUsers();
            var builder = Project.Resolve<AccountBuilder>();
            var users = Project.Resolve<IUserService>();
            var data = Project.Resolve<IUserDataProvider>();

            builder.StartNewAccount();
            builder.SetUsername("Mia");
            builder.EnrollInProgramme(math, 2);
            var id = Await(builder.CreateAccount());
            Assert.Equal(AccountBuilderStep.Done, builder.CurrentStep);
            Assert.True(Await(users.HasAvailableProfiles()));

            var profile = Await(users.LogInAs(id));
            Assert.True(users.Authenticated);
            Assert.Equal("Mia", profile.PlayerName.Value);

            // A change to the logged-in profile and progress is saved on its own (autosave).
            Await(users.SetPlayerName("Mila"));
            Await(users.SetPlayerGrade(id, 3));
            Frames(5);

            // Read back from storage, as a new start would.
            Await(data.Reset());
            Assert.Equal("Mila", data.GetUserProfileByPlayerGuid(id).PlayerName.Value);
            Assert.Equal(3, Await(data.GetUserProgressByPlayerGuid(id)).PlayerGrade.Value);

            Await(users.LogOut());
            Assert.False(users.Authenticated);
            Assert.Null(users.Profile);
        }
        [Fact]
        public void MigrationsTurnOldSavedDataIntoDataTheGameReads()
        {
            // A profile and progress as the oldest version saved them: grade, building and playtime
            // in the profile, progress under one key for all programmes, no player type.
            var id = Guid.NewGuid();
            PlayerPrefs.SetString("PlayerProfile", "{\"" + id + "\":{\"PlayerName\":{\"Value\":\"Mia\",\"HasValue\":true}," +
                "\"PlayerGrade\":{\"Value\":2,\"HasValue\":true},\"PlayerCurrentBuilding\":{\"Value\":\"b1\",\"HasValue\":true}," +
                "\"PlayerUnlockedFirstBuilding\":{\"Value\":true,\"HasValue\":true},\"TotalPlaytime\":{\"Value\":\"00:12:00\",\"HasValue\":true}}}");
            PlayerPrefs.SetString("PlayerProgress", "{\"" + id + "\":{\"Stars\":{\"ex1\":3}}}");

            // Start-up migrates before the user providers load.
            LoadScene(MelvoRio.CantWaitToLearn.App.SceneHelper.Splash);
            Assert.True(RunUntil(() => IsLoaded("Accounts") || IsLoaded("ChooseContext"), 3000));
            var migrator = Project.Resolve<UserDataMigrator>();
            Assert.Equal(7, migrator.ExecutedMigrationVersions.Count);
            Assert.False(Await(migrator.ExecuteMigrations()));
            // A device that already had a profile has finished setup and keeps its content offline.
            Assert.True(PlayerPrefsUtils.GetBool(PlayerPrefBools.HasCompletedSetup));
            Assert.Equal(MelvoRio.CantWaitToLearn.DownloadMode.DownloadMode.Offline, Project.Resolve<MelvoRio.CantWaitToLearn.DownloadMode.DownloadModeModel>().DownloadMode);

            var profile = Project.Resolve<IUserDataProvider>().GetUserProfileByPlayerGuid(id);
            Assert.Equal("Mia", profile.PlayerName.Value);
            Assert.Equal(UserType.Student, profile.PlayerType.Value);
            // The old progress is the math programme's, as the server names it.
            var serverMath = Project.Resolve<ProgrammeLibrary>().GetProgrammeById("ua-uk-math");
            var progress = Await(Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(serverMath)).GetProgressForUser(id));
            Assert.Equal(2, progress.PlayerGrade.Value);
            Assert.Equal("b1", progress.PlayerCurrentBuilding.Value);
            Assert.Equal(TimeSpan.FromMinutes(12), progress.TotalPlaytime.Value);
            Assert.Equal(3, progress.Stars["ex1"]);
        }

        [Fact]
        public void MigrationsMoveALearnersGradeWhenAnotherLearnerHasNoProgressYet()
        {
            // Mia has played; Ben was made on the same device but has no progress saved yet.
            var mia = Guid.NewGuid();
            var ben = Guid.NewGuid();
            PlayerPrefs.SetString("PlayerProfile", "{\"" + mia + "\":{\"PlayerName\":{\"Value\":\"Mia\",\"HasValue\":true}," +
                "\"PlayerGrade\":{\"Value\":2,\"HasValue\":true},\"PlayerCurrentBuilding\":{\"Value\":\"b1\",\"HasValue\":true}," +
                "\"PlayerUnlockedFirstBuilding\":{\"Value\":true,\"HasValue\":true},\"TotalPlaytime\":{\"Value\":\"00:12:00\",\"HasValue\":true}}," +
                "\"" + ben + "\":{\"PlayerName\":{\"Value\":\"Ben\",\"HasValue\":true},\"PlayerGrade\":{\"Value\":1,\"HasValue\":true}," +
                "\"TotalPlaytime\":{\"Value\":\"00:00:00\",\"HasValue\":true}}}");
            PlayerPrefs.SetString("PlayerProgress", "{\"" + mia + "\":{\"Stars\":{\"ex1\":3}}}");

            LoadScene(MelvoRio.CantWaitToLearn.App.SceneHelper.Splash);
            Assert.True(RunUntil(() => IsLoaded("Accounts") || IsLoaded("ChooseContext"), 3000));
            Assert.Equal("Ben", Project.Resolve<IUserDataProvider>().GetUserProfileByPlayerGuid(ben).PlayerName.Value);
            var serverMath = Project.Resolve<ProgrammeLibrary>().GetProgrammeById("ua-uk-math");
            var progress = Await(Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(serverMath)).GetProgressForUser(mia));
            Assert.Equal(2, progress.PlayerGrade.Value);
            Assert.Equal("b1", progress.PlayerCurrentBuilding.Value);
            Assert.Equal(TimeSpan.FromMinutes(12), progress.TotalPlaytime.Value);
        }
    }
}
