/*
 * Holds serialized OverworldLaunchArgs and loads the GameworldMath scene with them. The load
 * happens on Start when openOnStart is set, or whenever OpenOverworld is called.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Overworld;
using System;
using UnityEngine.SceneManagement;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class OpenOverworldWithArgsTool : MonoBehaviour
    {
        [SerializeField]
        protected bool openOnStart = false;
        [SerializeField]
        protected OverworldLaunchArgs launchArgs = default;
        [Inject]
        private ZenjectSceneLoader sceneLoader;
        public OverworldLaunchArgs LaunchArgs => launchArgs;

        protected void Start()
        {
            if (openOnStart)
            {
                OpenOverworld();
            }
        }

        private void OpenFromEditor()
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning($"[{GetType().Name}] Editor needs to be playing to open overworld scene!");
                return;
            }
            OpenOverworld();
        }


        public void OpenOverworld()
        {
            // Single mode replaces all loaded scenes, this object's scene included. The launch
            // arguments are bound into the new scene's container and are injected into
            // OverworldInstaller only.
            this.sceneLoader.LoadScene("GameworldMath", LoadSceneMode.Single, container =>
                {
                    container.BindInstance(this.launchArgs).WhenInjectedInto<OverworldInstaller>();
                }
            );
        }
    }
}
