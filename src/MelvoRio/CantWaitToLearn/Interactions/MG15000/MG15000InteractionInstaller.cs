/*
 * Wires the MG15000 scene. The EquationOperator this installer receives is rebound only for the
 * controller, the controller is created once on its own new GameObject at install time, and the
 * view is taken from the existing scene hierarchy.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class MG15000InteractionInstaller : BaseInteractionInstaller<MG15000InteractionData>
    {
        [Inject] private readonly EquationOperator equationOperator;

        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.BindInstance(equationOperator).WhenInjectedInto<MG15000InteractionController>();
            Container.Bind<MG15000InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.Bind<MG15000InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
