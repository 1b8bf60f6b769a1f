/*
 * Wires this scene's dependencies. After the shared base bindings, it creates the MG1000a
 * controller on a new GameObject and takes the view from the scene.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000a
{
    public class MG1000aInteractionInstaller : BaseInteractionInstaller<MG1000aInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            // NonLazy makes Zenject build the single controller while installing rather than on
            // first request. The view lookup below also searches inactive objects.
            Container.Bind<MG1000aInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG1000aInteractionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
        }
    }
}
