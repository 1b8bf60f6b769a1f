using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    /// <summary>
    /// Front for the class data repository chosen in Initialize; also keeps the current class and
    /// gives students their starting grade.
    /// </summary>
    public class ClassDataProvider
    {
        [Inject]
        private readonly DiContainer container;
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly ProgressProvider progressProvider;
        [Inject]
        private readonly IUserService userService;
        
        /// <summary>
        /// Null until Initialize runs; every method except GetClassData calls it directly, so
        /// Initialize must be called first.
        /// </summary>
        private IClassDataRepository classDataRepository;

        public CWTLClass CurrentClass { get; private set; }
        
        /// <summary>
        /// Sets the current class for the current user. Also makes sure that the student has a grade assigned
        /// </summary>
        /// <param name="currentClass"></param>
        public async UniTask SetCurrentUsersCurrentClass(CWTLClass currentClass)
        {
            if (userService.Profile != null)
            {
                await SetCurrentClass(userService.Profile.PlayerGuid.Value, currentClass);
            }
            else
            {
                // Without a profile nothing changes and CurrentClass keeps its previous value.
                Debug.LogError($"[{GetType().Name}] No user logged in! Can't set the class for current user");
            }
        }

        public async UniTask SetCurrentClass(Guid playerGuid, CWTLClass currentClass)
        {
            // Set before the grades are seeded, so CurrentClass changes even if seeding later
            // throws.
            CurrentClass = currentClass;
            
            //Make sure the student has a grade for this class
            await progressProvider.Initialize();
            // Only programmes with a starting grade are visited; StartingGrades must not be null.
            foreach (var kvp in currentClass.StartingGrades)
            {
                // Find gives null when no programme in the library has this id, and that null is
                // passed on to GetProgressForProgramme.
                var programme = programmeLibrary.Programmes.Find((p) => p.Id == kvp.Key);
                var programmeProgress = await progressProvider.GetProgressForProgramme(programme);
                // The grade is set only when the user has no progress yet; existing progress keeps
                // its grade, so changing a class's starting grade does not move students who
                // already have progress.
                if (!await programmeProgress.HasProgressForUser(playerGuid))
                {
                    // The progress entry must exist before SetUserGrade is called.
                    await programmeProgress.EnsureProgressForUser(playerGuid);
                    await programmeProgress.SetUserGrade(playerGuid, kvp.Value);
                }
            }
        }
        
        public async UniTask<List<CourseData>> GetClassData()
        {
            // Returns null, not an empty list, before Initialize, so callers must check for null.
            if (classDataRepository == null)
            {
                return null;
            }

            return await classDataRepository.GetAllCourseData();
        }

        /// <summary>
        /// Classroom mode uses GCClassDataRepository and every other mode uses
        /// LocalClassDataRepository; calling again replaces the repository, and container
        /// instantiation lets it receive injections.
        /// </summary>
        public void Initialize(GameContextMode gameContext)
        {
            if (gameContext == GameContextMode.Classroom)
            {
                classDataRepository = container.Instantiate<GCClassDataRepository>();
            }
            else
            {
                classDataRepository = container.Instantiate<LocalClassDataRepository>();
            }
        }
        
        /// <summary>
        /// Gets all courses for a given user
        /// </summary>
        /// <returns></returns>
        public async UniTask<List<CourseData>> GetAllCourseData()
        {
            return await classDataRepository.GetAllCourseData();
        }

        /// <summary>
        /// Gets all courses for a given user 
        /// </summary>
        /// <returns></returns>
        public async UniTask<List<CourseData>> GetAllTeacherCourseData()
        {
            return await classDataRepository.GetTeacherCourseData();
        }

        /// <summary>
        /// Gets all students for a given class id
        /// </summary>
        /// <param name="classId"></param>
        /// <returns></returns>
        public async UniTask<List<StudentData>> GetStudentsDataByClass(string classId)
        {
            return await classDataRepository.GetStudentsDataByClass(classId);
        }

        public async UniTask<List<CWTLClass>> GetAllClasses()
        {
            return await classDataRepository.GetAllClasses();
        }

        /// <summary>
        /// Gets course data for a given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async UniTask<CourseData> GetCourseData(string id)
        {
            return await classDataRepository.GetCourseData(id);
        }

        public async UniTask<CWTLClass> GetClass(string id)
        {
            return await classDataRepository.GetClass(id);
        }

        /// <summary>
        /// Creates a CWTLClass out of a course. This is needed to determine things like programme state
        /// </summary>
        /// <returns></returns>
        public async UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade)
        {
            return await classDataRepository.InitializeCWTLClassFromCourse(course, startingGrade);
        }
        
        public async UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade, ProgrammeStudentPlacement studentPlacements)
        {
            return await classDataRepository.InitializeCWTLClassFromCourse(course, startingGrade, studentPlacements);
        }

        /// <summary>
        /// Creates placement data from the user data of the classroom user profile that's actually created when people log in
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        public async UniTask<CWTLClass> CreateOrUpdateStudentPlacement(CourseData course, string programmeId, IEnumerable<PlacementData> studentPlacementsToCreateOrUpdate)
        {
            return await classDataRepository.CreateOrUpdateStudentPlacement(course, programmeId, studentPlacementsToCreateOrUpdate);
        }
        
        /// <summary>
        /// Returns the placement data for a given class and programme
        /// </summary>
        /// <param name="cwtlClass"></param>
        /// <param name="programme"></param>
        /// <returns></returns>
        public async UniTask<IEnumerable<PlacementData>> GetPlacementData(CWTLClass cwtlClass, Programme.Model.Programme programme)
        {
            //make sure there's a placement for this
            if (!cwtlClass.StudentPlacements.Any())
            {
                return await UniTask.FromResult(new List<PlacementData>());
            }

            // The first entry for the programme wins; later entries with the same ProgrammeId are
            // ignored. StudentPlacements must not be null.
            var placements = cwtlClass.StudentPlacements.FirstOrDefault(placements => placements.ProgrammeId == programme.Id);
            //check if this class has placements in this programme
            if (placements == null)
            {
                return await UniTask.FromResult(new List<PlacementData>());
            }

            // Returns the stored list itself rather than a copy, so callers that change it change
            // the class; the result is null if PlacementDatas was never set.
            return await UniTask.FromResult(placements.PlacementDatas);
        }

        /// <summary>
        /// Returns the placement data for a given user in a given class for a given programme
        /// </summary>
        /// <param name="cwtlClass"></param>
        /// <param name="programme"></param>
        /// <returns></returns>
        public async UniTask<IEnumerable<PlacementData>> GetPlacementDataForUser(CWTLClass cwtlClass, Programme.Model.Programme programme, string classroomUserProfileId)
        {
            // The filter runs lazily on enumeration; a player with several placements gets all of
            // them, and no match gives an empty sequence.
            return (await GetPlacementData(cwtlClass, programme))
                .Where((PlacementData placementData) => placementData.PlayerId == classroomUserProfileId);
        }

        public async UniTask RefreshCourseData()
        {
            await classDataRepository.RefreshCourseData();
        }
        
        public async UniTask RefreshClasses()
        {
            await classDataRepository.RefreshClasses();
        }
    }
}
