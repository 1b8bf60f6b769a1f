/*
 * ScriptableObject asset, creatable from the editor's asset menu, that wraps an
 * OrderedExerciseConfig and returns it as its base ContentConfig.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    [CreateAssetMenu(fileName = "OrderedExerciseConfig", menuName = "Streetwise/Create Ordered Exercise Content Config")]
    public class OrderedExerciseContentConfig : BaseExerciseContentConfig
    {
        public OrderedExerciseConfig Config;

        public override BaseExerciseConfig ContentConfig => Config;
    }
}
