/*
 * Registers the book interaction after the base bindings: the view is found in the scene hierarchy
 * even when inactive, the controller gets a new GameObject, both are created at install time, and
 * two media providers are bound as singletons with their interfaces.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{
	public class RMGBookInteractionInstaller : BaseInteractionInstaller<RMGBookInteractionData>
	{
		public override void InstallBindings()
		{
			base.InstallBindings();

			Container.Bind<RMGBookInteractionView>().FromComponentInHierarchy(includeInactive: true).AsSingle().NonLazy();
			Container.Bind<RMGBookInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<BooksMediaProvider>().AsSingle();
			Container.BindInterfacesAndSelfTo<WordsPhonicsLettersMediaProvider>().AsSingle();
		}
	}
}
