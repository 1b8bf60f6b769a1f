/*
 * Drives the sign-in to Google Classroom for a Unity scene: it authenticates, passes the token to
 * the Google data service, then treats the account as a teacher if it teaches any course and as a
 * pupil otherwise. Both paths look up the active profile stored on the device. With no profile
 * they set up the account builder and load onboarding. With a profile they correct its stored type
 * (and, for teachers, its name and external id), log in through the user service, and load the
 * next scene. The debug entry points switch both data providers to on-device mode and build a
 * classroom profile from an email alone.
 */
using System;
using System.Collections.Generic;
using Cdm.Authentication.Clients;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using Syvovo.ScreenTransition;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Name = Google.Apis.Classroom.v1.Data.Name;
using MelvoRio.CantWaitToLearn.PlaySession.Controller;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
    public class ClassroomLoginController : MonoBehaviour
    {
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected LoaderView globalLoaderView;

        [Inject]
        protected IUserService userService;

        [Inject]
        protected ZenjectSceneLoader sceneLoader;

        [Inject]
        protected AccountBuilder accountBuilder;

        [Inject]
        protected GoogleDataService googleDataService;

        [Inject]
        protected ProgressProvider progressProvider;

        [Inject]
        protected ClassroomLoginView classroomLoginView;

        [Inject]
        protected FeatureFlags featureFlags;
        
        [Inject]
        protected GameContextController gameContextController;
        
        [Inject]
        protected ClassDataProvider classDataProvider;

        [Inject]
        protected AbstractGoogleAuthenticationController googleAuthenticationController;


        [Inject]
        protected IUserDataProvider userDataProvider;
 
        [Inject]
        private PlaySessionController playSessionController;   
        
        /// <summary>
        /// Unity calls this on scene start. The login flow is not awaited, so the loader starts
        /// hiding at once, and the flow shows it again once authentication returns.
        /// </summary>
        protected async UniTaskVoid Start()
        {
            classroomLoginView.ShowDebugButtons(featureFlags.DebugGoogleClassroomInteraction);
            StartLoginFlow().Forget();
            await globalLoaderView.HideAsync();
        }

        protected async UniTask StartLoginFlow()
        {
            // The global loader is shown only after authentication completes, not while it is in
            // progress.
            OAuthTokenData authenticationResult = await googleAuthenticationController.Authenticate();
            await globalLoaderView.ShowAsync();
            googleDataService.Initialize(authenticationResult);
            await PlayerLogin();
            // Persisted play-session events are sent only after PlayerLogin has finished,
            // including its scene load.
            await playSessionController.DispatchPersistedEvents();
        }

        public async UniTask DeleteProfile()
        {
            await googleDataService.DeleteUserDataProfile();
        }
        
        public async UniTask PlayerLogin()
        {
            UserProfile userProfile = await googleDataService.GetClassroomProfileOfAuthenticatedUser();
            Debug.Log("logged in as: " + userProfile.Name.FullName);
            // Any course this account teaches makes it a teacher; none sends it down the pupil path.
            var courses = await googleDataService.GetCourses("me");
            if (courses.Count > 0)
            {
                Debug.Log("You are a teacher in " + courses.Count + " courses");
                await LoginTeacher(userProfile);
            }
            else
            {
                await LoginStudent(userProfile);
            }
        }

        /// <summary>
        /// Switches to on-device providers before logging in, so FetchAccountData reads profiles
        /// from the device. The fake profile has only an email and a given name, and the given name
        /// is the email itself. Its Id stays unset.
        /// </summary>
        public async UniTask LoginTeacherDebug(string email)
        {
            await gameContextController.SwitchUserDataProvider(GameContextMode.OnDevice);
            gameContextController.SwitchClassDataProvider(GameContextMode.OnDevice);
            Name name = new Name();
            name.GivenName = email;
            var userProfile = new UserProfile
            {
                EmailAddress = email,
                Name = name
            };
            await LoginTeacher(userProfile);
        }

        public async UniTask LoginTeacher(UserProfile classroomProfile)
        {
            // Null means the device has no active profile, and that sends the user to onboarding
            // below.
            UserProfileData userProfile = await FetchAccountData();
            if (userProfile == null)
            {
                // The builder is only set up here: nothing is saved and no one is logged in,
                // because onboarding continues from this state.
                accountBuilder.StartNewAccount();
                accountBuilder.SetUsername(classroomProfile.Name.GivenName);
                accountBuilder.SetEmail(classroomProfile.EmailAddress);
                accountBuilder.SetUserType(UserType.Teacher);
            }
            else
            {
                // The profile is rewritten and saved once if the external id or the given name
                // differs. For example, a stored name "Ana" against a Classroom given name "Ana
                // Maria" updates the name, the id and the type. Setting PlayerType here means the
                // check below finds nothing left to change.
                if (userProfile.ExternalServiceId.Value != classroomProfile.Id || userProfile.PlayerName.Value != classroomProfile.Name.GivenName)
                {
                    userProfile.PlayerName.Value = classroomProfile.Name.GivenName;
                    userProfile.ExternalServiceId.Value = classroomProfile.Id;
                    userProfile.PlayerType.Value = UserType.Teacher;
                    userDataProvider.SaveUserProfile(userProfile.PlayerGuid.Value, userProfile);
                }
            }

            // Only an existing profile is logged in. A new account stays logged out on its way to
            // onboarding.
            if (userProfile != null)
            {
                CheckAndSetCorrectType(userProfile, UserType.Teacher);
                await userService.LogInAs(userProfile.PlayerGuid.Value);
            }

            // Progress is initialised on both branches, after any LogInAs, and before the scene
            // changes.
            await progressProvider.Initialize();
            if (userProfile != null)
            {
                await GoToTeacherTool();
            }
            else
            {
                await GoToTeacherOnboarding();
            }
        }

        /// <summary>
        /// Saves only when the stored type differs, so a profile already of the right type causes
        /// no write.
        /// </summary>
        private void CheckAndSetCorrectType(UserProfileData profile, UserType userType)
        {
            if (profile.PlayerType.Value != userType)
            {
                profile.PlayerType.Value = userType;
                userDataProvider.SaveUserProfile(profile.PlayerGuid.Value, profile);
            }
        }

        public async UniTask GoBack()
        {
            // The loader is shown first so that it covers the scene switch.
            await globalLoaderView.ShowAsync();
            await sceneLoader.LoadSceneAsync("ChooseContext");
        }

        public async UniTask LoginButtonPressed()
        {
            // Unlike Start, this awaits the whole flow, including the scene load.
            await StartLoginFlow();
        }

        private async UniTask GoToTeacherOnboarding()
        {
            await sceneLoader.LoadSceneAsync("ClassroomOnboarding");
        }

        private async UniTask GoToTeacherTool()
        {
            await sceneLoader.LoadSceneAsync("CaregiverMenu", container =>
            {
                // Binds Students as the panel value in the new scene's container, and only for
                // injection into CaregiverInstaller.
                container.BindInstance<PanelName?>(PanelName.Students).WhenInjectedInto<CaregiverInstaller>();
            });
        }

        private async UniTask<UserProfileData> FetchAccountData()
        {
            // The way the classroom user service works, it will create new profiles it doesn't know. 
            // So just get all userprofiles from the device.
            await userDataProvider.GetAllProfiles();
            // Resolves the active profile's guid, then looks up that profile again by guid among
            // the profiles loaded above. Returns null when there is no active profile.
            Guid? activeUserId = (await userDataProvider.GetUserProfile())?.PlayerGuid.Value;
            return activeUserId == null ? null : userDataProvider.GetUserProfileByPlayerGuid(activeUserId.Value);
        }

        /// <summary>
        /// Same as the teacher debug login, but ends in the pupil path.
        /// </summary>
        public async UniTask LoginStudentDebug(string email)
        {
            await gameContextController.SwitchUserDataProvider(GameContextMode.OnDevice);
            gameContextController.SwitchClassDataProvider(GameContextMode.OnDevice);
            Name name = new Name();
            name.GivenName = email;
            var userProfile = new UserProfile
            {
                EmailAddress = email,
                Name = name
            };
            await LoginStudent(userProfile);
        }

        public async UniTask LoginStudent(UserProfile classroomProfile)
        {
            UserProfileData userProfile = await FetchAccountData();
            if (userProfile == null)
            {
                // A new pupil is not logged in. The builder holds the details until onboarding.
                accountBuilder.StartNewAccount();
                accountBuilder.SetEmail(classroomProfile.EmailAddress);
                accountBuilder.SetUsername(classroomProfile.Name.GivenName);
                accountBuilder.SetUserType(UserType.Student);
            }
            else
            {
                CheckAndSetCorrectType(userProfile, UserType.Student);
                await userService.LogInAs(userProfile.PlayerGuid.Value);
            }

            // Chooses the scene to load. With no profile it is ClassroomOnboarding. With 0 classes
            // or 2 or more it is ClassroomSelection; for example, 3 classes means selection. With
            // exactly 1 class, that class becomes current and Programme loads. Classes are fetched
            // even when the profile is new.
            string sceneName = "Programme";
            List<CWTLClass> classes = await classDataProvider.GetAllClasses();
            if (userProfile == null)
                sceneName = "ClassroomOnboarding";
            else if (classes.Count != 1)
                sceneName = "ClassroomSelection";
            else if (classes.Count == 1)
                await classDataProvider.SetCurrentClass(userProfile.PlayerGuid.Value, classes[0]);

            Debug.Log($"[{GetType().Name}] Loading scene {sceneName}...");
            await sceneLoader.LoadSceneAsync(sceneName);
        }
    }
}
