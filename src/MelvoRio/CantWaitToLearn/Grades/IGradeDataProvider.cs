/*
 * Declares read access to grade content: the grade list, the grade config of a programme, lessons
 * and buildings keyed by id, the lesson that holds an exercise id, and a demo grade with its demo
 * exercise. BackgroundLocationType names the backdrop layers, from sky to road.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using MelvoRio.CantWaitToLearn.Authentication;

namespace MelvoRio.CantWaitToLearn.Grades
{
    public enum BackgroundLocationType
    {
        Sky,
        Backgrounds,
        Clouds,
        Foregrounds,
        ExtendedForegroundStart,
        ExtendedForegroundEnd,
        RoadStart,
        RoadMid,
        RoadEnd
    }
    public interface IGradeDataProvider
    {
        List<Grade> Grades { get; }
        GradesConfig GetGradesOfProgramme(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme);
        Dictionary<string, Lesson> LessonsByLessonId { get; }
        Dictionary<string, Building> BuildingsById { get; }
        Lesson LessonByExerciseId(string exerciseId);
        Grade DemoGrade { get; }
        ButtonConfig DemoExercise { get; }
    }
}
