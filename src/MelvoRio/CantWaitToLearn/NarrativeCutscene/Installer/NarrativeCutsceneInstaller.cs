/*
 * Binds the cutscene parts in the Zenject container. The view prefab is instantiated and the
 * controller is created on a new game object, both eagerly. The config provider is a lazy
 * singleton, and the serialized asset config is bound as an instance so the provider can receive
 * it.
 */
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.View;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Installer
{
    public class NarrativeCutsceneInstaller : MonoInstaller
    {
        [SerializeField] NarrativeCutsceneView view;
        [SerializeField] NarrativeCustsceneAssetConfig assetsConfig;

        public override void InstallBindings()
        {
            // NonLazy creates the view and controller when the container starts. The controller's
            // CutsceneEvent listener is then registered without anything resolving it.
            Container
                .Bind<NarrativeCutsceneView>()
                .FromComponentInNewPrefab(view)
                .AsSingle()
                .NonLazy();
            Container
                .Bind<NarrativeCutsceneController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();
            Container
                .Bind<NarrativeCutsceneConfigProvider>()
                .AsSingle();
            Container
                .BindInstance(assetsConfig)
                .AsSingle();
        }
    }
}
