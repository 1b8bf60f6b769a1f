/*
 * Registers the app-wide objects with the Zenject container when the installer runs. Values from
 * the static stage, demo and version getters become singleton instances. Every other entry is a
 * singleton created on first resolve, except the NonLazy ones, which the container builds as soon
 * as installation finishes. Some are fresh components on new GameObjects or come from prefabs, so
 * they live in the scene rather than as plain objects. The method also switches off BestHTTP
 * response caching globally.
 */
using UnityEngine;
using Zenject;
using Syvovo.ScreenTransition;
using Syvovo.Stage;
using Syvovo.Version;
using Syvovo.Demo;
using MelvoRio.CantWaitToLearn.BuildVersion;
using MelvoRio.CantWaitToLearn.Localization;
using RSG;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.ErrorHandler;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Video;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.Placement.Controller;
using MelvoRio.CantWaitToLearn.Utils;
using BestHTTP;

namespace MelvoRio.CantWaitToLearn.App
{
	public class AppBoilerplateInstaller : MonoInstaller
	{
		/// <summary>
		/// Prefab instantiated once for the global loader; it needs a FadeLoaderView component,
		/// since the loader binding below pulls that type from it.
		/// </summary>
		[SerializeField] protected LoaderView appLoaderViewPrefab;
		[SerializeField] protected AvatarImageProvider avatarImageProviderPrefab;

		public override void InstallBindings()
		{
			// The container hands out whatever object the getter returned at install time.
			Container.BindInstance(AppStage.GetAppStage()).AsSingle();
			Container.BindInstance(DemoMode.GetDemoMode()).AsSingle();
			Container.BindInstance(AppVersion.GetAppVersion()).AsSingle();

			Container.Bind<BuildVersionService>().AsSingle();

			// ScriptableObject configs
			Container.BindInterfacesAndSelfTo<LocalizationProvider>().AsSingle();

			// Services/Utilities
			Container.Bind<IPromiseTimer>().To<GlobalPromisetimer>().FromNewComponentOnNewGameObject().AsSingle();

			// Binding interfaces and self lets the same single instance be injected by its
			// concrete type or by any interface it implements.
			Container.BindInterfacesAndSelfTo<ErrorHandlerService>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			// Resolvable as IInitializable, so Zenject calls its Initialize after the container is
			// built; NonLazy makes sure it is created even if nothing injects it.
			Container.BindInterfacesAndSelfTo<AppScreenService>().AsSingle().NonLazy();

			// scriptable objects
			Container.BindInterfacesAndSelfTo<MelvoRio.CantWaitToLearn.Content.PersistentContentService>().AsSingle();
			Container.BindInterfacesAndSelfTo<MelvoRio.CantWaitToLearn.Interactions.EntryDataProvider>().AsSingle().NonLazy();
			Container.Bind<MelvoRio.CantWaitToLearn.Overworld.OverworldConfigProvider>().AsSingle();
			Container.Bind<IScoreService>().To<ScoreService>().AsSingle();

			Container.BindInterfacesAndSelfTo<RewardProvider>().AsSingle();
			Container.Bind<VideoProvider>().AsSingle();
			Container.BindInterfacesAndSelfTo<ExerciseConfigProvider>().AsSingle().NonLazy();

			Container.BindInterfacesAndSelfTo<MajorUpgradesImageProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<MinorUpgradesImageProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<GradeBackgroundsImageProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<CharactersImageProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<CachedImageProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<InteractionAudioHelper>().AsSingle().NonLazy();

			Container.BindInterfacesAndSelfTo<SpritesheetProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<GamesPerBuildingImageProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<InteractionItemProvider>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<MelvoRio.CantWaitToLearn.Upgrades.UpgradeInfoProvider>().AsSingle();

			Container.BindInterfacesAndSelfTo<MelvoRio.CantWaitToLearn.Audio.CharacterAudioIds>().AsSingle();

			// Services
			Container.BindInterfacesAndSelfTo<GoogleClassroomPlacementService>().AsSingle();

			// Commands
			Container.BindFactory<ProcessPlacementsCommand, ProcessPlacementsCommand.Factory>().AsSingle();

			// Prefabs
			Container.Bind<AvatarImageProvider>().FromComponentInNewPrefab(avatarImageProviderPrefab).AsSingle().NonLazy();

			// Loaders
			Container.Bind<FadeLoaderView>().WithId(LoaderInstances.GlobalLoader).FromComponentInNewPrefab(appLoaderViewPrefab).AsSingle().NonLazy();
			// Shares the FadeLoaderView instance under the same id instead of creating a second
			// loader; this depends on the binding above keeping that id.
			Container.Bind<LoaderView>().WithId(LoaderInstances.GlobalLoader).To<FadeLoaderView>().FromResolve(LoaderInstances.GlobalLoader);

			// Data
			Container.Bind<GlobalData>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

			//Debug/DevTools
			Container.Bind<LocalDebugContent.LocalDebugContentConfig>().AsSingle().NonLazy();

			//no caching, as by default there is no versioning
			BestHTTP.HTTPManager.IsCachingDisabled = true;
		}
	}
}
