/*
 * Ordered exercise configuration for assessments, adding a life count that defaults to three.
 */
namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    public class AssessmentExerciseConfig : OrderedExerciseConfig
    {
        public int Lifes = 3;
    }
}
