/*
 * End-to-end tests of the Google Classroom flow against the test server, which issues OAuth codes
 * and tokens and keeps Drive files and Classroom courses, course work and submissions. They cover
 * the login and onboarding scenes, profiles, progress and class config in Drive, token renewal,
 * class data for teachers and pupils, pupil progress uploaded to Azure and imported by the
 * teacher, placements, and the teacher result screens. Tests either drive scenes, tapping buttons
 * through reflection, or call services directly after GoogleDataService.Initialize with a user's
 * token. Drive and class data outlive a single test, so tests reset the class config first and
 * delete profiles and progress in finally blocks.
 */
using System;
using System.Linq;
using System.Net.Http;
using Cdm.Authentication.Browser;
using System.Collections.Generic;
using Cdm.Authentication.Clients;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.ClassroomLogin;
using MelvoRio.CantWaitToLearn.GoogleClassroom.Controller;
using MelvoRio.CantWaitToLearn.Storage;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Placement.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using UnityEngine;
using System.Reflection;
using System.Text;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>C1-C9 Google Classroom: login, class picker, onboarding, Google data, class data, teacher tools, placement.</summary>
    public class ClassroomTests : GameTest
    {
        private const string Teacher = "teacher@school.test";
        private const string Pupil = "pupil.two@school.test";
        /// <summary>
        /// The pupil belongs to both CourseId and OtherCourseId, which is why the class picker
        /// lists two classes. OtherCourseId is set up as the second teacher.
        /// </summary>
        private const string CourseId = "700000000001";
        private const string OtherTeacher = "teacher.two@school.test";
        private const string OtherCourseId = "700000000002";
        /// <summary>
        /// Both programmes use the shared font. Their UserProgressDataPostfix equals their Id, and
        /// math is the programme StartClassroom makes current.
        /// </summary>
        private readonly Programme math = new Programme { Id = "ua-uk-math", Label = "Math", UserProgressDataPostfix = "ua-uk-math",
            Fonts = new List<FontReference> { Font }, DefaultFont = Font, Colors = new List<ColorReference>() };
        private readonly Programme reading = new Programme { Id = "ua-uk-reading", Label = "Reading", UserProgressDataPostfix = "ua-uk-reading",
            Fonts = new List<FontReference> { Font }, DefaultFont = Font, Colors = new List<ColorReference>() };
        /// <summary>
        /// Font is static, so it is initialized before the instance fields above that use it, and
        /// they never see null.
        /// </summary>
        private static readonly FontReference Font = new FontReference { Id = "default", FontAsset = "math-regular.ttf" };

        /// <summary>What start-up and the school button do before the classroom login.</summary>
        private void StartClassroom()
        {
            // The programmes are registered and math is made current before user data is
            // initialized. The game context is switched to Classroom last, and five frames let
            // listeners react before the test goes on.
            var library = Project.Resolve<ProgrammeLibrary>();
            library.AddProgrammes(math, reading);
            library.SetCurrentProgramme(math);
            Await(Project.Resolve<IUserDataProvider>().Initialize());
            Project.Resolve<AzureContainerStorageService>().Initialize();
            Project.Resolve<GameContextController>().SetGameContextMode(GameContextMode.Classroom);
            Frames(5);
        }

        /// <summary>The consent screen as the user's browser meets it: the server's code for this user.</summary>
        private static void SignInAs(string email)
        {
            // Redirects are not followed, so the 302 reply's Location header can be read for the
            // code the server issues.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // login_hint chooses which user the server's consent step signs in. The redirect URI
            // is a loopback address.
            var reply = http.GetAsync(Server.BaseUrl + "/google/auth?redirect_uri=http://127.0.0.1:2985&login_hint=" + email).Result;
            // Splits the redirect's query into key/value pairs. Splitting on the first '=' only
            // keeps any '=' inside a value intact.
            var query = reply.Headers.Location.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2));
            // Stores the unescaped code for the login that follows.
            StandaloneBrowser.Code = Uri.UnescapeDataString(query.First(p => p[0] == "code")[1]);
        }

        /// <summary>A finished sign-in's tokens for the user, straight from the server.</summary>
        private static OAuthTokenData Token(string email) =>
            new OAuthTokenData(new AccessTokenResponse { accessToken = Server.Google.IssueAccessToken(email), expiresIn = 3599 });

        [Fact]
        public void SignedInTeacherWithoutProfileIsSentToTeacherOnboarding()
        {
            StartClassroom();
            SignInAs(Teacher);
            LoadScene("ClassroomLogin");
            // A teacher who signs in with no profile in Drive is sent to the ClassroomOnboarding
            // scene.
            Assert.True(RunUntil(() => IsLoaded("ClassroomOnboarding")));
        }

        [Fact]
        public void OnboardingCreatesTheTeacherAccountInDriveAndTheNextLoginGoesToTheTeacherTool()
        {
            StartClassroom();
            SignInAs(Teacher);
            LoadScene("ClassroomLogin");
            Assert.True(RunUntil(() => IsLoaded("ClassroomOnboarding")));

            // A few frames let the onboarding views build their buttons before the avatar button
            // is tapped.
            Frames(3);
            // Taps the owl avatar's button, then confirms the avatar choice.
            Tap(SceneContainer("ClassroomOnboarding").Resolve<AvatarSelectionView>().AvatarImageCollection["owl"], "button");
            Tap(SceneContainer("ClassroomOnboarding").Resolve<ClassroomOnboardingView>(), "confirmAvatar");
            // The account reaches Drive with the chosen avatar.
            byte[] drive = null;
            // Polls the server's Drive until profile.json exists with content. The lambda stores
            // that content in drive for the checks that follow.
            Assert.True(RunUntil(() => (drive = Server.Google.Files().FirstOrDefault(f => f.Name == "profile.json")?.Content) != null));
            Assert.Contains("\"owl\"", Encoding.UTF8.GetString(drive));
            Assert.True(RunUntil(() => IsLoaded("CaregiverMenu")));
            var google = Project.Resolve<GoogleDataService>();
            try
            {
                // The saved name is not typed during onboarding; it matches the name the server
                // holds for the teacher.
                var saved = Await(google.GetCurrentUserDataProfile());
                Assert.Equal("Tess", saved.PlayerName.Value);
                Assert.True(saved.IsTeacher);

                // A second sign-in finds the existing profile, skips onboarding and goes to
                // CaregiverMenu with the same PlayerGuid.
                SignInAs(Teacher);
                LoadScene("ClassroomLogin");
                Assert.True(RunUntil(() => IsLoaded("CaregiverMenu")));
                Assert.Equal(saved.PlayerGuid.Value, Project.Resolve<IUserService>().Profile.PlayerGuid.Value);
            }
            finally
            {
                // Deleting the profile afterwards lets later tests meet the teacher again as a
                // user without a profile.
                Await(google.DeleteUserDataProfile());
            }
        }

        [Fact]
        public void ProfileAndProgressAreKeptInDriveAppDataAndClassConfigInACourseWork()
        {
            var google = Project.Resolve<GoogleDataService>();
            google.Initialize(Token(Pupil));
            var profile = new UserProfileData();
            profile.PlayerName.Value = "Paul";
            var progress = new UserProgressData();
            progress.Stars["ex1"] = 2;
            // Saving progress twice for the same programme and course overwrites one file, so only
            // one progress file shows up in Drive.
            Await(google.SaveCurrentUserDataProfile(profile));
            Await(google.SaveUserProgressData(progress, math.Id, CourseId));
            progress.Stars["ex1"] = 3;
            Await(google.SaveUserProgressData(progress, math.Id, CourseId));

            // Lists the app-data files owned by the pupil's Drive user. The progress file is named
            // course id, programme id, then _progressData.json.
            var names = Server.Google.Files().Where(f => f.Parents.Contains("appDataFolder") && f.Owner == "100000000000000000003").Select(f => f.Name).OrderBy(n => n);
            Assert.Equal(new[] { CourseId + "_" + math.Id + "_progressData.json", "profile.json" }, names);
            // Reset followed by a new Initialize drops any cached data, so the reads below come
            // from Drive.
            google.Reset();
            google.Initialize(Token(Pupil));
            Assert.Equal(profile.PlayerGuid.Value, Await(google.GetCurrentUserDataProfile()).PlayerGuid.Value);
            Assert.Equal(3, Await(google.GetUserProgressData(math.Id, CourseId)).Stars["ex1"]);
            Await(google.DeleteUserDataProfile());
            Await(google.RemoveUserProgressData(math.Id));
            // Once the profile is deleted, reading it returns null.
            Assert.Null(Await(google.GetCurrentUserDataProfile()));

            // The teacher saves the class config for the course, and the pupil can then read it
            // with only the course id.
            google.Initialize(Token(Teacher));
            var config = new ClassConfig { StartingGrades = new List<ProgrammeStartingGrade> { new ProgrammeStartingGrade { ProgrammeId = math.Id, StartingGrade = 2 } } };
            Await(google.SaveCourseConfig(CourseId, config));
            google.Initialize(Token(Pupil));
            Assert.Equal(2, Await(google.GetClassConfig(CourseId)).StartingGrades.Single(g => g.ProgrammeId == math.Id).StartingGrade);
        }

        [Fact]
        public void ProgressOfOneProgrammeIsKeptInItsOwnFilePerCourse()
        {
            var google = Project.Resolve<GoogleDataService>();
            google.Initialize(Token(Pupil));
            // A programme of its own, so that its progress files in the stand-in Drive are this test's.
            var programmeId = "c4" + Guid.NewGuid().ToString("N");
            var progress = new UserProgressData();
            progress.Stars["ex1"] = 2;
            var otherProgress = new UserProgressData();
            otherProgress.Stars["ex1"] = 1;
            try
            {
                Await(google.SaveUserProgressData(progress, programmeId, CourseId));
                Await(google.SaveUserProgressData(otherProgress, programmeId, OtherCourseId));

                // Each course's progress lives in its own file, so reloading returns 2 for
                // CourseId and 1 for OtherCourseId.
                google.Reset();
                google.Initialize(Token(Pupil));
                Assert.Equal(2, Await(google.GetUserProgressData(programmeId, CourseId)).Stars["ex1"]);
                Assert.Equal(1, Await(google.GetUserProgressData(programmeId, OtherCourseId)).Stars["ex1"]);
            }
            finally
            {
                // Removal is called with the programme id only and runs in finally, even if an
                // assertion failed.
                Await(google.RemoveUserProgressData(programmeId));
            }
        }

        [Fact]
        public void RemovingTheSignedInPupilsAccountDeletesItsProfileFromDrive()
        {
            var google = Project.Resolve<GoogleDataService>();
            google.Initialize(Token(Pupil));
            var profile = new UserProfileData();
            profile.PlayerName.Value = "Paul";
            Await(google.SaveCurrentUserDataProfile(profile));
            try
            {
                // StartClassroom runs after the profile is saved. data.Reset then reloads the user
                // data, so the Drive profile can be found by its PlayerGuid.
                StartClassroom();
                var data = Project.Resolve<IUserDataProvider>();
                Await(data.Reset());
                Assert.NotNull(data.GetUserProfileByPlayerGuid(profile.PlayerGuid.Value));

                // Removing the account deletes the pupil's profile.json from Drive as well as the
                // local entry.
                Await(Project.Resolve<IUserService>().RemoveUserAccount(profile.PlayerGuid.Value));
                Assert.DoesNotContain(Server.Google.Files(), f => f.Name == "profile.json" && f.Owner == "100000000000000000003");
            }
            finally
            {
                // Runs even if the account removal already deleted the profile.
                Await(google.DeleteUserDataProfile());
            }
        }

        [Fact]
        public void AnExpiringAccessTokenIsRenewedWithTheRefreshToken()
        {
            StartClassroom();
            SignInAs(Teacher);
            // Authenticate goes through the full sign-in and returns both an access token and a
            // refresh token.
            var signIn = Await(Project.Instantiate<GoogleAuthenticationController>().Authenticate());
            var google = Project.Resolve<GoogleDataService>();
            // A 60-second lifetime makes renewal fall due during the test. RunUntil waits until
            // the service holds a different access token.
            google.Initialize(new OAuthTokenData(new AccessTokenResponse { accessToken = signIn.AccessToken, refreshToken = signIn.RefreshToken, expiresIn = 60 }));
            Assert.True(RunUntil(() => google.AccessToken != signIn.AccessToken, 600));
            // The renewed token works: a Classroom call made with it returns the teacher's
            // profile.
            Assert.Equal("Tess", Await(google.GetClassroomProfileOfAuthenticatedUser()).Name.GivenName);
        }
    
        /// <summary>The teacher's class settings as a fresh class has them, whatever an earlier test saved.</summary>
        private void ClearClassConfig()
        {
            var google = Project.Resolve<GoogleDataService>();
            // This also leaves GoogleDataService initialized as the teacher. Later tests that call
            // it right after this helper rely on that.
            google.Initialize(Token(Teacher));
            Await(google.SaveCourseConfig(CourseId, new ClassConfig()));
        }

        [Fact]
        public void TeacherSetsUpAClassThatThePupilThenSeesWithItsStartingGrade()
        {
            ClearClassConfig();
            var classes = Project.Resolve<ClassDataProvider>();
            // In Classroom mode the provider reads courses through GoogleDataService, which
            // currently holds the teacher's token.
            classes.Initialize(GameContextMode.Classroom);
            var course = Await(classes.GetAllTeacherCourseData()).Single();
            Assert.Equal("Class 1A", course.Name);
            // Creates the class from the Classroom course with a math starting grade of 3, and the
            // returned class reports that grade.
            var created = Await(classes.InitializeCWTLClassFromCourse(course, new ProgrammeStartingGrade { ProgrammeId = math.Id, StartingGrade = 3 }));
            Assert.Equal(3, created.StartingGrades[math.Id]);

            // After switching to the pupil's token and re-initializing, the pupil sees the same
            // course with grade 3. The student list is sorted before it is compared.
            Project.Resolve<GoogleDataService>().Initialize(Token(Pupil));
            classes.Initialize(GameContextMode.Classroom);
            var seen = Await(classes.GetAllClasses()).Single(c => c.Id == CourseId);
            Assert.Equal((CourseId, 3), (seen.Id, seen.StartingGrades[math.Id]));
            Assert.Equal(new[] { "Paul Pupil", "Pia Pupil" }, Await(classes.GetStudentsDataByClass(CourseId)).Select(s => s.Name).OrderBy(n => n));

            // On the device, one default class stands in for the classroom.
            classes.Initialize(GameContextMode.OnDevice);
            Assert.Equal("Default Class", Await(classes.GetAllClasses()).Single().Name);
        }

        /// <summary>Taps the view's button.</summary>
        private static void Tap(object view, string button) => ((UnityEngine.UI.Button)view.GetType().GetField(button, Serialized).GetValue(view)).onClick.Invoke();

        [Fact]
        public void PupilInTwoClassesSignsInPicksOneAndStartsItsProgrammeAtItsStartingGrade()
        {
            ClearClassConfig();
            var google = Project.Resolve<GoogleDataService>();
            // As the second teacher, saves a math starting grade of 2 for the other course; the
            // pupil should start with that grade after picking it.
            google.Initialize(Token(OtherTeacher));
            Await(google.SaveCourseConfig(OtherCourseId, new ClassConfig { StartingGrades = new List<ProgrammeStartingGrade> { new ProgrammeStartingGrade { ProgrammeId = math.Id, StartingGrade = 2 } } }));
            // The pupil's account as onboarding left it in Drive.
            google.Initialize(Token(Pupil));
            var profile = new UserProfileData();
            profile.PlayerName.Value = "Paul";
            Await(google.SaveCurrentUserDataProfile(profile));
            try
            {
                StartClassroom();
                SignInAs(Pupil);
                LoadScene("ClassroomLogin");
                // A pupil with a profile and two classes is sent to the class picker, not straight
                // to a programme.
                Assert.True(RunUntil(() => IsLoaded("ClassroomSelection")));
                var view = SceneContainer("ClassroomSelection").Resolve<ClassroomSelectionView>();
                // Waits for both class rows, lets one more frame pass, then selects the row
                // labelled Class 1B before confirming.
                Assert.True(RunUntil(() => view.GetComponentsInChildren<ClassSelectionItem>().Length == 2));
                Frames(1);
                view.GetComponentsInChildren<ClassSelectionItem>().Single(row => row.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "Class 1B").SelectionToggle.isOn = true;
                Tap(view, "ConfirmButton");
                Assert.True(RunUntil(() => IsLoaded("Programme")));
                var classes = Project.Resolve<ClassDataProvider>();
                Assert.Equal(OtherCourseId, classes.CurrentClass.Id);
                var progress = Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(math));
                // The chosen class's starting grade of 2 becomes the pupil's math grade.
                Assert.Equal(2, Await(progress.GetProgressForUser(profile.PlayerGuid.Value)).PlayerGrade.Value);
            }
            finally
            {
                // Re-initializes as the pupil before cleanup, because the flow may have changed
                // the service's current user.
                google.Initialize(Token(Pupil));
                Await(google.DeleteUserDataProfile());
                Await(google.RemoveUserProgressData(math.Id));
            }
        }

        [Fact]
        public void TeacherImportsTheProgressPupilsLeftInAzureIntoLocalProfiles()
        {
            ClearClassConfig();
            StartClassroom();
            // After the classroom start-up the context is switched back to OnDevice, with five
            // frames to apply it.
            Project.Resolve<GameContextController>().SetGameContextMode(GameContextMode.OnDevice);
            Frames(5);
            var google = Project.Resolve<GoogleDataService>();
            var work = Await(google.GetCourseWork(CourseId));
            // Picks the pupil's submission on the course work. Its id becomes part of the blob
            // name the teacher's import looks up.
            var submission = Await(google.GetAllStudentSubmission(CourseId, work)).Single(s => s.UserId == "100000000000000000003");
            // What the pupil's game uploads under its submission.
            var pupilGuid = Guid.NewGuid();
            // The blob goes to the container named after the programme id. Its name is course id,
            // course work id, submission id, then _progress.json.
            Await(Project.Resolve<AzureContainerStorageService>().UploadObjectToAzureBlobStorage(
                new CompressedUserProgress { PlayerGuid = pupilGuid, ProgrammeId = math.Id, PlayerGrade = 2, CompletedExerciseIds = new List<string>() },
                math.Id, CourseId + "_" + work.Id + "_" + submission.Id + "_progress.json"));

            // The teacher screen loads the programme's content (as downloaded: none here) before importing.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, math.Id, "content"));
            // The content folder exists but is empty, so the programme loads no content.
            Project.Resolve<IRemoteContentService>().LoadProgrammeContent(math);
            var course = new CourseData(CourseId, "Class 1A", null);
            Await(Project.Resolve<FetchClassroomUserDataCommand.Factory>().Create().Execute(course, math));
            Frames(5);

            var data = Project.Resolve<IUserDataProvider>();
            var imported = data.GetUserProfileByPlayerGuid(pupilGuid);
            // The imported local profile takes its name and external service id from the Classroom
            // student. Its grade comes from the uploaded progress.
            Assert.Equal(("Paul Pupil", "100000000000000000003"), (imported.PlayerName.Value, imported.ExternalServiceId.Value));
            var progress = Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(math));
            Assert.Equal(2, Await(progress.GetProgressForUser(pupilGuid)).PlayerGrade.Value);
        }
    
        /// <summary>
        /// The building that the placement tests move pupils to.
        /// </summary>
        private const string Building = "math-g1-building-1";

        /// <summary>Math's common and grade 1 packages as the download leaves them in the programme's content folder.</summary>
        private void DownloadMathContent()
        {
            // Copies each package's files into persistentDataPath/<programme id>/content, keeping
            // relative paths. File.Copy without overwrite throws if a file exists, so this runs at
            // most once per test.
            var packages = System.IO.Path.Combine(Server.ContentRoot, "programmes", "math", "packages");
            foreach (var package in new[] { "math-common", "math-grade-g1" })
            {
                var from = System.IO.Path.Combine(packages, package);
                foreach (var file in System.IO.Directory.GetFiles(from, "*", System.IO.SearchOption.AllDirectories))
                {
                    var to = System.IO.Path.Combine(Application.persistentDataPath, math.Id, "content", System.IO.Path.GetRelativePath(from, file));
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(to));
                    System.IO.File.Copy(file, to);
                }
            }
        }

        /// <summary>The user's account in Drive, as onboarding left it, logged in as the login does.</summary>
        private UserProfileData LogInWithAccount(string email, UserType type)
        {
            // Saves a profile of the given type in Drive, resets the data provider so it reads
            // that profile, then logs in as it. The service stays initialized as this user.
            var google = Project.Resolve<GoogleDataService>();
            google.Initialize(Token(email));
            var profile = new UserProfileData();
            profile.PlayerName.Value = email;
            profile.PlayerType.Value = type;
            Await(google.SaveCurrentUserDataProfile(profile));
            Await(Project.Resolve<IUserDataProvider>().Reset());
            Await(Project.Resolve<IUserService>().LogInAs(profile.PlayerGuid.Value));
            return profile;
        }

        [Fact]
        public void PupilIsMovedToTheBuildingTheTeacherPlacedItAtOnce()
        {
            ClearClassConfig();
            // A placement for the pupil's user id into the building, on grade-g1.
            var placement = new PlacementData { PlacementGuid = Guid.NewGuid(), PlayerId = "100000000000000000003",
                PlacedAt = new PlacementLocation { LocationId = Building, LocationType = PlacementLocationType.Building, LocationGradeId = "grade-g1" } };
            var google = Project.Resolve<GoogleDataService>();
            // Saved as the teacher, whose token ClearClassConfig left in the service.
            Await(google.SaveCourseConfig(CourseId, new ClassConfig
            {
                StartingGrades = new List<ProgrammeStartingGrade> { new ProgrammeStartingGrade { ProgrammeId = math.Id, StartingGrade = 1 } },
                StudentPlacements = new List<ProgrammeStudentPlacement> { new ProgrammeStudentPlacement { ProgrammeId = math.Id, PlacementDatas = new List<PlacementData> { placement } } }
            }));
            StartClassroom();
            DownloadMathContent();
            // The building's first upgrade (the sample grade has none; placing unlocks a building's first upgrade).
            var upgrades = System.IO.Path.Combine(Application.persistentDataPath, math.Id, "content", "content", "upgrades");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(upgrades, "majorupgrades"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(upgrades, "characters"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(upgrades, "animals"));
            // The building's file lists mu-1, whose file names ch-1 and an-1, and those two files
            // complete the chain.
            System.IO.File.WriteAllText(System.IO.Path.Combine(upgrades, "upgrades-" + Building + ".json"), "{\"BuildingId\":\"" + Building + "\",\"MajorUpgradeReferences\":[\"mu-1\"]}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(upgrades, "majorupgrades", "mu-1.json"), "{\"MajorUpgradeId\":\"mu-1\",\"CharacterId\":\"ch-1\",\"AnimalId\":\"an-1\"}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(upgrades, "characters", "ch-1.json"), "{\"CharacterId\":\"ch-1\"}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(upgrades, "animals", "an-1.json"), "{\"CharacterId\":\"an-1\"}");
            var pupil = LogInWithAccount(Pupil, UserType.Student);
            try
            {
                var classes = Project.Resolve<ClassDataProvider>();
                // The pupil's current class is set before the programme changes, so the placements
                // for this course can be found.
                Await(classes.SetCurrentUsersCurrentClass(Await(classes.GetClass(CourseId))));
                // The programme launch: its content and the pupil's progress, then the placements.
                Await(Project.Resolve<ChangeProgrammeCommand.Factory>().Create(math.Id).Execute());
                Await(Project.Resolve<ProcessPlacementsCommand.Factory>().Create().ProgressPlacementsForProgramme(math));

                var progress = Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(math));
                var placed = Await(progress.GetProgressForUser(pupil.PlayerGuid.Value));
                // The pupil now stands in the building at grade 1. The placement's guid is
                // recorded as processed, so none remain unprocessed for the pupil.
                Assert.Equal((Building, 1), (placed.PlayerCurrentBuilding.Value, placed.PlayerGrade.Value));
                Assert.Contains(placement.PlacementGuid, placed.PlacementInfo.ProcessedPlacementGuids);
                Assert.Empty(Await(Project.Resolve<GoogleClassroomPlacementService>().GetUnprocessedPlacementDataForCurrentUser(classes.CurrentClass, math, "100000000000000000003")));
            }
            finally
            {
                Await(google.DeleteUserDataProfile());
                Await(google.RemoveUserProgressData(math.Id));
            }
        }

        /// <summary>
        /// Binding flags for the private instance fields that the reflection helpers read.
        /// </summary>
        private const BindingFlags Serialized = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>What a pupil's game uploads for its submission: its progress in the class's programme.</summary>
        private void UploadPupilProgress(string userId, Guid playerGuid, int grade, params string[] completedExerciseIds)
        {
            // Builds the progress that a pupil's game uploads, with an empty assessment list, and
            // hands it to the other overload.
            UploadPupilProgress(userId, new CompressedUserProgress { PlayerGuid = playerGuid, ProgrammeId = math.Id, PlayerGrade = grade,
                CompletedExerciseIds = completedExerciseIds.ToList(), AssessmentProgress = new List<AssessmentProgress>() });
        }

        /// <summary>
        /// Looks up the course work and the user's submission with whatever token GoogleDataService
        /// holds (the teacher's after ClearClassConfig), then uploads under the blob name the
        /// import expects.
        /// </summary>
        private void UploadPupilProgress(string userId, CompressedUserProgress progress)
        {
            var google = Project.Resolve<GoogleDataService>();
            var work = Await(google.GetCourseWork(CourseId));
            var submission = Await(google.GetAllStudentSubmission(CourseId, work)).Single(s => s.UserId == userId);
            Await(Project.Resolve<AzureContainerStorageService>().UploadObjectToAzureBlobStorage(
                progress, math.Id, CourseId + "_" + work.Id + "_" + submission.Id + "_progress.json"));
        }

        [Fact]
        public void TeacherResultsShowWhichLessonsEachPupilOfTheClassCompleted()
        {
            ClearClassConfig();
            var google = Project.Resolve<GoogleDataService>();
            // Starting grade 1 matches the grade-1 content that DownloadMathContent provides.
            Await(google.SaveCourseConfig(CourseId, new ClassConfig { StartingGrades = new List<ProgrammeStartingGrade> { new ProgrammeStartingGrade { ProgrammeId = math.Id, StartingGrade = 1 } } }));
            StartClassroom();
            DownloadMathContent();
            // The lesson with one exercise (and the exercises' image list); Paul completed it, Pia did not.
            var content = System.IO.Path.Combine(Application.persistentDataPath, math.Id, "content", "content");
            // One lesson holding exercise ex-1, plus an empty exercise image list.
            System.IO.File.WriteAllText(System.IO.Path.Combine(content, "lessons", "math-g1-b1-lesson-1.json"),
                "{\"LessonId\":\"math-g1-b1-lesson-1\",\"LessonType\":\"Lesson\",\"Configuration\":[{\"ExerciseId\":\"ex-1\"}]}");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(content, "imagecollection"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(content, "imagecollection", "exercisescollection.json"), "[]");
            var paul = Guid.NewGuid();
            // The first pupil has completed ex-1. The second has uploaded progress with no
            // completed exercises.
            UploadPupilProgress("100000000000000000003", paul, 1, "ex-1");
            UploadPupilProgress("100000000000000000002", Guid.NewGuid(), 1);
            LogInWithAccount(Teacher, UserType.Teacher);
            try
            {
                LoadScene("CaregiverMenu");
                var view = SceneContainer("CaregiverMenu").Resolve<MelvoRio.CantWaitToLearn.TeacherScreen.TeacherScreenView>();
                // Waits for one name row per pupil. Inactive rows are included with true.
                Assert.True(RunUntil(() => view.GetComponentsInChildren<MelvoRio.CantWaitToLearn.TeacherScreen.ResultsNameView>(true).Length == 2));
                Frames(5);

                Assert.Equal(new[] { "Paul Pupil", "Pia Pupil" }, view.GetComponentsInChildren<MelvoRio.CantWaitToLearn.TeacherScreen.ResultsNameView>(true)
                    .Select(row => row.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text));
                // Reaches into the screen's private dictionaries: the lesson's result view, then
                // its rows keyed by player guid, then each row's lessonCheckmark.
                var lesson = ((System.Collections.IDictionary)view.GetType().GetField("lessonsResultViewsByLessonId", Serialized).GetValue(view))["math-g1-b1-lesson-1"];
                var rows = (System.Collections.IDictionary)lesson.GetType().GetField("studentProgressions", Serialized).GetValue(lesson);
                Assert.Equal(2, rows.Count);
                // The known guid marks the first pupil; any other guid is the second pupil.
                var checkmarks = rows.Keys.Cast<Guid>().ToDictionary(guid => guid == paul ? "Paul" : "Pia",
                    guid => ((UnityEngine.UI.Image)rows[guid].GetType().GetField("lessonCheckmark", Serialized).GetValue(rows[guid])).gameObject.activeSelf);
                // Only the pupil who completed ex-1 has an active checkmark.
                Assert.Equal(new Dictionary<string, bool> { ["Paul"] = true, ["Pia"] = false }, checkmarks);
            }
            finally
            {
                Await(google.DeleteUserDataProfile());
            }
        }

        [Fact]
        public void TeacherSetsTheClassGradeAndPlacementInTheStudentOverviewWhichThenListsThePupilsGrades()
        {
            ClearClassConfig();
            StartClassroom();
            DownloadMathContent();
            UploadPupilProgress("100000000000000000003", Guid.NewGuid(), 2);
            UploadPupilProgress("100000000000000000002", Guid.NewGuid(), 1);
            var google = Project.Resolve<GoogleDataService>();
            LogInWithAccount(Teacher, UserType.Teacher);
            try
            {
                LoadScene("CaregiverMenu");
                var scene = SceneContainer("CaregiverMenu");
                var view = scene.Resolve<MelvoRio.CantWaitToLearn.TeacherScreen.StudentOverviewView>();
                // A non-null PanelEnabled is taken as the sign that the overview is ready for
                // taps.
                Assert.True(RunUntil(() => view.PanelEnabled != null));
                Frames(5);
                // Set grade opens the placement panel. OK opens its confirmation, and confirming
                // there saves the class config.
                Tap(view, "setGradeButton");
                var placement = scene.Resolve<MelvoRio.CantWaitToLearn.Placement.View.PlacementPanelView>();
                Assert.True(RunUntil(() => placement.gameObject.activeInHierarchy));
                Frames(1);
                Tap(placement, "okButton");
                var confirmation = placement.GetComponentInChildren<MelvoRio.CantWaitToLearn.Placement.View.PlacementPanelConfirmationView>();
                Assert.True(RunUntil(() => confirmation.gameObject.activeInHierarchy));
                Frames(1);
                Tap(confirmation, "confirmButton");

                ClassConfig config = null;
                // Polls up to 100 times, 20 frames apart. While config is null,
                // config?.StartingGrades.Count > 0 is false, so the loop keeps going until a grade
                // is saved.
                for (int i = 0; i < 100 && !(config?.StartingGrades.Count > 0); i++)
                {
                    Frames(20);
                    config = Await(google.GetClassConfig(CourseId));
                }
                // Accepting the panel's defaults saves grade 1 and places both pupils in the
                // building.
                Assert.Equal(1, config.StartingGrades.Single(g => g.ProgrammeId == math.Id).StartingGrade);
                var placed = config.StudentPlacements.Single(p => p.ProgrammeId == math.Id).PlacementDatas;
                Assert.Equal(new[] { "100000000000000000002", "100000000000000000003" }, placed.Select(p => p.PlayerId).OrderBy(id => id));
                Assert.All(placed, p => Assert.Equal(Building, p.PlacedAt.LocationId));

                // With the class set up, the overview imports the pupils' progress: a row each with name and grade.
                string[][] Rows() => view.GetComponentsInChildren<MelvoRio.CantWaitToLearn.TeacherScreen.StudentListItemView>(true)
                    .Select(row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Take(2).Select(label => label.text).ToArray()).ToArray();
                // Waits until both rows show a grade, since rows can appear before the import
                // fills them in.
                Assert.True(RunUntil(() => Rows().Length == 2 && Rows().All(row => !string.IsNullOrEmpty(row[1]))));
                Assert.Equal(new[] { new[] { "Paul Pupil", "2" }, new[] { "Pia Pupil", "1" } }, Rows().OrderBy(row => row[0]));
            }
            finally
            {
                Await(google.DeleteUserDataProfile());
            }
        }

        [Fact]
        public void TheStudentOverviewShowsAPupilsPlaytimeOfMoreThanADayInFull()
        {
            ClearClassConfig();
            var google = Project.Resolve<GoogleDataService>();
            Await(google.SaveCourseConfig(CourseId, new ClassConfig { StartingGrades = new List<ProgrammeStartingGrade> { new ProgrammeStartingGrade { ProgrammeId = math.Id, StartingGrade = 1 } } }));
            StartClassroom();
            DownloadMathContent();
            // Paul has played for a day and two and a half hours.
            UploadPupilProgress("100000000000000000003", new CompressedUserProgress { PlayerGuid = Guid.NewGuid(), ProgrammeId = math.Id, PlayerGrade = 1,
                CompletedExerciseIds = new List<string>(), AssessmentProgress = new List<AssessmentProgress>(), TotalPlaytime = new TimeSpan(1, 2, 30, 0) });
            LogInWithAccount(Teacher, UserType.Teacher);
            try
            {
                LoadScene("CaregiverMenu");
                var view = SceneContainer("CaregiverMenu").Resolve<MelvoRio.CantWaitToLearn.TeacherScreen.StudentOverviewView>();
                // Takes the third label, the playtime, from the row of the pupil whose grade shows
                // 1.
                string Playtime() => view.GetComponentsInChildren<MelvoRio.CantWaitToLearn.TeacherScreen.StudentListItemView>(true)
                    .Select(row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).ToArray())
                    .Where(labels => labels[0].text == "Paul Pupil" && labels[1].text == "1").Select(labels => labels[2].text).FirstOrDefault();
                Assert.True(RunUntil(() => Playtime() != null));
                // One day, two hours and thirty minutes is shown as hours without wrapping at 24:
                // 24 + 2 = 26h 30m.
                Assert.Equal("26h 30m", Playtime());
            }
            finally
            {
                Await(google.DeleteUserDataProfile());
            }
        }
    }
}
