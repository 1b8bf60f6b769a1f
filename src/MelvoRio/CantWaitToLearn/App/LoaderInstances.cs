using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelvoRio.CantWaitToLearn.App
{
    /// <summary>
    /// Determines the types of instance loaders 
    /// Keep as int-enum for allowing parsing from string
    /// </summary>
    public enum LoaderInstances
    {
        /// <summary>
        /// Values start at 1, so a default(LoaderInstances) of 0 matches no named loader.
        /// </summary>
        GlobalLoader = 1,
        ExerciseLoader = 2
    }
}
