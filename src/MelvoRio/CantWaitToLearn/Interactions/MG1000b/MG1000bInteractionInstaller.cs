/*
 * Wires this scene's dependencies. After the base bindings, the MG1000b controller is created on a
 * new GameObject and the view is taken from the scene.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000b
{
    public class MG1000bInteractionInstaller : BaseInteractionInstaller<MG1000bInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            // The controller's injected view field is resolved from the view binding on the next
            // line, which also searches inactive objects.
            Container.Bind<MG1000bInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG1000bInteractionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
        }
    }
}
