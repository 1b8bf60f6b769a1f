/*
 * Registers the downloadable-content feature with Zenject. It binds a single view from the
 * assigned prefab and a single controller on a new GameObject, both created eagerly. It adds a
 * factory that gives a new LaunchDownloadableContentCommand on each Create, and binds an
 * OnlineStatusChecker singleton under its own type and every interface it implements.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Network;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    public class DownloadableContentInstaller : MonoInstaller
    {
        [SerializeField] DownloadableContentView downloadViewPrefab;

        public override void InstallBindings()
        {
            Container.Bind<DownloadableContentView>()
                .FromComponentInNewPrefab(downloadViewPrefab)
                .AsSingle()
                .NonLazy();

            Container.Bind<DownloadableContentController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container
                .BindFactory<LaunchDownloadableContentCommand, LaunchDownloadableContentCommand.Factory>()
                .AsTransient();
                
            // Binding its interfaces lets Zenject drive it through lifecycle interfaces such as
            // IInitializable when it implements them.
            Container.BindInterfacesAndSelfTo<OnlineStatusChecker>()
                .AsSingle()
                .NonLazy();
        }
    }
}
