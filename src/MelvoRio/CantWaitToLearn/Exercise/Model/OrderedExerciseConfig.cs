/*
 * Exercise configuration that holds an array of interaction references and reports the
 * OrderedExercise type.
 */
using System;
using MelvoRio.CantWaitToLearn.Content;
namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    [Serializable]
    public class OrderedExerciseConfig : BaseExerciseConfig
    {
        public InteractionReference[] Interactions;

        public override ExerciseType ExerciseType => ExerciseType.OrderedExercise;
    }
}
