using UnityEngine;
using Syvovo.Utils;

namespace Syvovo.Stage
{
    /// <seealso cref="UnityEngine.ScriptableObject" />
    public class AppStage : ScriptableObject
    {
        /// <summary>
        ///     Enum Environment
        /// </summary>
        public enum Environment
        {
            /// <summary>
            /// Unity stores enum fields as their integer value, so inserting or reordering members
            /// here changes the stage of existing assets. Add new members at the end.
            /// </summary>
            Development,
            Test,
            Acceptance,
            Production,
            /// <summary>
            /// Award has no Is shortcut property; check Stage directly for it.
            /// </summary>
            Award,
            QA
        }

        /// <summary>
        ///     The application stage asset path
        /// </summary>
        private const string AppStageAssetPath = "Resources/AppStage.asset";
        /// <summary>
        ///     The application stage resources path
        /// </summary>
        private const string AppStageResourcesPath = "AppStage";
        /// <summary>
        ///     The stage
        /// </summary>
        public Environment Stage;


        /// <summary>
        ///     Gets a value indicating whether this instance is development.
        /// </summary>
        /// <value><c>true</c> if this instance is development; otherwise, <c>false</c>.</value>
        public bool IsDevelopment => Stage == Environment.Development;
        /// <summary>
        ///     Gets a value indicating whether this instance is test.
        /// </summary>
        /// <value><c>true</c> if this instance is test; otherwise, <c>false</c>.</value>
        public bool IsTest => Stage == Environment.Test;
        /// <summary>
        ///     Gets a value indicating whether this instance is qa.
        /// </summary>
        /// <value><c>true</c> if this instance is qa; otherwise, <c>false</c>.</value>
        public bool IsQA => Stage == Environment.QA;
        /// <summary>
        ///     Gets a value indicating whether this instance is acceptance.
        /// </summary>
        /// <value><c>true</c> if this instance is acceptance; otherwise, <c>false</c>.</value>
        public bool IsAcceptance => Stage == Environment.Acceptance;
        /// <summary>
        ///     Gets a value indicating whether this instance is production.
        /// </summary>
        /// <value><c>true</c> if this instance is production; otherwise, <c>false</c>.</value>
        public bool IsProduction => Stage == Environment.Production;

        /// <summary>
        ///     Gets the application stage.
        /// </summary>
        /// <returns>AppStage.</returns>
        public static AppStage GetAppStage()
        {
            AppStage appInfo = Resources.Load<AppStage>(AppStageResourcesPath);

            if (appInfo == null)
            {
                appInfo = CreateInstance<AppStage>();
                // Without an asset in Resources, a new unsaved instance set to Development is
                // returned, so callers never get null.
                appInfo.Stage = Environment.Development;
            }

            return appInfo;
        }

        /// <summary>
        ///     Gets the RL stage configuration asset path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetStageConfigAssetPath()
        {
            SyvovoLibHelper.EnsureSettingsInitialized();
            // Unlike the version asset, the stage asset path resolves against local settings, once
            // settings are initialized.
            return SyvovoLibHelper.ResolveLocalSettingsPath(AppStageAssetPath);
        }
    }
}
