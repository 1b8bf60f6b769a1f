using UnityEngine;
using MelvoRio.CantWaitToLearn.LocalDebugContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    /// <summary>
    /// CWTL scene installer for binding content downloading and migration services.
    /// 
    /// The reason why the service is scene-bound is to avoid the complexity of managing the download state
    /// between the multiple injection scopes we have when going from menu to experience.
    /// Since downloading content anywhere is valid, this choice gives simplicity at the cost of downloading interruptions caused by leaving the scene.
    /// 
    /// To learn more about scene-bound Zenject installers, read the docs above.
    /// https://github.com/modesttree/Zenject/blob/master/Documentation/ComponentPages/SceneBindings.md
    /// </summary>
    public class RemoteContentInstaller : MonoInstaller
    {
        /// <summary>
        /// Path under a Resources folder, without extension, from which the host settings asset is
        /// loaded.
        /// </summary>
        public const string RemoteContentSettingsResourcesPath = "RemoteContent/RemoteContentSettings";
        
        [Inject] private readonly LocalDebugContentConfig localDebugContentConfig;
        
        /// <summary>
        /// Each branch binds a content service and a cache migrator with their interfaces, so
        /// consumers injecting the interfaces work unchanged in either mode.
        /// </summary>
        public override void InstallBindings()
        {
            Container.Bind<RemoteContentHostConfig>()
                .FromResource(RemoteContentSettingsResourcesPath)
                .AsSingle();

            // Decided once at install time; switching modes needs the scene to be installed again.
            if (localDebugContentConfig.IsEnabled)
            {
                Container.BindInterfacesAndSelfTo<LocalDebugContentService>().AsSingle();
                Container.BindInterfacesAndSelfTo<LocalDebugContentCacheMigrator>().AsSingle();
            }
            else
            {
                Container.BindInterfacesAndSelfTo<RemoteContentService>().AsSingle();
                Container.BindInterfacesAndSelfTo<ContentCacheMigrator>().AsSingle();
            }
        }
    }
}
