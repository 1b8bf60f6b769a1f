/*
 * Keeps the teacher screen's current programme and course selection and passes class requests on
 * to the injected class data provider. Both selections are filled lazily: the programme with the
 * first one in the library, and the course with the first course the provider returns for the
 * teacher. Methods that build or update a class use the selected course and fetch it first when
 * none is set.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class TeacherScreenDataProvider
    {
        [Inject] private readonly ProgrammeLibrary programmeLibrary = default;
        [Inject] protected ClassDataProvider classDataProvider = default;

        private Programme.Model.Programme selectedProgramme = null;
        private CourseData selectedCourseData = null;

        public Programme.Model.Programme SelectedProgramme
        {
            get
            {
                // When the library is empty or missing, the fallback is null and stays unset, so
                // it is looked up again on the next read.
                return selectedProgramme ??= programmeLibrary.Programmes?.FirstOrDefault();
            }
        }

        public void SetSelectedCourseData (CourseData courseData)
        {
            selectedCourseData = courseData;
        }
        /// <summary>
        /// If no course was set, this loads all of the teacher's courses and keeps the first. When
        /// there are none it returns null and fetches again on the next call.
        /// </summary>
        public async UniTask<CourseData> GetSelectedCourseData ()
        {
            if (selectedCourseData == null)
            {
                var courseData = await GetAllTeacherCourseData();
                selectedCourseData = courseData.FirstOrDefault();
            }

            return selectedCourseData;
        }

        public async UniTask<CWTLClass> GetClass (string id)
        {
            var classResult = await classDataProvider.GetClass(id);

            return classResult;
        }

        public async UniTask<CWTLClass> InitializeCWTLClassFromCurrentCourse (ProgrammeStartingGrade startingGrade)
        {
            // The cached course is used directly; otherwise the same lazy lookup runs, and
            // courseData may be null when the teacher has no courses.
            var courseData = selectedCourseData ?? await GetSelectedCourseData();
            var cwtlClass = await classDataProvider.InitializeCWTLClassFromCourse(courseData, startingGrade);

            return cwtlClass;
        }

        public async UniTask<CWTLClass> InitializeCWTLClassFromCurrentCourse (ProgrammeStartingGrade startingGrade, ProgrammeStudentPlacement studentPlacements)
        {
            var courseData = selectedCourseData ?? await GetSelectedCourseData();
            var cwtlClass = await classDataProvider.InitializeCWTLClassFromCourse(courseData, startingGrade, studentPlacements);

            return cwtlClass;
        }

        public async UniTask<CWTLClass> CreateOrUpdateStudentPlacement (string programmeId, IEnumerable<PlacementData> studentPlacementsToCreateOrUpdate)
        {
            var courseData = selectedCourseData ?? await GetSelectedCourseData();
            var cwtlClass = await classDataProvider.CreateOrUpdateStudentPlacement(courseData, programmeId, studentPlacementsToCreateOrUpdate);

            return cwtlClass;
        }

        public async UniTask<List<StudentData>> GetStudentsDataByClassId (string id)
        {
            var studentData = await classDataProvider.GetStudentsDataByClass(id);

            return studentData;
        }

        public async UniTask<List<CourseData>> GetAllTeacherCourseData ()
        {
            var courseData = await classDataProvider.GetAllTeacherCourseData();

            return courseData;
        }

        /// <summary>
        /// Returns -1 when the programme is not in the library.
        /// </summary>
        public int GetIndexOf (Programme.Model.Programme programme)
        {
            return programmeLibrary.Programmes.IndexOf(programme);
        }

        /// <summary>
        /// Passing null clears the choice, so the next SelectedProgramme read falls back to the
        /// first programme.
        /// </summary>
        public void SetSelectedProgramme (Programme.Model.Programme programme)
        {
            selectedProgramme = programme;
        }

        public List<Programme.Model.Programme> GetProgrammes ()
        {
            return programmeLibrary.Programmes;
        }
    }
}
