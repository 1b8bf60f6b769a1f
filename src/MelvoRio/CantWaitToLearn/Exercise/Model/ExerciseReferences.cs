using System;

namespace MelvoRio.CantWaitToLearn.Content
{
    /// <summary>
    /// An interaction named in an exercise's content file, by its id.
    /// </summary>
    [Serializable]
    public class InteractionReference
    {
        public string InteractionId;
    }

    /// <summary>
    /// An exercise named in a content file, by its id.
    /// </summary>
    [Serializable]
    public class ExerciseReference
    {
        public string ExerciseId;
    }
}
