/*
 * Collects a new user's profile fields and programme enrollments in memory, then persists them
 * when CreateAccount runs. StartNewAccount must come first, because it creates the profile and
 * enrollment list that every setter and EnrollInProgramme write to; calling them earlier
 * dereferences null. CreateAccount saves the profile under the GUID already held in the profile.
 * For each enrollment it then loads that programme's progress store, sets the user's grade to the
 * chosen starting grade and saves it, and only then marks the builder Done.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Controllers
{
    public class AccountBuilder
    {
        [Inject] private readonly IUserDataProvider         userDataProvider = null;
        [Inject] private readonly Providers.ProgressProvider progressProvider = null;

        /// <summary>
        /// Set to Started by StartNewAccount and to Done only after CreateAccount has saved every
        /// enrollment; if a load or save throws, it is not set to Done.
        /// </summary>
        public AccountBuilderStep CurrentStep => currentStep;

        private AccountBuilderStep currentStep;

        private UserProfileData         profile               = null;
        private List<ProgrammeEnrollment> programmeEnrollments  = null;

        /// <summary>
        /// A lazy projection, re-evaluated on each access, so it follows the current enrollment
        /// list.
        /// </summary>
        private IEnumerable<Programme.Model.Programme> EnrolledProgrammes => programmeEnrollments.Select(e => e.Programme);

        public void StartNewAccount()
        {
            currentStep         = AccountBuilderStep.Started;
            profile             = new UserProfileData();
            programmeEnrollments  = new List<ProgrammeEnrollment>();
        }

        public void SetEmail(string email) => profile.PlayerMail.Value = email;
        public void SetUsername(string username) => profile.PlayerName.Value = username;
        public void SetUserType(UserType userType) => profile.PlayerType.Value = userType;
        public bool GetDataCollectionConsent() => profile.PlayerConsentPrefs.Value;
        public void SetDataCollectionConsent(bool consentGiven) => profile.PlayerConsentPrefs.Value = consentGiven;
        public void SetAge(int age) => profile.PlayerAge.Value = age;
        public void SetYearOfBirth(int year) => profile.PlayerYearOfBirth.Value = year;
        public void SetGender(string gender) => profile.PlayerGender.Value = gender;
        public void SetAvatar(string avatarId) => profile.PlayerAvatarId.Value = avatarId;

        public void EnrollInProgramme(Programme.Model.Programme programme, int startingGrade)
        {
            // Contains uses the Programme type's equality, so a second enrollment for an equal
            // programme is dropped with a warning and the first starting grade is kept.
            if (EnrolledProgrammes.Contains(programme))
            {
                UnityEngine.Debug.LogWarning($"[{GetType().Name}] Cannot enroll account in the same programme '{programme.Id}' twice. Ignoring request...");
                return;
            }

            programmeEnrollments.Add(new ProgrammeEnrollment
            {
                Programme    = programme,
                StartingGrade = startingGrade,
            });
        }
        
        public ProgrammeEnrollment GetEnrollmentForProgramme(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme)
        {
            // Returns null when the programme was never enrolled.
            return programmeEnrollments.FirstOrDefault(enrollment => enrollment.Programme == programme);
        }

        public async UniTask<Guid> CreateAccount()
        {
            var userGuid = profile.PlayerGuid.Value;

            // The profile is saved before any programme progress, and this call is not awaited.
            userDataProvider.SaveUserProfile(userGuid, profile);

            foreach (var programmeEnrollment in programmeEnrollments)
            {
                var programme = programmeEnrollment.Programme;
                var startingGrade = programmeEnrollment.StartingGrade;

                // Enrollments are handled one at a time, and each awaits the load and save of its
                // own programme's progress before the next begins.
                var programmeProgress = await progressProvider.GetProgressForProgramme(programme);
                var progress = await programmeProgress.GetProgressForUser(userGuid);
                progress.PlayerGrade.Value = startingGrade;

                await programmeProgress.Save();
            }

            currentStep = AccountBuilderStep.Done;

            return userGuid;
        }
    }
}
