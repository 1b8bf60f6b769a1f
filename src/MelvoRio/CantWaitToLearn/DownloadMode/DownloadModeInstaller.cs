/*
 * Registers the download-mode feature with Zenject. It binds one model, one view instantiated from
 * the assigned prefab and one controller on a new GameObject, all created eagerly through NonLazy.
 * It also binds a factory that gives a fresh LaunchDownloadModeCommand on each Create.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class DownloadModeInstaller : MonoInstaller
    {
        [SerializeField] DownloadModeView downloadModeViewPrefab;

        public override void InstallBindings()
        {
            Container.Bind<DownloadModeModel>()
                .ToSelf()
                .AsSingle()
                .NonLazy();
            
            Container.Bind<DownloadModeView>()
                .FromComponentInNewPrefab(downloadModeViewPrefab)
                .AsSingle()
                .NonLazy();
            
            // The controller's injected view resolves to the single prefab instance bound above.
            Container.Bind<DownloadModeController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();
            
            Container
                .BindFactory<LaunchDownloadModeCommand, LaunchDownloadModeCommand.Factory>()
                .AsTransient();
        }
    }
}
