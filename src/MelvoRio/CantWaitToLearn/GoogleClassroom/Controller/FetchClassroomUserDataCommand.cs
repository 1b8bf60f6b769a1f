/*
 * Imports each student's saved progress for one Classroom course into local storage. It fetches
 * the course's students and the short-answer course work item with a fixed title, and stops if
 * that item is not found. It then walks every submission to that item one at a time. For each, it
 * loads a compressed progress blob from Azure storage, keyed by the programme id. When both the
 * blob and a matching student exist, it saves a profile and the translated progress under the
 * blob's player GUID.
 */
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Storage;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.GoogleClassroom.Controller
{
    public class FetchClassroomUserDataCommand
    {
        public class Factory : PlaceholderFactory<FetchClassroomUserDataCommand>
        {

        }

        [Inject] private readonly GoogleDataService googleDataService = default;
        [Inject] private readonly IUserDataProvider userDataProvider = default;
        [Inject] private readonly ProgressProvider progressProvider = default;
        [Inject] private readonly CompressedUserProgressTranslator progressTranslator = default;
        [Inject] private readonly AzureContainerStorageService azureContainerStorageService = default;

        public async UniTask Execute(CourseData course, Programme.Model.Programme programme)
        {
            var students = await googleDataService.GetClassroomStudents(course.Id);
            var courseWork = await googleDataService.GetCourseWork(course.Id, "DO NOT DELETE - CWTL Course Work",
                "SHORT_ANSWER_QUESTION");
            if (courseWork == null) return;
            var studentSubmissions = await googleDataService.GetAllStudentSubmission(course.Id, courseWork,
                "SHORT_ANSWER_QUESTION");


            foreach (var submission in studentSubmissions)
            {
                // The blob name joins the three ids; for example, course c1, work w2 and
                // submission s3 give c1_w2_s3_progress.json.
                string exportName = submission.CourseId + "_"
                    + submission.CourseWorkId + "_"
                    + submission.Id + "_progress.json";
                var compressedProgress = await azureContainerStorageService.
                    RetrieveObjectFromAzureBlobStorage<CompressedUserProgress>(programme.Id, exportName);
                // A submission is skipped silently if its user is not among the course's students
                // or if it has no blob.
                var student = students.Find(s => s.UserId == submission.UserId);
                if (student != null && compressedProgress != null)
                {
                    var userData = new UserProfileData();
                    userData.PlayerGuid.Value = compressedProgress.PlayerGuid;
                    userData.PlayerName.Value = student.Profile.Name.FullName;
                    userData.ExternalServiceId.Value = student.Profile.Id;
                    // The profile save is not awaited, but the progress write below is, so each
                    // submission's progress is written before the next blob is fetched.
                    userDataProvider.SaveUserProfile(userData.PlayerGuid.Value, userData).Forget();

                    var progress = new UserProgressData();
                    progressTranslator.PopulateUserProgressData(progress, compressedProgress, programme);

                    await progressProvider.SetUserProgressForProgramme(programme.Id, userData.PlayerGuid.Value,
                        progress, false);
                }
            }
        }
    }
}
