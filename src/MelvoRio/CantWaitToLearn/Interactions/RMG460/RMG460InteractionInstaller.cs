/*
 * Adds to the base interaction bindings so that the controller gets the injected EquationOperator,
 * and so that the view and the controller each exist once and are built at install time.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;


namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class RMG460InteractionInstaller : BaseInteractionInstaller<RMG460InteractionData>
    {

        [Inject]
        EquationOperator equationOperator;

        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.BindInstance(equationOperator).WhenInjectedInto<RMG460InteractionController>();
            
            // The true flag lets the view be found on inactive objects too, and NonLazy builds it
            // during install rather than on first request.
            Container.Bind<RMG460InteractionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<RMG460InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}
