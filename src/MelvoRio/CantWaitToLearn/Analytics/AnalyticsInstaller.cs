/*
 * Creates one TrackingService on its own GameObject at install time and binds it to its
 * interfaces, so Zenject calls its Initialize and Dispose.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class AnalyticsInstaller : MonoInstaller
    {

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<TrackingService>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();
        }
    }
}
