/*
 * Binds the KeypadView already in the hierarchy and creates a KeypadController on a new
 * GameObject, each as a single, eagerly created instance.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad {
	public class KeypadInstaller : MonoInstaller {
		[Inject] private BaseInteractionData interactionData;

		public override void InstallBindings() {
			Container.Bind<KeypadView>().FromComponentInHierarchy().AsSingle().NonLazy();
			Container.Bind<KeypadController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
		}
	}
}
