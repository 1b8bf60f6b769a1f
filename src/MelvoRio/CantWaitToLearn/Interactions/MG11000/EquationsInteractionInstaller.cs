/*
 * Passes the equation operator on to the controller. The launcher binds the operator only for this
 * installer, and this installer rebinds it only for EquationsInteractionController. The controller
 * and view come from the same bindings as the other minigames.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG11000
{
    public class EquationsInteractionInstaller : BaseInteractionInstaller<EquationsInteractionData>
    {
        [Inject] private EquationOperator equationOperator;

        public override void InstallBindings()
        {
            base.InstallBindings();

            // Without this rebinding the controller's injected operator would have no binding
            // here, because the launcher's binding is restricted to the installer.
            Container.BindInstance(equationOperator).WhenInjectedInto<EquationsInteractionController>();

            Container.Bind<EquationsInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<EquationsInteractionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
        }
    }
}
