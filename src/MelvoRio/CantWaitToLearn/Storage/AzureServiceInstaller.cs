/*
 * Registers the Azure container storage service as a non-lazy singleton, then binds the settings
 * for the current app stage. The stage name is formatted into a Resources path; if an asset loads
 * from it, that asset is bound, otherwise a new settings instance with its default field values is
 * bound, so the settings interface is always bound. The injected appStage must be set before
 * InstallBindings runs.
 */
namespace MelvoRio.CantWaitToLearn.Storage
{
    using UnityEngine;
    using Zenject;
    using Syvovo.Stage;

    public class AzureServiceInstaller : MonoInstaller
    {

        /// <summary>
        /// The stage's enum name fills {0}; a stage named Dev gives
        /// "AzureContainerStorage/AzureContainerStorageSettings-Dev".
        /// </summary>
        protected const string SettingsPath = "AzureContainerStorage/AzureContainerStorageSettings-{0}";

        [Inject]
        protected AppStage appStage;

        public override void InstallBindings()
        {
            // Default implementation of an .NET Azure Blobstorage service.
            Container.BindInterfacesAndSelfTo<AzureContainerStorageService>().AsSingle().NonLazy();

            // Binding the settings
            string settingsResourcesPath = this.GetSettingsResourcesPath(this.appStage.Stage);
            if (Resources.Load<AzureContainerStorageSettings>(settingsResourcesPath) == null)
            {
                Debug.Log(
                    string.Format("[{0}] AzureContainerStorageSettings ScriptableObject NOT found for env '{1}' - Using default (or injected) values instead.",
                        nameof(AzureServiceInstaller), this.appStage.Stage)
                );
            }
            else
            {
                Debug.Log(
                    string.Format("[{0}] AzureContainerStorageSettings ScriptableObject found for env '{1}'",
                        nameof(AzureServiceInstaller), this.appStage.Stage)
                );
            }
            // When nothing exists at the path, Resources.Load returns null and the ?? falls back
            // to a runtime instance that is never saved as an asset.
            AzureContainerStorageSettings settings = Resources.Load<AzureContainerStorageSettings>(settingsResourcesPath)
                                                       ?? ScriptableObject.CreateInstance<AzureContainerStorageSettings>();
            Container.BindInstance<IAzureContainerStorageSettings>(settings);
        }

        protected string GetSettingsResourcesPath(AppStage.Environment stage)
        {
            return string.Format(SettingsPath, stage.ToString());
        }
    }
}
