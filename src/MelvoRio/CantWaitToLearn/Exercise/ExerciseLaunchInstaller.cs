/*
 * Registers the factories that create launch commands for regular and practice-mode exercises, and
 * defines the argument bundle a regular launch carries.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseLaunchInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Creating a regular launch command takes three strings and a Lesson; the factory is
            // shared as a single instance.
            Container.BindFactory<string, string, string, Lesson, ExerciseLaunchCommand, ExerciseLaunchCommand.Factory>()
            .AsSingle();

            // A practice command takes only the assessment id string.
            Container.BindFactory<string, PracticeModeLaunchCommand, PracticeModeLaunchCommand.Factory>()
            .AsSingle();

        }
    }

    [System.Serializable]
    public class ExerciseLaunchArgs
    {
        public string ExerciseId;
        public string BuildingId;
        public string PoiId;
        public Lesson Lesson;

        public ExerciseLaunchArgs(string exerciseId, string buildingId, string poiId, Lesson lesson)
        {
            ExerciseId = exerciseId;
            BuildingId = buildingId;
            PoiId = poiId;
            Lesson = lesson;
        }
    }
}
