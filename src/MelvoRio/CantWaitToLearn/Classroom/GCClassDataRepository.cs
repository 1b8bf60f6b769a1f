/*
 * Keeps in-memory caches of Google Classroom courses, per-course class configurations and student
 * rosters, and loads each through the injected googleDataService on first use. Course lists come
 * from two GetCourses calls. Classes are then built from those courses by fetching each course's
 * ClassConfig, and only courses that have a config are kept. Each getter refreshes when its cache
 * is null or empty, so a cache that is legitimately empty is fetched again on every call. The
 * Initialize and placement methods read the config from the server, merge in new grades or
 * placements, save it back and update the cached CWTLClass to match. Student lists are cached per
 * class id, and nothing in this class clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using RSG;
using Google.Apis.Drive.v3.Data;
using UnityEngine;
using Zenject;
using Student = Google.Apis.Classroom.v1.Data.Student;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    /// <summary>
    /// Implements IClassDataRepository against the Google services; the three caches stay null
    /// until first requested.
    /// </summary>
    public class GCClassDataRepository : IClassDataRepository
    {
        /// <summary>
        /// Every read from and write to Classroom or the stored class configs goes through this
        /// service.
        /// </summary>
        [Inject] private readonly Authentication.GoogleDataService googleDataService;
        [Inject] private readonly BuildPipeline.FeatureFlags featureFlags;
        
        // Cache data to avoid multiple calls to Google.
        private List<CourseData> allCourseData;
        /// <summary>
        /// Courses returned when GetCourses is called with "me" as its first argument;
        /// RefreshCourseData always rebuilds it together with allCourseData.
        /// </summary>
        private List<CourseData> teacherCourses;
        /// <summary>
        /// Holds one CWTLClass per course whose ClassConfig exists; the Initialize and placement
        /// methods append classes built for other courses.
        /// </summary>
        private List<CWTLClass> allClasses;

        /// <summary>
        /// Keyed by class id; entries are added on first fetch and are never replaced or removed
        /// afterwards.
        /// </summary>
        private Dictionary<string, List<StudentData>> listStudentsPerClass = new();

        public async UniTask<List<CourseData>> GetAllCourseData()
        {
            // A null or empty list both trigger a refresh, so an account with no courses makes two
            // Google calls every time this runs.
            if (allCourseData == null || allCourseData.Count == 0)
            {
                await RefreshCourseData();
            }

            return allCourseData;
        }

        public async UniTask<List<CourseData>> GetTeacherCourseData()
        {
            // Refreshing here also replaces allCourseData, because RefreshCourseData always
            // rebuilds both lists.
            if(teacherCourses == null || teacherCourses.Count == 0)
            {
                await RefreshCourseData();
            }

            return teacherCourses;
        }

        /// <summary>
        /// Makes two sequential GetCourses calls and copies Id, Name and Description of each Course
        /// into a CourseData. Each list is replaced with a new instance, so callers still holding
        /// an earlier list keep the old contents. If the second call throws, allCourseData has
        /// already been replaced but teacherCourses is left as it was.
        /// </summary>
        public async UniTask RefreshCourseData()
        {
            var courseDataTask = googleDataService.GetCourses(string.Empty, string.Empty);
            var allCourses = await courseDataTask;

            allCourseData = new List<CourseData>();
            foreach (Course c in allCourses)
            {
                allCourseData.Add(new CourseData(c.Id, c.Name, c.Description));
            }
            
            courseDataTask = googleDataService.GetCourses("me", string.Empty);
            var userCourses = await courseDataTask;
            teacherCourses = new List<CourseData>();
            foreach (Course userCourse in userCourses)
            {
                teacherCourses.Add(new CourseData(userCourse.Id, userCourse.Name, userCourse.Description));
            }
        }

        public async UniTask<List<CWTLClass>> GetAllClasses()
        {
            if (allClasses == null || allClasses.Count == 0)
            {
                await RefreshClasses();
            }

            return allClasses;
        }

        /// <summary>
        /// Reuses the cached course list when it is non-empty, so a stale course list is not
        /// refetched here. It then awaits GetClassConfig once per course, one after another, which
        /// gives N server round trips for N courses.
        /// </summary>
        public async UniTask RefreshClasses()
        {
            if (allCourseData == null || allCourseData.Count == 0)
            {
                await RefreshCourseData();
            }

            allClasses = new List<CWTLClass>();
            foreach (CourseData courseData in allCourseData)
            {
                ClassConfig config = await googleDataService.GetClassConfig(courseData.Id);
                // A course with no stored config is left out of allClasses, so GetClass returns
                // null for it.
                if (config != null)
                {
                    CWTLClass result = new CWTLClass(courseData.Id, courseData.Name);
                    result.StartingGrades = new Dictionary<string, int>();
                    // Later entries with the same ProgrammeId overwrite earlier ones; for example
                    // [(A,2),(B,3),(A,4)] becomes {A:4, B:3}.
                    foreach (ProgrammeStartingGrade startingGrade in config.StartingGrades)
                    {
                        result.StartingGrades[startingGrade.ProgrammeId] = startingGrade.StartingGrade;
                    }

                    // The class shares the config's placement list by reference rather than
                    // copying it.
                    result.StudentPlacements = config.StudentPlacements;

                    allClasses.Add(result);
                }
            }
        }

        public async UniTask<CourseData> GetCourseData(string id)
        {
            if (allCourseData == null || allCourseData.Count == 0)
            {
                await RefreshCourseData();
            }

            // List.Find returns null when no course has this id.
            return allCourseData.Find(c => c.Id == id);
        }

        public async UniTask<CWTLClass> GetClass(string id)
        {
            // The cache refreshes only when it is empty, so a course that gains a config after the
            // first load is not found until RefreshClasses runs again.
            if (allClasses == null || allClasses.Count == 0)
            {
                await RefreshClasses();
            }

            return allClasses.Find(c => c.Id == id);
        }

        // This is used to initialize on teacher login if course does not have existing config.
        public async UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade)
        {
            // Sync with server.
            if (allClasses == null)
            {
                // Only a null cache triggers this refresh; if the cache is an empty list, the
                // GetClass call below refreshes it instead.
                await RefreshClasses();
            }
            // The result is null when the course had no config at the last refresh.
            var classdataTask = GetClass(course.Id);
            CWTLClass result = await classdataTask;
            // Check if config already exists.
            var classConfigTask = googleDataService.GetClassConfig(course.Id);
            // The config is read from the server rather than the cache, so the merge below works
            // against the stored copy.
            ClassConfig config = await classConfigTask;
            if (config == null)
            {
                // A brand-new config holds only the given starting grade and no placements, and it
                // is saved right away.
                config = new ClassConfig
                {
                    StartingGrades = new List<ProgrammeStartingGrade> { startingGrade }
                };
                await googleDataService.SaveCourseConfig(course.Id, config);
            }
            else
            {
                // The grade is added only when no entry exists for its ProgrammeId, and the config
                // is saved only in that case. An existing grade is kept: if P1 is stored as 2 and
                // the call passes P1 as 5, the stored and returned value both stay 2.
                if (config.StartingGrades == null || !config.StartingGrades.Exists(g => g.ProgrammeId == startingGrade.ProgrammeId))
                {
                    config.StartingGrades ??= new List<ProgrammeStartingGrade>();
                    config.StartingGrades.Add(startingGrade);
                    await googleDataService.SaveCourseConfig(course.Id, config);
                }
            }

            // The new class is built from the course's Id and Description.
            if (result == null)
            {
                // Course was not found, create a new one.
                result = new CWTLClass(course.Id, course.Description);
            }
            
            // StartingGrades is rebuilt from the config, which now holds the merged grades, so the
            // cached class matches what is stored.
            result.StartingGrades = new Dictionary<string, int>();
            foreach (ProgrammeStartingGrade saveGrade in config.StartingGrades)
            {
                result.StartingGrades[saveGrade.ProgrammeId] = saveGrade.StartingGrade;
            }
            result.StudentPlacements = config.StudentPlacements;

            // This stops a class that came from the cache from being added twice; a newly built
            // class is appended so that later GetClass calls find it.
            if (!allClasses.Contains(result))
            {
                allClasses.Add(result);
            }

            return result;
        }
        
        /// <summary>
        /// Works like the two-argument overload but also merges one programme's placement record.
        /// The grade and the placement are each added only if their ProgrammeId is missing, and an
        /// existing config is saved even when neither was added. Example: if the stored config has
        /// a grade for P1 and no placements, a call for P1 keeps the grade, adds the placement and
        /// saves once.
        /// </summary>
        public async UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade, ProgrammeStudentPlacement studentPlacements)
        {
            // Sync with server.
            if (allClasses == null)
            {
                await RefreshClasses();
            }
            var classdataTask = GetClass(course.Id);
            CWTLClass result = await classdataTask;
            // Check if config already exists.
            var classConfigTask = googleDataService.GetClassConfig(course.Id);
            ClassConfig config = await classConfigTask;
            if (config == null)
            {
                config = new ClassConfig
                {
                    StartingGrades = new List<ProgrammeStartingGrade> { startingGrade },
                    StudentPlacements = new List<ProgrammeStudentPlacement> { studentPlacements }
                };
                await googleDataService.SaveCourseConfig(course.Id, config);
            }
            else
            {
                if (config.StartingGrades == null || !config.StartingGrades.Exists(g => g.ProgrammeId == startingGrade.ProgrammeId))
                {
                    config.StartingGrades ??= new List<ProgrammeStartingGrade>();
                    config.StartingGrades.Add(startingGrade);
                }

                // An existing placement record for the same programme is kept as it is; the
                // PlacementDatas of the passed record are not merged into it.
                if (config.StudentPlacements == null ||
                    !config.StudentPlacements.Exists(x => x.ProgrammeId == studentPlacements.ProgrammeId))
                {
                    config.StudentPlacements ??= new List<ProgrammeStudentPlacement>();
                    config.StudentPlacements.Add(studentPlacements);
                }

                await googleDataService.SaveCourseConfig(course.Id, config);
            }

            if (result == null)
            {
                // Course was not found, create a new one.
                result = new CWTLClass(course.Id, course.Description);
            }
            
            // Save into CwtlClass configuration of the course.
            result.StartingGrades = new Dictionary<string, int>();
            foreach (ProgrammeStartingGrade saveGrade in config.StartingGrades)
            {
                result.StartingGrades[saveGrade.ProgrammeId] = saveGrade.StartingGrade;
            }
            
            // The class shares the config's placement list, including any record added above.
            result.StudentPlacements = config.StudentPlacements;

            if (!allClasses.Contains(result))
            {
                allClasses.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Fetches the stored config, or starts an empty one, and makes sure a cached class exists
        /// for the course. It finds or creates the programme's placement record and upserts each
        /// incoming PlacementData by PlayerId, then saves the whole config and returns the cached
        /// class.
        /// </summary>
        public async UniTask<CWTLClass> CreateOrUpdateStudentPlacement(CourseData course, string programmeId, IEnumerable<PlacementData> studentPlacementsToCreateOrUpdate)
        {
            if (allClasses == null)
            {
                await RefreshClasses();
            }

            // cwtlClass is null for a course without a config, and its StudentPlacements may be
            // null; both are filled in below before use.
            var cwtlClass = await GetClass(course.Id);

            ClassConfig classConfig = await googleDataService.GetClassConfig(course.Id);
            // For a course with no config, this new config is written to the server by the save at
            // the end, so the call also creates the config.
            classConfig ??= new ClassConfig { StartingGrades = new List<ProgrammeStartingGrade>() };
            classConfig.StudentPlacements ??= new List<ProgrammeStudentPlacement>();

            if (cwtlClass == null)
            {
                cwtlClass = new CWTLClass(course.Id, course.Name);
                cwtlClass.StartingGrades = new Dictionary<string, int>();
                // The `??` covers a fetched config whose StartingGrades is null.
                foreach (ProgrammeStartingGrade startingGrade in classConfig.StartingGrades ?? new List<ProgrammeStartingGrade>())
                {
                    cwtlClass.StartingGrades[startingGrade.ProgrammeId] = startingGrade.StartingGrade;
                }
                allClasses.Add(cwtlClass);
            }

            // The server's placement list replaces whatever the cached class held before.
            cwtlClass.StudentPlacements = classConfig.StudentPlacements;

            // Placements are taken from the config just fetched, and the cached class shares that
            // list, which is written back to the server below.
            ProgrammeStudentPlacement programmeStudentPlacement = cwtlClass.StudentPlacements.FirstOrDefault(studentPlacement => studentPlacement.ProgrammeId == programmeId);
            if (programmeStudentPlacement == null)
            {
                Debug.Log($"[{GetType().Name}] OverwriteStudentPlacement - No programme found with id '{programmeId}'. Creating one.");
                
                programmeStudentPlacement = new ProgrammeStudentPlacement
                {
                    ProgrammeId = programmeId,
                    PlacementDatas = new List<PlacementData>()
                };
                cwtlClass.StudentPlacements.Add(programmeStudentPlacement);
            }

            // Duplicate PlayerIds in the input are applied in order. For example, two entries for
            // player X at times T1 then T2 first add a record for X and then update that same
            // record, which ends with PlacedAt T2.
            foreach (PlacementData studentPlacementToCreateOrUpdate in studentPlacementsToCreateOrUpdate)
            {
                // This is a linear scan per incoming entry; the incoming PlacementGuid is never
                // read.
                PlacementData existingPlacement =
                    programmeStudentPlacement.PlacementDatas.FirstOrDefault(placementData =>
                        placementData.PlayerId == studentPlacementToCreateOrUpdate.PlayerId);
                if (existingPlacement == null)
                {
                    PlacementData newPlacement = new()
                    {
                        PlacementGuid = Guid.NewGuid(),
                        PlayerId = studentPlacementToCreateOrUpdate.PlayerId,
                        PlacedAt = studentPlacementToCreateOrUpdate.PlacedAt
                    };

                    programmeStudentPlacement.PlacementDatas.Add(newPlacement);
                }
                else
                {
                    // Every write issues a fresh Guid, so a player's PlacementGuid changes
                    // whenever their placement is updated.
                    existingPlacement.PlacementGuid = Guid.NewGuid();
                    existingPlacement.PlacedAt = studentPlacementToCreateOrUpdate.PlacedAt;
                }
            }

            // This is already the same list instance, so the config carries every change made
            // above into the save.
            classConfig.StudentPlacements = cwtlClass.StudentPlacements;

            await googleDataService.SaveCourseConfig(course.Id, classConfig);
            
            return cwtlClass;
        }
        
        
        // Gets all student data from current class.
        public async UniTask<List<StudentData>> GetStudentsDataByClass(string id)
        {
            // A cached roster is returned as the same list instance, so a caller that changes it
            // changes the cache.
            if(listStudentsPerClass.ContainsKey(id))
            {
                return listStudentsPerClass[id];
            }
            
            List<StudentData> studentsData = new List<StudentData>();
            var studentsTask = googleDataService.GetClassroomStudents(id);
            List<Student> students = await studentsTask;
            foreach(Student student in students)
            {
                // Each roster entry takes the profile's Id, full name and email address.
                studentsData.Add(new StudentData(student.Profile.Id, student.Profile.Name.FullName, student.Profile.EmailAddress));
            }
            listStudentsPerClass[id] = studentsData;
            return studentsData;
        }
    }
}
