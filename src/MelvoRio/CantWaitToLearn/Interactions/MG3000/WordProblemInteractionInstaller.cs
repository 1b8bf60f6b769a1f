/*
 * Installs the dependency bindings for a word-problem interaction and picks the controller and
 * view from the injected EquationOperator. The base bindings are installed first. The operator
 * then decides which controller type is created as a new component on a new GameObject. The
 * operator value is bound again, limited to that controller's hierarchy. The view is then found in
 * the existing scene hierarchy: MG3020InteractionView for divide, and WordProblemInteractionView
 * for any other value.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class WordProblemInteractionInstaller : BaseInteractionInstaller<WordProblemInteractionData>
    {
        // Inject this as we don't want to create a custom code path just to get one value out of the data
        [Inject] private EquationOperator equationOperator;
        public override void InstallBindings()
        {
            // The base bindings run first, and baseData is read on the next line.
            base.InstallBindings();
            Debug.Log((baseData as WordProblemInteractionData).FirstInstructionId);
            // An operator other than plus, minus or divide binds no controller here, but it still
            // reaches the WordProblemInteractionView binding below.
            switch (equationOperator)
            {
                case EquationOperator.plus:
                    // WhenInjectedInto on the base controller type also matches its subclass
                    // MG3000InteractionController.
                    Container.BindInstance(equationOperator).WhenInjectedInto<WordProblemInteractionController>();
                    // NonLazy creates the controller when the container installs, not when it is
                    // first requested.
                    Container.Bind<MG3000InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
                    break;

                case EquationOperator.minus:
                    Container.BindInstance(equationOperator).WhenInjectedInto<WordProblemInteractionController>();
                    Container.Bind<MG3010InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
                    break;

                case EquationOperator.divide:
                    Container.BindInstance(equationOperator).WhenInjectedInto<MG3020InteractionController>();
                    Container.Bind<MG3020InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
                    break;
            }

            if (equationOperator == EquationOperator.divide)
            {
                Container.Bind<MG3020InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            }
            else Container.Bind<WordProblemInteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
