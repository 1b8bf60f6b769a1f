/*
 * Wires this scene's dependencies. After the base bindings, it creates the MG1000c controller on a
 * new GameObject and finds the view in the scene.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000c
{
    public class MG1000cInteractionInstaller : BaseInteractionInstaller<MG1000cInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            // Built eagerly as a single instance. The view lookup below includes inactive objects,
            // so a hidden view is still found.
            Container.Bind<MG1000cInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG1000cInteractionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
        }
    }
}
