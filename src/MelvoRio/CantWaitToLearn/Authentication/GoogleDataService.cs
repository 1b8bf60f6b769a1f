/*
 * Wraps the Google Classroom and Drive clients for one signed-in user. Class settings travel as
 * JSON in the description of a marked course work item, while the user's profile and per-course
 * progress are stored as JSON files in the Drive app data folder. Initialize must run with token
 * data before any request, because it builds both clients from the access token; until then the
 * clients are null. Tick checks every frame whether the token is close to expiry and, if so,
 * fetches a new one and rebuilds the clients through Initialize. The load methods cache the Drive
 * file metadata they find, so the matching save methods update those files in place through
 * UpdateFile rather than creating new ones through UploadFile.
 */
using Cysharp.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Classroom.v1;
using Google.Apis.Classroom.v1.Data;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using Syvovo.DebugMenu.Events.GoogleClassroom;
using Syvovo.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Authentication
{
    /// <summary>
    /// Runs as a Zenject ITickable, so Tick is driven once per frame and keeps the token fresh
    /// without any caller asking.
    /// </summary>
    public class GoogleDataService : ITickable
    {
        /// <summary>
        /// Null until Initialize has been given token data, and null again after Reset.
        /// </summary>
        public string AccessToken { get { return tokenData?.AccessToken; } }
        /// <summary>
        /// Set from the profile's PlayerGuid when a profile is loaded or saved, and cleared by
        /// Reset.
        /// </summary>
        public Guid? CurrentlyLoggedInUserGuid { get; private set; }
        /// <summary>
        /// False when no token is held. Otherwise it is true once fewer than 300 seconds remain: a
        /// token expiring in 4 minutes leaves 240 seconds, which is below the threshold, so a
        /// refresh starts; a token with 6 minutes left leaves 360 seconds and does not.
        /// </summary>
        protected bool AccessTokenNeedsToBeRefreshed { get { return tokenData != null && tokenData.ExpiresAt - DateTime.UtcNow < TimeSpan.FromSeconds(AccessTokenRefreshThresholdInSeconds); } }
        public bool Initialized { get { return initialized; } }

        /// <summary>
        /// Shared with AccessTokenRefresher, which receives the current value and returns the
        /// replacement that Initialize then stores.
        /// </summary>
        protected OAuthTokenData tokenData;
        /// <summary>
        /// Metadata of the profile.json file, filled by GetCurrentUserDataProfile or by a
        /// successful upload. A non-null Id makes the next save an update instead of a create.
        /// </summary>
        private Google.Apis.Drive.v3.Data.File userProfileMeta;
        /// <summary>
        /// Keyed by the progress file name, which holds both the course id and the programme id.
        /// </summary>
        private Dictionary<string, Google.Apis.Drive.v3.Data.File> userProgressMeta;

        /// <summary>
        /// Both clients hold a credential built from one fixed access token, so they must be
        /// rebuilt whenever the token changes.
        /// </summary>
        private DriveService driveService;
        private ClassroomService classroomService;

        [Inject]
        protected AccessTokenRefresher accessTokenRefresher;
        [Inject]
        protected BuildPipeline.FeatureFlags featureFlags;

        /// <summary>
        /// Margin before expiry at which a refresh begins, so requests in flight are not sent with
        /// a token that runs out during the call.
        /// </summary>
        private const double AccessTokenRefreshThresholdInSeconds = 300d;
        private bool initialized = false;
        private bool refreshingAccessToken = false;

        /// <summary>
        /// Title that marks the one course work item holding the class configuration. Lookups match
        /// on this title together with the short-answer work type.
        /// </summary>
        protected const string COURSE_WORK_IDENTIFIER = "DO NOT DELETE - CWTL Course Work";

        /// <summary>
        /// Leaves the Drive and Classroom clients in place; the user, the token, the cached file
        /// metadata and the initialized flag are cleared.
        /// </summary>
        public void Reset()
        {
            // The Drive and Classroom clients are kept; the next Initialize replaces them anyway.
            CurrentlyLoggedInUserGuid = null;
            tokenData = null;
            userProfileMeta = null;
            userProgressMeta = null;
            initialized = false;
        }

        /// <summary>
        /// Also called on each token refresh. New clients are built every time because
        /// GoogleCredential.FromAccessToken wraps a single token and cannot renew it.
        /// </summary>
        public void Initialize(OAuthTokenData tokenData)
        {
            Log($"Initializing. Token data is set {tokenData != null}");

            // Stored before the clients are built, because AccessToken reads this field when each
            // credential is created.
            this.tokenData = tokenData;

            Log("Initializing ClassroomService");
            classroomService = new ClassroomService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(AccessToken),
                BaseUri = string.IsNullOrEmpty(featureFlags.GoogleApiBaseUrl) ? null : featureFlags.GoogleApiBaseUrl + "classroom/"
            });
            
            Log("Initializing DriveService");
            driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(AccessToken),
                BaseUri = string.IsNullOrEmpty(featureFlags.GoogleApiBaseUrl) ? null : featureFlags.GoogleApiBaseUrl + "drive/v3/"
            });
            
            Log("Initialized!");
            // Set only after both clients exist, so methods that check this flag never see a
            // half-built service.
            initialized = true;
        }

        /// <summary>
        /// Called from Tick every frame and not awaited there. A flag marks a refresh as already
        /// running, so frames that tick while it is in progress do not start another.
        /// </summary>
        public async UniTask RefreshAccessTokenIfNeeded()
        {
            // The flag check and set run synchronously before the first await. Because of that, a
            // second Tick in the same or a later frame sees the flag and returns at once.
            if (AccessTokenNeedsToBeRefreshed && !refreshingAccessToken)
            {
                refreshingAccessToken = true;
                try
                {
                    Log($"RefreshAccessTokenIfNeeded - AccessTokenNeedsToBeRefreshed");
                    //  refresh token data model
                    OAuthTokenData newTokenData = await accessTokenRefresher.RefreshAccessToken(tokenData);
                    // Rebuilds both clients and stores the new token, which moves ExpiresAt
                    // forward and makes the check false on later frames.
                    Initialize(newTokenData);
                }
                finally
                {
                    // Cleared even when the refresher throws, so the next frame tries again while
                    // the token is still near expiry.
                    refreshingAccessToken = false;
                }
            }
        }

        // Classroom API
        #region Classroom
        public async UniTask<UserProfile> GetClassroomProfileOfAuthenticatedUser()
        {
            // The Classroom API takes "me" as the id of the authenticated user.
            return await GetClassroomProfile("me");
        }
        public async UniTask<UserProfile> GetClassroomProfile(string id)
        {
            Log($"GetClassroomProfile - id: {id}");
            var userReq = classroomService.UserProfiles.Get(id);
            return await userReq.ExecuteAsync();
        }
        public async UniTask<List<Student>> GetClassroomStudents(string classroomId)
        {
            Log($"GetClassroomStudents - classroom id: {classroomId}");

            var listStudentsReq = classroomService.Courses.Students.List(classroomId);
            var listStudentsResp = await listStudentsReq.ExecuteAsync();

            // The API leaves Students null when the course has none, so an empty list is returned
            // in that case and callers never get null.
            if (listStudentsResp.Students != null)
                return new List<Student>(listStudentsResp.Students);
            else
                return new List<Student>();
        }
        public async UniTask<List<Course>> GetCourses(string teacherId = "", string studentId = "")
        {
            Log($"GetCourses - teacher id: {teacherId}, student id: {studentId}");

            var listCoursesReq = classroomService.Courses.List();
            // An empty or default id adds no filter. With both ids empty, the request lists the
            // courses the user can see.
            if (!string.IsNullOrEmpty(teacherId))
                listCoursesReq.TeacherId = teacherId;
            if (!string.IsNullOrEmpty(studentId))
                listCoursesReq.StudentId = studentId;

            var listCoursesResp = await listCoursesReq.ExecuteAsync();

            // A null Courses list is turned into an empty list in the same way as the students
            // above.
            if (listCoursesResp.Courses != null)
                return new List<Course>(listCoursesResp.Courses);
            else
                return new List<Course>();
        }
        public async UniTask<CourseWork> CreateCourseWork(CourseWork courseWork, string courseId)
        {
            Log($"CreateCourseWork - course id: {courseId}");

            var createCourseWorkReq = classroomService.Courses.CourseWork.Create(courseWork, courseId);
            return await createCourseWorkReq.ExecuteAsync();
        }
        public async UniTask<CourseWork> UpdateCourseWork(CourseWork courseWork, string courseId)
        {
            Log($"UpdateCourseWork - course id: {courseId}");

            // A patch needs the course work id. SaveCourseWork copies that id from the existing
            // item before calling here.
            var updateCourseWorkReq = classroomService.Courses.CourseWork.Patch(courseWork, courseId, courseWork.Id);
            // Only the description is written, so the title and work type that GetCourseWork
            // matches on stay as they were.
            updateCourseWorkReq.UpdateMask = "description";
            return await updateCourseWorkReq.ExecuteAsync();
        }
        public async UniTask<ClassConfig> GetClassConfig(string courseId)
        {
            Log($"GetClassConfig - course id: {courseId}");

            var courseWork = await GetCourseWork(courseId);

            // The configuration is the JSON held in the description, as written by
            // SaveCourseConfig. With no marked item the result is null.
            return courseWork != null ? JsonConvert.DeserializeObject<ClassConfig>(courseWork.Description) : null;
        }
        public async UniTask SaveCourseConfig(string courseId, ClassConfig classConfig)
        {
            Log($"SaveCourseConfig - course id: {courseId}");

            // Only a warning; the request still goes ahead with whatever client is present.
            if (!initialized)
            {
                LogWarning("Google Data service not initialized yet! Accesstoken not yet found!");
            }

            var clockConfigStr = JsonConvert.SerializeObject(classConfig);
            // The title and work type must equal GetCourseWork's defaults, or the item could not
            // be found again on the next load or save.
            var courseWork = new CourseWork
            {
                Title = COURSE_WORK_IDENTIFIER,
                Description = clockConfigStr,
                WorkType = "SHORT_ANSWER_QUESTION",
                State = "PUBLISHED"
            };

            // SaveCourseWork decides between patching the existing marked item and creating a new
            // one.
            await SaveCourseWork(courseWork, courseId);
        }

        public async UniTask SaveCourseWork(CourseWork courseWork, string courseId)
        {
            Log($"SaveCourseWork - course id: {courseId}");

            // One list request happens first, so each save costs two Classroom calls whether it
            // updates or creates.
            var existingCourseWork = await GetCourseWork(courseId);
            if (existingCourseWork != null)
            {
                // The new object takes the id of the existing item, so the patch targets it and no
                // second marked item is created.
                courseWork.Id = existingCourseWork.Id;
                await UpdateCourseWork(courseWork, courseId);
            }
            else
            {
                await CreateCourseWork(courseWork, courseId);
            }
        }
        public async UniTask<CourseWork> GetCourseWork(string courseId, string title = COURSE_WORK_IDENTIFIER, string workType = "SHORT_ANSWER_QUESTION")
        {
            Log($"GetCourseWork - course id: {courseId}");

            // CourseWork is null when the course has no items, and the null-conditional then
            // yields null. If several items match, the first one in the response is used.
            var courseWork = (await classroomService.Courses.CourseWork.List(courseId).ExecuteAsync())
                                .CourseWork?.FirstOrDefault(courseWork => courseWork.Title == title && courseWork.WorkType == workType);

            if (courseWork == null)
            {
                LogWarning($"No linked courseWork found for course {courseId}");
                return null;
            }

            return courseWork;
        }
        public async UniTask<List<StudentSubmission>> GetAllStudentSubmission(string courseId, CourseWork courseWork, string courseWorkType = "SHORT_ANSWER_QUESTION")
        {
            Log($"GetAllStudentSubmission - course id: {courseId}");

            // If the response holds submissions but none has the given type, Where yields an empty
            // list rather than null. In that case no warning is logged.
            var studentSubmissions = (await classroomService.Courses.CourseWork.StudentSubmissions.List(courseId, courseWork.Id).ExecuteAsync())?.StudentSubmissions?.Where(submission => submission.CourseWorkType == courseWorkType).ToList();

            if (studentSubmissions == null)
            {
                LogWarning($"No linked student submissions found for courseWork {courseWork.Id} and course {courseId}");
            }

            // Callers always receive a list, empty when nothing matched.
            return studentSubmissions ?? new List<StudentSubmission>();
        }
        public async UniTask<StudentSubmission> GetStudentSubmission(string courseId, CourseWork courseWork, string courseWorkType = "SHORT_ANSWER_QUESTION")
        {
            Log($"GetStudentSubmission - course id: {courseId}");

            // Only the first submission of the given type is returned, in response order.
            var studentSubmission = (await classroomService.Courses.CourseWork.StudentSubmissions.List(courseId, courseWork.Id).ExecuteAsync())?.StudentSubmissions?.FirstOrDefault(submission => submission.CourseWorkType == courseWorkType);

            if (studentSubmission == null)
            {
                LogWarning($"No linked student submission found for courseWork {courseWork.Id} and course {courseId}");
                return null;
            }

            return studentSubmission;
        }
        #endregion


        #region Drive
        public async UniTask<UserProfileData> GetCurrentUserDataProfile()
        {
            Log("GetCurrentUserDataProfile");

            // Returns null before touching Drive, which a caller cannot tell apart from a user
            // with no stored profile.
            if (!initialized)
            {
                LogWarning("Google Data service not initialized yet! Accesstoken not yet found!");
                return null;
            }
            var request = driveService.Files.List();
            // appDataFolder is the app's hidden Drive space. Files saved there are visible only to
            // this app, and the search here is limited to it.
            request.Spaces = ("appDataFolder");
            request.Q = "name='profile.json'";
            var fileList = await request.ExecuteAsync();
            Log("you have " + fileList.Files.Count + " profile files");
            // With several files of that name, only the first one returned is read and cached.
            if (fileList.Files.Count > 0)
            {
                try
                {
                    // Cached before the download, so a later SaveCurrentUserDataProfile updates
                    // this file in place instead of creating another profile.json.
                    userProfileMeta = fileList.Files[0];
                    var getRequest = driveService.Files.Get(userProfileMeta.Id);
                    var stream = new MemoryStream();

                    // Add a handler which will be notified on progress changes.
                    // It will notify on each chunk download and when the
                    // download is completed or failed.
                    getRequest.MediaDownloader.ProgressChanged +=
                    (IDownloadProgress progress) =>
                    {
                        switch (progress.Status)
                        {
                            case DownloadStatus.Downloading:
                                {
                                    Console.WriteLine(progress.BytesDownloaded);
                                    break;
                                }
                            case DownloadStatus.Completed:
                                {
                                    Console.WriteLine("Download complete.");
                                    break;
                                }
                            case DownloadStatus.Failed:
                                {
                                    Console.WriteLine("Download failed.");
                                    break;
                                }
                        }
                    };
                    // DownloadAsync reports failure through its returned status rather than by
                    // throwing, so a failed download is thrown here: taken as no profile, it would
                    // send the user to onboarding, whose save overwrites the stored profile. A
                    // stored file with no profile in it deserializes to null, and no profile is
                    // returned.
                    var download = await getRequest.DownloadAsync(stream);
                    if (download.Status == DownloadStatus.Failed) throw new InvalidOperationException("Profile download failed", download.Exception);
                    var data = Encoding.UTF8.GetString(stream.ToArray());
                    var profileData = JsonConvert.DeserializeObject<UserProfileData>(data);
                    if (profileData == null) return null;
                    // Reading .Value requires the stored profile to carry a PlayerGuid; an empty
                    // nullable throws InvalidOperationException here.
                    CurrentlyLoggedInUserGuid = profileData.PlayerGuid.Value;
                    return profileData;
                }
                catch (AggregateException)
                {
                    Console.WriteLine("Credential Not found");
                }
            }
            return null;
        }

        public async UniTask SaveCurrentUserDataProfile(UserProfileData profileData)
        {
            Log("SaveCurrentUserDataProfile");

            if (!initialized)
            {
                LogWarning("Google Data service not initialized yet! Accesstoken not yet found!");
            }

            // The profile must carry a PlayerGuid, because .Value throws InvalidOperationException
            // on an empty nullable.
            CurrentlyLoggedInUserGuid = profileData.PlayerGuid.Value;

            // True when no profile was loaded or found. A fresh File object is then prepared with
            // the fixed name, JSON type and app data parent.
            bool isFileNotCreated = userProfileMeta == null || userProfileMeta.Id == null;
            if (isFileNotCreated)
            {
                userProfileMeta = new Google.Apis.Drive.v3.Data.File();
                userProfileMeta.Name = "profile.json";
                userProfileMeta.MimeType = "application/json";
                userProfileMeta.Parents = new string[] { "appDataFolder" };
            }
            var jsonData = JsonConvert.SerializeObject(profileData);
            var bytes = Encoding.UTF8.GetBytes(jsonData);
            if (isFileNotCreated)
            {
                // On success UploadFile writes the new Id into userProfileMeta, so the next save
                // takes the update branch.
                await UploadFile(userProfileMeta, bytes);
            }
            else
            {
                // An earlier upload that failed leaves Id unset, and that case takes the create
                // branch above instead.
                if (userProfileMeta.Id != null) await UpdateFile(userProfileMeta, bytes);
            }
        }

        public async UniTask<UserProgressData> GetUserProgressData(string programmeId, string courseId)
        {
            Log($"GetUserProgressData - programme id: {programmeId}, course id: {courseId}");

            if (!initialized)
            {
                LogWarning("Google Data service not initialized yet! Accesstoken not yet found!");
                return null;
            }

            // Progress files are looked up by name inside the app data folder only.
            var request = driveService.Files.List();
            request.Spaces = ("appDataFolder");
            // The name joins course id and programme id: course "c1" with programme "p2" gives
            // c1_p2_progressData.json. SaveUserProgressData builds the same name.
            var fileId = $"{courseId}_{programmeId}_progressData.json";
            request.Q = "name='" + fileId + "'";
            var fileList = await request.ExecuteAsync();
            Log("you have " + fileList.Files.Count + " progress files");
            if (fileList.Files.Count > 0)
            {
                try
                {
                    // The dictionary is created lazily here and in SaveUserProgressData, and Reset
                    // sets it back to null.
                    if (userProgressMeta == null)
                    {
                        userProgressMeta = new Dictionary<string, Google.Apis.Drive.v3.Data.File>();
                    }
                    var file = fileList.Files[0];
                    // Caching the found file lets the next save for this course and programme
                    // update it rather than upload a duplicate.
                    userProgressMeta[fileId] = file;
                    var getRequest = driveService.Files.Get(file.Id);
                    var stream = new MemoryStream();

                    // Add a handler which will be notified on progress changes.
                    // It will notify on each chunk download and when the
                    // download is completed or failed.
                    getRequest.MediaDownloader.ProgressChanged +=
                    (IDownloadProgress progress) =>
                    {
                        switch (progress.Status)
                        {
                            case DownloadStatus.Downloading:
                                {
                                    Console.WriteLine(progress.BytesDownloaded);
                                    break;
                                }
                            case DownloadStatus.Completed:
                                {
                                    Console.WriteLine("Download complete.");
                                    break;
                                }
                            case DownloadStatus.Failed:
                                {
                                    Console.WriteLine("Download failed.");
                                    break;
                                }
                        }
                    };
                    await getRequest.DownloadAsync(stream);
                    var data = Encoding.UTF8.GetString(stream.ToArray());
                    // An empty download deserializes to null, which the caller receives as no
                    // progress.
                    return JsonConvert.DeserializeObject<UserProgressData>(data);
                }
                catch (AggregateException)
                {
                    Console.WriteLine("Credential Not found");
                }
            }
            return null;
        }

        public async UniTask SaveUserProgressData(UserProgressData progressData, string programmeId, string courseId) 
        {
            Log($"SaveUserProgressData - programme id: {programmeId}, course id: {courseId}");

            if (!initialized)
            {
                LogWarning("Google Data service not initialized yet! Accesstoken not yet found!");
            }

            if (userProgressMeta == null)
            {
                userProgressMeta = new Dictionary<string, Google.Apis.Drive.v3.Data.File>();
            }

            // The cache is keyed by file name, so each course keeps its own progress file. An
            // earlier upload that failed leaves Id unset, and the file is then created again.
            var fileName = $"{courseId}_{programmeId}_progressData.json";
            // Example: after loading c1_p2_progressData.json, the cache holds that name with an
            // Id, so this is false and the save updates the file. A first save for course c2 finds
            // no key and creates a new file.
            bool isFileNotCreated = !userProgressMeta.ContainsKey(fileName) || userProgressMeta[fileName].Id == null;
            if (isFileNotCreated)
            {
                var file = new Google.Apis.Drive.v3.Data.File();
                file.Name = fileName;
                file.MimeType = "application/json";
                file.Parents = new string[] { "appDataFolder" };
                // The new entry is stored before the upload. UploadFile then fills its Id on
                // success.
                userProgressMeta[fileName] = file;
            }
            var jsonData = JsonConvert.SerializeObject(progressData);
            var bytes = Encoding.UTF8.GetBytes(jsonData);
            if (isFileNotCreated)
            {
                await UploadFile(userProgressMeta[fileName], bytes);
            }
            else
            {
                await UpdateFile(userProgressMeta[fileName], bytes);
            }
        }

        public async UniTask RemoveUserProgressData(string programmeId)
        {
            Log($"RemoveUserProgressData - programme id: {programmeId}");

            var request = driveService.Files.List();
            request.Spaces = ("appDataFolder");
            // SaveUserProgressData names files courseId_programmeId_progressData.json. This query
            // therefore targets names carrying the programme id after any course id; for programme
            // p2 it would match c1_p2_progressData.json.
            var programmeProgressDataFileName = $"{programmeId}_progressData.json";
            request.Q = $"name contains '{programmeProgressDataFileName}'";
            var fileList = await request.ExecuteAsync();
            if (fileList.Files.Count > 0)
            {
                // Files are deleted one at a time, each awaited in turn. The progress cache is not
                // touched here.
                foreach (var file in fileList.Files)
                {
                    await driveService.Files.Delete(file.Id).ExecuteAsync();
                }
            }
        }

        /// <summary>
        /// Creates a new Drive file from the given metadata and bytes. The metadata object's Id is
        /// filled in so later saves can update the same file.
        /// </summary>
        private async UniTask<Google.Apis.Drive.v3.Data.File> UploadFile(Google.Apis.Drive.v3.Data.File metaData, byte[] fileBytes)
        {
            Log("UploadFile");

            try
            {
                using (var stream = new MemoryStream(fileBytes))
                {
                    var driveRequest = driveService.Files.Create(metaData, stream, "application/json");
                    // Only the id is asked back from Drive, so the response body carries the id
                    // and little else.
                    driveRequest.Fields = "id";
                    var uploadProgress = await driveRequest.UploadAsync();
                    // UploadAsync reports failure through its returned status rather than by
                    // throwing, so a failed upload is logged and no file is returned.
                    if (uploadProgress.Status != UploadStatus.Completed)
                    {
                        LogError("Upload failed: " + uploadProgress.Exception?.Message);
                        return null;
                    }
                    Log("Uploaded: " + driveRequest.ResponseBody.Id);
                    // Writing the id into the caller's metadata object is what flips the cached
                    // profile or progress entry to the update path on the next save.
                    metaData.Id = driveRequest.ResponseBody.Id;
                    return driveRequest.ResponseBody;
                }
            }
            catch (Exception e)
            {
                // Credential and missing-file errors give null, the same result as a failed
                // upload. Any other exception is rethrown to the caller.
                if (e is AggregateException)
                {
                    Console.WriteLine("Credential Not found");
                    return null;
                }
                else if (e is FileNotFoundException)
                {
                    Console.WriteLine("File not found");
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the content of an existing file, found by metaData.Id, with the given bytes.
        /// </summary>
        private async UniTask<Google.Apis.Drive.v3.Data.File> UpdateFile(Google.Apis.Drive.v3.Data.File metaData, byte[] fileBytes)
        {
            Log("UpdateFile");

            try
            {
                using (var stream = new MemoryStream(fileBytes))
                {
                    // Null metadata leaves the file's name and other properties as they are, so
                    // only the content changes.
                    var driveRequest = driveService.Files.Update(null, metaData.Id, stream, "application/json");
                    driveRequest.Fields = "id";
                    var uploadProgress = await driveRequest.UploadAsync();
                    // As with uploads, a failed update is reported through the returned status
                    // rather than by throwing.
                    if (uploadProgress.Status != UploadStatus.Completed)
                    {
                        LogError("Update failed: " + uploadProgress.Exception?.Message);
                        return null;
                    }
                    Log("Updated: " + driveRequest.ResponseBody.Id);
                    return driveRequest.ResponseBody;
                }
            }
            catch (Exception e)
            {
                // Exceptions are handled as in UploadFile: null for credential and missing-file
                // errors, rethrow for anything else.
                if (e is AggregateException)
                {
                    Console.WriteLine("Credential Not found");
                    return null;
                }
                else if (e is FileNotFoundException)
                {
                    Console.WriteLine("File not found");
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Removes every file named profile.json in the app data folder, one at a time.
        /// </summary>
        public async UniTask DeleteUserDataProfile()
        {
            Log("DeleteUserDataProfile");

            var request = driveService.Files.List();
            request.Spaces = ("appDataFolder");
            request.Q = "name='profile.json'";

            var fileList = await request.ExecuteAsync();
            if (fileList.Files.Count > 0)
            {
                foreach (var file in fileList.Files)
                {
                    await driveService.Files.Delete(file.Id).ExecuteAsync();
                }
            }
        }


        //
        //  utils
        //
        public async UniTask DebugListAppDataFolderFiles()
        {
            Log("DebugListAppDataFolderFiles");
            await DebugListFiles("appDataFolder");
        }
        /// <summary>
        /// Spaces is passed to Drive as given, for example "appDataFolder" for the app's hidden
        /// space, and each file found is logged by name and id.
        /// </summary>
        public async UniTask DebugListFiles(string spaces)
        {
            Log($"Listing files in: {spaces} ");
            var request = driveService.Files.List();
            request.Spaces = (spaces);

            var fileList = await request.ExecuteAsync();
            if (fileList.Files.Count > 0)
            {
                foreach (var file in fileList.Files)
                {
                    Log($"File-> Name:{file.Name} Id:{file.Id} ");
                }
            }
        }
        #endregion


        public void Tick()
        {
            // Forget drops the returned task, so Tick never waits for the refresh and sees none of
            // its exceptions.
            RefreshAccessTokenIfNeeded().Forget();
        }

        private void Log(string message)
        {
            // GetType() gives the runtime type, so a subclass's name appears in the log prefix.
            UnityEngine.Debug.Log($"[{GetType().Name}] {message}");
        }

        private void LogWarning(string message)
        {
            UnityEngine.Debug.LogWarning($"[{GetType().Name}] {message}");
        }

        private void LogError(string message)
        {
            UnityEngine.Debug.LogError($"[{GetType().Name}] {message}");
        }


        /// <summary>
        /// Links debug menu events to the Drive delete and listing methods through the injected
        /// event dispatcher.
        /// </summary>
        public class DebugTooling : IInitializable
        {
            [Inject] protected Syvovo.Events.IEventDispatcher eventDispatcher;
            [Inject] protected GoogleDataService googleDataService;
            [Inject] protected ProgrammeLibrary programmeLibrary;

            public void Initialize()
            {
                // Three handlers are subscribed: profile removal, app data listing and progress
                // removal.
                eventDispatcher.AddEventListener<Syvovo.DebugMenu.Events.GoogleClassroom.UserProfileRemovalRequestedEvent>(OnUserProfileRemovalRequested);
                eventDispatcher.AddEventListener<Syvovo.DebugMenu.Events.GoogleClassroom.ListFilesAppDataFolderRequestedEvent>(OnListFilesAppDataFolderRequestedEvent);
                eventDispatcher.AddEventListener<Syvovo.DebugMenu.Events.GoogleClassroom.UserProgressRemovalRequestedEvent>(OnUserProgressRemovalRequested);
            }

            public void OnDestroy()
            {
                // Unsubscribes the profile-removal and listing handlers added in Initialize.
                eventDispatcher.RemoveEventListener<Syvovo.DebugMenu.Events.GoogleClassroom.UserProfileRemovalRequestedEvent>(OnUserProfileRemovalRequested);
                eventDispatcher.RemoveEventListener<Syvovo.DebugMenu.Events.GoogleClassroom.ListFilesAppDataFolderRequestedEvent>(OnListFilesAppDataFolderRequestedEvent);
            }

            private void OnUserProfileRemovalRequested(UserProfileRemovalRequestedEvent e)
            {
                // Fire and forget: the delete runs in the background and its outcome is not
                // reported back to the menu.
                googleDataService.DeleteUserDataProfile().Forget();
            }
            private void OnUserProgressRemovalRequested(UserProgressRemovalRequestedEvent e)
            {
                // One removal runs per programme in the library. The calls are not awaited, so
                // their Drive requests can overlap.
                foreach (var programme in programmeLibrary.Programmes)
                {
                    googleDataService.RemoveUserProgressData(programme.Id).Forget();
                }
            }

            private void OnListFilesAppDataFolderRequestedEvent(ListFilesAppDataFolderRequestedEvent e)
            {
                // The file listing appears only in the Unity log, through the service's Log
                // helper.
                googleDataService.DebugListAppDataFolderFiles().Forget();
            }
        }
    }
}
