/*
 * Creates the AppSupportController at install time on its own GameObject and gives it a
 * NotificationDialog instantiated from the serialized prefab.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.AppSupport
{
    public class AppSupportInstaller : MonoInstaller
    {
        [SerializeField] protected NotificationDialog notificationPrefab;

        public override void InstallBindings()
        {
            Container.Bind<AppSupportController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            // WhenInjectedInto limits this binding to AppSupportController, so other classes
            // cannot resolve this dialog.
            Container.Bind<NotificationDialog>()
                .FromComponentInNewPrefab(notificationPrefab)
                .WhenInjectedInto<AppSupportController>();
        }
    }
}
