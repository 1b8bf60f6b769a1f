/*
 * Takes the operator the launcher binds for this installer and rebinds it for the controller only.
 * It then creates the controller on a new GameObject and finds the view already in the scene;
 * NonLazy builds both when the container is built.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15020
{
    public class MG15020InteractionInstaller : BaseInteractionInstaller<MG15020InteractionData>
    {
        [Inject]
        private EquationOperator equationOperator;
        
        public override void InstallBindings()
        {
            base.InstallBindings();
            
            Container.BindInstance(equationOperator).WhenInjectedInto<MG15020InteractionController>();
            
            Container.Bind<MG15020InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG15020InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
