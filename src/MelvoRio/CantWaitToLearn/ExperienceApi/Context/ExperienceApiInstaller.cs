/*
 * Registers the xAPI services with Zenject. It loads a config asset for the current app stage from
 * Resources, or falls back to a new instance with default values, and binds it as
 * IExperienceApiConfig. It then binds the persistent service, the service and the tracker as
 * non-lazy singletons, so they are created when the container is built rather than on first use.
 */
using Syvovo.Stage;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Context
{
    public class ExperienceApiInstaller : MonoInstaller
    {
        /// <summary>
        /// Format string that is filled with the stage name; for example, stage value X resolves to
        /// ExperienceApi/ExperienceApiConfig-X.
        /// </summary>
        protected const string ConfigPath = "ExperienceApi/ExperienceApiConfig-{0}";

        [Inject] protected AppStage appStage;

        public override void InstallBindings()
        {
            InitializeConfig();
            Container.BindInterfacesAndSelfTo<PersistentExperienceApiService>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ExperienceApiService>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ExperienceApiTracker>().AsSingle().NonLazy();
        }

        private void InitializeConfig()
        {
            string configPath = GetConfigResourcesPath(appStage.Stage);

            if (Resources.Load<ExperienceApiConfig>(configPath) == null)
            {
                Debug.Log($"[ExperienceApiInstaller] ExperienceApiConfig ScriptableObject NOT found for env '{appStage.Stage}' - Using default (or injected) values instead.");
            }
            else
            {
                Debug.Log($"[ExperienceApiInstaller] ExperienceApiConfig ScriptableObject found for env '{appStage.Stage}'");
            }

            // The asset is loaded again after the log check; CreateInstance gives a config whose
            // fields keep their declared defaults.
            ExperienceApiConfig config = Resources.Load<ExperienceApiConfig>(configPath) ?? ScriptableObject.CreateInstance<ExperienceApiConfig>();
            Container.BindInstance<IExperienceApiConfig>(config);
        }

        private string GetConfigResourcesPath(AppStage.Environment stage)
        {
            return string.Format(ConfigPath, stage.ToString());
        }
    }
}
