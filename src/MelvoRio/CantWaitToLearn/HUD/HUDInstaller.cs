/*
 * Registers the HUD objects with Zenject. The view, settings modal and notification dialog come
 * from components already in the scene, inactive ones included, and the controller is created on a
 * new GameObject. Each is a single instance built at install time rather than on first use.
 */
using MelvoRio.CantWaitToLearn.HUD.Modals;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.HUD
{
    public class HUDInstaller : MonoInstaller
    {
        [SerializeField] private FeedbackCharactersConfig charactersConfig;

        public override void InstallBindings()
        {
            Container.Bind<HUDView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<HUDController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<SettingsModal>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<NotificationDialog>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            // Only HUDController can receive the characters config; other injected types cannot.
            Container.BindInstance(charactersConfig).WhenInjectedInto<HUDController>();

            Container.BindFactory<Programme.Model.Programme, RequestProgrammeChangeCommand, RequestProgrammeChangeCommand.Factory>().AsSingle();
        }
    }
}
