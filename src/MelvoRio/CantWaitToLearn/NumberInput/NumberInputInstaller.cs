/*
 * Adds the number-input bindings on top of the base installer: a controller on a new GameObject
 * and the view found in the scene, both created at install time because of NonLazy.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    public class NumberInputInstaller : BaseInteractionInstaller<NumberInputData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<NumberInputController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<NumberInputView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }

}
