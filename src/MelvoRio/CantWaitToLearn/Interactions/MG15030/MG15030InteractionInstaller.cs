/*
 * Wires this interaction's scene into the dependency container. The installer itself receives an
 * equation operator by injection and passes it on to the controller. The controller and the view
 * are created while bindings are installed.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    public class MG15030InteractionInstaller : BaseInteractionInstaller<MG15030InteractionData>
    {
        [Inject] private EquationOperator equationOperator;
        
        public override void InstallBindings()
        {
            base.InstallBindings();
            // The operator is bound only for MG15030InteractionController, so no other class in
            // this container receives it.
            Container.BindInstance(equationOperator).WhenInjectedInto<MG15030InteractionController>();
            Container.Bind<MG15030InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG15030InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
