/*
 * Declares the async contract for classroom data: reading courses, classes and the students of a
 * class, and creating or updating a class from a course with a starting grade and placements. Two
 * Refresh methods take no arguments and return no data.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using UniRx;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    public interface IClassDataRepository
    {
        UniTask<System.Collections.Generic.List<CourseData>> GetAllCourseData();
        UniTask<System.Collections.Generic.List<CourseData>> GetTeacherCourseData();
        UniTask<System.Collections.Generic.List<CWTLClass>> GetAllClasses();
        UniTask<CourseData> GetCourseData(string id);
        UniTask<CWTLClass> GetClass(string id);
        UniTask<System.Collections.Generic.List<StudentData>> GetStudentsDataByClass(string id);
        /// <summary>
        /// The two overloads differ only in the extra ProgrammeStudentPlacement argument, and both
        /// return a CWTLClass.
        /// </summary>
        UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course,ProgrammeStartingGrade startingGrade);
        UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade, ProgrammeStudentPlacement studentPlacements);
        UniTask<CWTLClass> CreateOrUpdateStudentPlacement(CourseData course, string programmeId, System.Collections.Generic.IEnumerable<PlacementData> studentPlacementsToCreateOrUpdate);
        UniTask RefreshCourseData();
        UniTask RefreshClasses();
    }
    /// <summary>
    /// Building is the only member and has the value 1, so the default value 0 matches no named
    /// member.
    /// </summary>
    public enum PlacementLocationType
    {
        Building = 1
    }
}
