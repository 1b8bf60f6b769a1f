using System;
using UnityEngine;
using Syvovo.Utils;

namespace Syvovo.Version
{
    /// <summary>
    ///     Class AppVersion.
    /// </summary>
    /// <seealso cref="UnityEngine.ScriptableObject" />
    public class AppVersion : ScriptableObject
    {
        /// <summary>
        ///     The application version resources path
        /// </summary>
        private const string AppVersionResourcesPath = "AppVersion";
        /// <summary>
        ///     The application version asset path
        /// </summary>
        private const string AppVersionAssetPath = "Resources/AppVersion.asset";
        /// <summary>
        ///     The minor version
        /// </summary>
        [SerializeField] 
        private int _minorVersion = 1;

        /// <summary>
        ///     The build
        /// </summary>
        [SerializeField] 
        private string _build = "0";
        /// <summary>
        ///     The major version
        /// </summary>
        [Header("App Version Number")]
        [Header(" -- Do not change here until strictly necessary -- ")]
        [SerializeField]
        private int _majorVersion;
        /// <summary>
        ///     The release
        /// </summary>
        [SerializeField] 
        private int _release;


        /// <summary>
        ///     Initializes a new instance of the <see cref="AppVersion" /> class.
        /// </summary>
        public AppVersion()
        {
            // Field initializers run before this body, so a new instance starts at 0.0.0 with a
            // fresh build stamp; values saved in an asset are applied after construction.
            _majorVersion = 0;
            _minorVersion = 0;
            _release = 0;
            UpdateBuildNumber();
        }

        /// <summary>
        ///     Gets the application version asset path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetAppVersionAssetPath()
        {
            // Settings must be initialized before the path can be resolved against the project
            // settings location.
            SyvovoLibHelper.EnsureSettingsInitialized();
            return SyvovoLibHelper.ResolveProjectSettingsPath(AppVersionAssetPath);
        }

        /// <summary>
        ///     Gets the application version.
        /// </summary>
        /// <returns>AppVersion.</returns>
        public static AppVersion GetAppVersion() => Resources.Load(AppVersionResourcesPath, typeof(AppVersion)) as AppVersion;

        /// <summary>
        ///     Gets the version string.
        /// </summary>
        /// <param name="withBuildNumber">if set to <c>true</c> [with build number].</param>
        /// <returns>System.String.</returns>
        public string GetVersionString(bool withBuildNumber = false) => string.Format("{0}.{1}.{2}" + (withBuildNumber ? ".{3}" : ""), _majorVersion, _minorVersion, _release, _build);

        /// <summary>
        ///     Compares to.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>System.Int32.</returns>
        public int CompareTo(string version)
        {
            // Only major.minor.release is compared; the build stamp is ignored. A malformed string
            // throws. A missing part counts as lower, so 1.2.0 against "1.2" gives a positive
            // result.
            var self_version = new System.Version(GetVersionString());
            var check_version = new System.Version(version);
            return self_version.CompareTo(check_version);
        }

        /// <summary>
        ///     Sets the version.
        /// </summary>
        /// <param name="major">The major.</param>
        /// <param name="minor">The minor.</param>
        /// <param name="release">The release.</param>
        public void SetVersion(int major, int minor, int release)
        {
            _majorVersion = major;
            _minorVersion = minor;
            _release = release;
            // Any version change restamps the build, so the stamp records when the number last
            // changed.
            UpdateBuildNumber();
        }

        /// <summary>
        ///     Increments the major.
        /// </summary>
        public void IncrementMajor()
        {
            // Lower parts reset, so 1.4.2 becomes 2.0.0.
            SetVersion(_majorVersion + 1, 0, 0);
        }

        /// <summary>
        ///     Increments the minor.
        /// </summary>
        public void IncrementMinor()
        {
            // Release resets, so 1.4.2 becomes 1.5.0.
            SetVersion(_majorVersion, _minorVersion + 1, 0);
        }

        /// <summary>
        ///     Increments the release.
        /// </summary>
        public void IncrementRelease()
        {
            SetVersion(_majorVersion, _minorVersion, _release + 1);
        }

        /// <summary>
        ///     Updates the build number.
        /// </summary>
        private void UpdateBuildNumber()
        {
            var now = DateTime.UtcNow;
            // The UTC stamp has the form yyyyMMddHHmmss: 14 digits with zero-padded fields, so
            // later stamps also sort later as strings.
            _build = $"{now.Year}{now.Month:D2}{now.Day:D2}{now.Hour:D2}{now.Minute:D2}{now.Second:D2}";
        }
    }
}
