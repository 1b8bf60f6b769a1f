/*
 * Outcome of an exercise: whether it was completed and whether it passed.
 */
namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    public class ExerciseResult
    {
        public CompletionState CompletionStatus { get; set; }
        public SuccessState SuccessStatus { get; set; }

        public enum CompletionState
        {
            /// <summary>
            /// Numbering starts at 1, so an unset CompletionStatus holds 0, which no member names.
            /// </summary>
            Incomplete = 1,
            Complete = 2
        }

        public enum SuccessState
        {
            Unknown,
            Failed,
            Passed
        }
    }
}
