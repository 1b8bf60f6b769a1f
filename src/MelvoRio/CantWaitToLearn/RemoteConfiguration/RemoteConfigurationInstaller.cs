/*
 * Registers the remote-configuration services in the Zenject container for the app's current
 * stage. InstallBindings runs four steps in order. It binds IRemoteConfigKeys from a
 * stage-specific Resources asset, or from a newly created default. It then binds the stage's
 * RemoteAppConfigSettings asset, then one configuration controller chosen by the local debug flag,
 * and finally the provider. Both injected fields are read during InstallBindings, so they must be
 * injected before it runs.
 */
using Zenject;
using Syvovo.Stage;
using UnityEngine;
using MelvoRio.CantWaitToLearn.LocalDebugContent;
using MelvoRio.CantWaitToLearn.RemoteConfiguration.Model;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
	public class RemoteConfigurationInstaller : MonoInstaller
	{
		[Inject] protected AppStage appStage;
		[Inject] protected LocalDebugContentConfig localDebugContentConfig;

		protected const string RemoteConfigKeysPath = "RemoteConfigKeys/RemoteConfigKeys-{0}";

		public override void InstallBindings()
		{
			InitializeRemoteConfigKeysConfig();
			Container.BindInstance(GetRemoteAppConfigSettings()).AsSingle();
			// Only one controller is bound. When local debug content is enabled, the local
			// controller takes the place of the remote one, and either one is bound as a single
			// instance under its interfaces and its own type.
			if (localDebugContentConfig.IsEnabled)
			{
				Container.BindInterfacesAndSelfTo<LocalDebugConfigurationController>().AsSingle();
			}
			else
			{
				Container.BindInterfacesAndSelfTo<RemoteConfigurationController>().AsSingle();
			}
			
			Container.Bind<RemoteConfigurationProvider>().ToSelf().AsSingle();
		}
		
		protected RemoteAppConfigSettings GetRemoteAppConfigSettings()
		{
			var resourcePath = "RemoteConfig/RemoteConfigSettings-"+appStage.Stage;
			var settings = Resources.Load<RemoteAppConfigSettings>(resourcePath);
			// A missing settings asset is only logged; the method still returns null, and
			// InstallBindings binds that result.
			if (settings == null) {
				Debug.LogError($"[{this.GetType().Name}] Cannot RemoteAppConfigSettings in Resources: "+resourcePath);
			}
			return settings;
		}
		
		private void InitializeRemoteConfigKeysConfig()
		{
			var resourcePath = GetRemoteConfigKeysResourcesPath(appStage.Stage);
			if (Resources.Load<RemoteConfigKeys>(resourcePath) == null)
			{
				Debug.Log($"[{this.GetType().Name}] RemoteConfigKeys ScriptableObject NOT found for env '{appStage.Stage}' - Using default (or injected) values instead.");
			}
			else
			{
				Debug.Log($"[{this.GetType().Name}] RemoteConfigKeys ScriptableObject found for env '{appStage.Stage}'");				
			}
			// If the stage has no asset, a fresh RemoteConfigKeys with its default values is
			// created, so IRemoteConfigKeys is bound in both cases.
			var defaultRemoteConfigKeys = Resources.Load<RemoteConfigKeys>(resourcePath) ?? ScriptableObject.CreateInstance<RemoteConfigKeys>();
			Container.BindInstance<IRemoteConfigKeys>(defaultRemoteConfigKeys);
		}

		private string GetRemoteConfigKeysResourcesPath(AppStage.Environment stage)
		{
			// For a stage named X, the path becomes "RemoteConfigKeys/RemoteConfigKeys-X".
			return string.Format(RemoteConfigKeysPath, stage.ToString());
		}
	}
}
