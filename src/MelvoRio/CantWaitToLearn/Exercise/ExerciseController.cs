/*
 * Rewards the player only for exercises whose config is not marked optional.
 */
using MelvoRio.CantWaitToLearn.Exercise.Controller;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseController : BaseExerciseController
    {
        protected override bool WillRewardPlayer => !ExerciseConfig.IsOptional;
    }
}
