/*
 * Abstract ScriptableObject asset base that hands out its exercise configuration through
 * ContentConfig.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    public abstract class BaseExerciseContentConfig : ScriptableObject
    {
        public abstract BaseExerciseConfig ContentConfig { get; }

    }
}
