/*
 * Wires the MG15010 scene. The EquationOperator supplied to this installer is passed on only to
 * the controller, the controller is built once on a new GameObject at install time, and the view
 * is looked up in the scene hierarchy.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15010
{
    public class MG15010InteractionInstaller : BaseInteractionInstaller<MG15010InteractionData>
    {
        [Inject] private readonly EquationOperator equationOperator;

        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.BindInstance(equationOperator).WhenInjectedInto<MG15010InteractionController>();

            Container.Bind<MG15010InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG15010InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
