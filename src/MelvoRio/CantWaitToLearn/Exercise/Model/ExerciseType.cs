/*
 * Has a single kind, OrderedExercise, at 0, which is also the default value.
 */
namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    public enum ExerciseType
    {
        OrderedExercise = 0
    }
}
