/*
 * Marks an exercise as Default, which is 0, or Demo, which is 1.
 */
namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    public enum ExerciseMode
    {
        Default = 0,
        Demo = 1,
    }
}
