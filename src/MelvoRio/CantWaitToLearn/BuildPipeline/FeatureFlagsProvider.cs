/*
 * Finds the FeatureFlags asset for the current app stage in Resources. It first tries an asset
 * specific to both stage and platform, then a stage-only asset, and finally falls back to a fresh
 * instance holding the field defaults. Loading happens once, in the constructor, so Resolve hands
 * back the same object on every call. Static helpers build both the Resources load paths and the
 * on-disk asset paths from the same templates, which keeps the two naming schemes in step.
 */
using Cdm.Config.Utils;
using Syvovo.Stage;
using Syvovo.Utils;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.BuildPipeline
{
    public class FeatureFlagsProvider : ScriptableObject
    {
        /// <summary>
        /// Resources paths leave out the folder and the extension. For example, a stage X on
        /// Android gives FeatureFlags/FeatureFlags-X-Android.
        /// </summary>
        private const string ConfigResourcesPathTemplate = "FeatureFlags/FeatureFlags-{0}";
        private const string PlatformSpecificConfigResourcesPathTemplate = "FeatureFlags/FeatureFlags-{0}-{1}";
        
        /// <summary>
        /// Interpolation inserts the template verbatim, so the {0} and {1} placeholders survive and
        /// are filled later by string.Format. For stage X this gives
        /// Resources/FeatureFlags/FeatureFlags-X.asset.
        /// </summary>
        private static string ConfigFileLocationTemplate => $"Resources/{ConfigResourcesPathTemplate}.asset";
        private static string PlatformSpecificConfigFileLocationTemplate => $"Resources/{PlatformSpecificConfigResourcesPathTemplate}.asset";
        
        private readonly AppStage appStage;
        private readonly FeatureFlags config;

        public FeatureFlagsProvider()
        {
            // Must come before Load, because both load paths are built from appStage.Stage.
            appStage = AppStage.GetAppStage();
            // config has no value yet at this point, so Load runs exactly once for each provider.
            config ??= Load();
        }

        public FeatureFlags Resolve()
        {
            return config;
        }

        private FeatureFlags Load()
        {
            // The platform-specific asset wins. The stage-only asset is tried only when the
            // platform lookup returns null.
            var result = LoadPlatformSpecificScriptableObject() ?? LoadEnvironmentScriptableObject();
            if(result == null)
            {
                Debug.Log($"[{GetType().Name}] FeatureFlags ScriptableObject NOT found for env '{appStage.Stage}' - Using hardcoded values instead.");
                // Created in code, so every flag takes its field initializer.
                result = ScriptableObject.CreateInstance<FeatureFlags>();
            }
            else
            {
                Debug.Log($"[{GetType().Name}] FeatureFlags ScriptableObject found for env '{appStage.Stage}'");
            }
            
            return result;
        }

        private FeatureFlags LoadPlatformSpecificScriptableObject()
        {
            var path = GetConfigResourcesPath(appStage.Stage, Application.platform);
            return Resources.Load<FeatureFlags>(path);
        }
        
        private FeatureFlags LoadEnvironmentScriptableObject()
        {
            var path = GetConfigResourcesPath(appStage.Stage);
            return Resources.Load<FeatureFlags>(path);
        }
        
        public static string GetConfigResourcesPath(AppStage.Environment stage)
        {
            return string.Format(ConfigResourcesPathTemplate, stage.ToString());
        }

        public static string GetConfigResourcesPath(AppStage.Environment stage, RuntimePlatform platform)
        {
            // Uses the RuntimePlatform enum name, while GetConfigFilePath takes a free-form
            // platform name. Both must be spelled the same for a saved file to be found at run
            // time.
            return string.Format(PlatformSpecificConfigResourcesPathTemplate, stage.ToString(), platform.ToString());
        }

        public static string GetConfigFilePath(AppStage.Environment stage)
        {
            return string.Format(ConfigFileLocationTemplate, stage.ToString());
        }

        public static string GetConfigFilePath(AppStage.Environment stage, string platformName)
        {
            return string.Format(PlatformSpecificConfigFileLocationTemplate, stage.ToString(), platformName);
        }

        public static string GetFeatureFlagAssetPath(AppStage.Environment stage)
        {
            // Called before resolving so the settings are set up even when this is the first use
            // of that library.
            SyvovoLibHelper.EnsureSettingsInitialized();
            return SyvovoLibHelper.ResolveLocalSettingsPath(GetConfigFilePath(stage));
        }

        public static string GetPlatformSpecificFeatureFlagAssetPath(AppStage.Environment stage, string platformName)
        {
            SyvovoLibHelper.EnsureSettingsInitialized();
            return SyvovoLibHelper.ResolveLocalSettingsPath(GetConfigFilePath(stage, platformName));
        }
    }
}
