using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using Zenject;

namespace Syvovo.DebugMenu.Events
{
    /// <summary>
    ///     Class UnlockExerciseEvent.
    /// </summary>
    /// <seealso cref="Syvovo.Events.AbstractEvent" />
    public class UnlockExerciseEvent : AbstractEvent
    {
        /// <summary>
        ///     The base exercise configuration
        /// </summary>
        [Inject]
        protected BaseExerciseConfig BaseExerciseConfig;
        /// <summary>
        ///     The exercise
        /// </summary>
        public BaseExerciseConfig exercise;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnlockExerciseEvent" /> class.
        /// </summary>
        /// <param name="Exercise">The exercise.</param>
        public UnlockExerciseEvent(BaseExerciseConfig Exercise)
        {
            // The exercise to unlock is supplied by the caller and kept in the public field,
            // separate from the injected configuration.
            exercise = Exercise;
        }
    }
}
