/*
 * Serializable record tying one POI to one exercise, with its prerequisite exercises and its
 * start, unlock and finish cutscenes; AssignedExerciseId is read from AssignedExercise and yields
 * null when that reference is null.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Utils;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [Serializable]
    public class ExerciseLocationConfig
    {
        public string AssignedPoiId;
        public float AreaRadius = 30;
        public string AssignedExerciseId => AssignedExercise?.ExerciseId;
        public ExerciseReference AssignedExercise;
        public List<ExerciseReference> ExerciseDependencies = new List<ExerciseReference>();
        public CutsceneReference StartCutscene;
        public CutsceneReference NewlyUnlockedCutscene;
        public CutsceneReference FinishedCutscene;
    }
}
