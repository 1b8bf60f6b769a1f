/*
 * Implements IClassDataRepository entirely in memory, with no network calls. It offers one fixed
 * course, class configs with no starting grades and empty student lists. The three-argument
 * Initialize overload and CreateOrUpdateStudentPlacement throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    public class LocalClassDataRepository : IClassDataRepository
    {
        private List<CourseData> allCourseData;
        private List<CourseData> teacherCourses;
        private List<CWTLClass> allClasses;


        /// <summary>
        /// Looks up the class and creates one if it is missing, but a newly created class is not
        /// added to allClasses, so GetClass will not return it later.
        /// </summary>
        public async UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade)
        {
            var classdataTask = GetClass(course.Id);
            var result = await classdataTask;

            if (result == null)
            {
                // Course was not found, create a new one.
                result = new CWTLClass(course.Id, course.Name);
            }

            if (result.StartingGrades == null)
            {
                result.StartingGrades = new Dictionary<string, int>();
            }

            // Unlike the Google-backed repository, this overwrites any grade already set for the
            // programme.
            result.StartingGrades[startingGrade.ProgrammeId] = startingGrade.StartingGrade;

            return result;
        }

        public UniTask<CWTLClass> InitializeCWTLClassFromCourse(CourseData course, ProgrammeStartingGrade startingGrade, ProgrammeStudentPlacement studentPlacements)
        {
            throw new NotSupportedException();
        }

        public async UniTask<List<CWTLClass>> GetAllClasses()
        {
            if (allClasses == null || allClasses.Count == 0)
            {
                await RefreshClasses();
            }

            return allClasses;
        }

        public async UniTask<List<CourseData>> GetAllCourseData()
        {
            if (allCourseData == null || allCourseData.Count == 0)
            {
                await RefreshCourseData();
            }

            return allCourseData;
        }

        public async UniTask<List<CourseData>> GetTeacherCourseData()
        {
            if (teacherCourses == null || teacherCourses.Count == 0)
            {
                await RefreshCourseData();
            }

            return teacherCourses;
        }

        public async UniTask<CourseData> GetCourseData(string id)
        {
            if (allCourseData == null || allCourseData.Count == 0)
            {
                await RefreshCourseData();
            }

            return allCourseData.Find(c => c.Id == id);
        }

        public async UniTask<CWTLClass> GetClass(string id)
        {
            if (allClasses == null || allClasses.Count == 0)
            {
                await RefreshClasses();
            }

            return allClasses.Find(c => c.Id == id);
        }

        /// <summary>
        /// Completes without awaiting anything and returns a fresh config each call, with no
        /// starting grades and no placements.
        /// </summary>
        public async UniTask<ClassConfig> GetClassConfig(string courseId)
        {
            // Return dummy value
            return new ClassConfig
            {
                StartingGrades = new List<ProgrammeStartingGrade>(),
            };
        }

        /// <summary>
        /// Always rebuilds the course data first, then turns every course into a class with empty
        /// StartingGrades, because configs here are never null. Replacing allClasses discards any
        /// grades set earlier through InitializeCWTLClassFromCourse.
        /// </summary>
        public async UniTask RefreshClasses()
        {
            await RefreshCourseData();

            allClasses = new List<CWTLClass>();
            foreach (CourseData courseData in allCourseData)
            {
                ClassConfig config = await GetClassConfig(courseData.Id);
                if (config != null)
                {
                    CWTLClass result = new CWTLClass(courseData.Id, courseData.Name)
                    {
                        StartingGrades = new Dictionary<string, int>()
                    };
                    foreach (ProgrammeStartingGrade startingGrade in config.StartingGrades)
                    {
                        result.StartingGrades[startingGrade.ProgrammeId] = startingGrade.StartingGrade;
                    }

                    allClasses.Add(result);
                }
            }
        }

        public async UniTask RefreshCourseData()
        {
            // Use dummy data for now
            allCourseData = new List<CourseData>
            {
                new CourseData("1234", "Default Class", "Defalt Class")
            };
            // Both fields point to the same list instance.
            teacherCourses = allCourseData;
        }

        // Gets all student data from current class.
        public async UniTask<List<StudentData>> GetStudentsDataByClass(string id)
        {
            // A new empty list is returned on every call and nothing is cached.
            return new List<StudentData>();
        }

        public UniTask<CWTLClass> CreateOrUpdateStudentPlacement(CourseData course, string programmeId, IEnumerable<PlacementData> studentPlacementsToCreateOrUpdate)
        {
            throw new NotSupportedException();
        }
    }
}
