/*
 * Registers the reading gameworld's services in the scene container. Controllers are created as
 * new components on new GameObjects, views are taken from components already in the scene, and the
 * NonLazy bindings are built as the container starts.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Gameworld.Reading
{
	public class GameworldReadingInstaller : MonoInstaller
	{
		public override void InstallBindings()
		{
			Container.Bind<GameworldReadingController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			// These views must already exist in the scene hierarchy, because the controllers are
			// injected with them.
			Container.Bind<GameworldReadingView>().FromComponentInHierarchy().AsSingle().NonLazy();

			// Using the Programme Specific Major Upgrade View
			Container.Bind<MajorUpgradeReadingController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			Container.Bind<MajorUpgradeReadingView>().FromComponentInHierarchy().AsSingle().NonLazy();

			// No NonLazy here, so the config provider is created only when first injected.
			Container.Bind<CardRewardConfigProvider>().AsSingle();
			Container.Bind<InteractionAudioHelper>().AsSingle().NonLazy();

			// Makes ImageProvider resolvable both by its own type and through each interface it
			// implements.
			Container.BindInterfacesAndSelfTo<ImageProvider>().AsSingle();
		}
	}
}
