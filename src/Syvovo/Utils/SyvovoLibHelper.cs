/*
 * Builds paths under a fixed, relative settings root that holds a Project folder and a Local
 * folder, and can create that layout on disk. EnsureSettingsInitialized does nothing once the root
 * exists. Otherwise it creates both folders with an empty .gitkeep in each, a .gitignore that
 * ignores the Local contents except its .gitkeep, and a README.
 */
using System.IO;
using UnityEngine;

namespace Syvovo.Utils
{
    public static class SyvovoLibHelper
    {
        // Settings path config
        const string SettingsPath = "Assets/SyvovoSettings";
        const string LocalSettingsPath = "Local";
        const string ProjectSettingsPath = "Project";

        /// <summary>
        /// Resolves the path for a local setting directory
        /// </summary>
        public static string ResolveLocalSettingsPath(string subpath)
        {
            // Nesting the two Combine calls yields "Assets/SyvovoSettings/Local/<subpath>" using
            // the platform's separator.
            return Path.Combine(Path.Combine(SettingsPath, LocalSettingsPath), subpath);
        }

        /// <summary>
        /// Resolves the path for a project setting directory
        /// </summary>
        public static string ResolveProjectSettingsPath(string subpath)
        {
            // As with Path.Combine in general, a rooted subpath replaces the whole prefix.
            return Path.Combine(Path.Combine(SettingsPath, ProjectSettingsPath), subpath);
        }

        internal static void EnsureSettingsInitialized()
        {
            // Only the root is checked, so a root that lacks its subfolders is left as it is.
            if (Directory.Exists(SettingsPath))
                return;

            // CreateDirectory also creates the missing root as an intermediate folder.
            Directory.CreateDirectory(Path.Combine(SettingsPath, ProjectSettingsPath));
            Directory.CreateDirectory(Path.Combine(SettingsPath, LocalSettingsPath));
            // File.Create returns an open stream; Dispose closes it so the empty file is not left
            // open.
            File.Create(Path.Combine(Path.Combine(SettingsPath, ProjectSettingsPath), ".gitkeep")).Dispose();
            File.Create(Path.Combine(Path.Combine(SettingsPath, LocalSettingsPath), ".gitkeep")).Dispose();

            using (StreamWriter sw = File.CreateText(Path.Combine(SettingsPath, ".gitignore")))
            {
                // Git resolves these patterns relative to this .gitignore, so they match only the
                // Local folder under the settings root.
                sw.WriteLine($"{LocalSettingsPath}/*");
                sw.WriteLine($"!{LocalSettingsPath}/.gitkeep");
                sw.Close();
            }

            using (StreamWriter sw = File.CreateText(Path.Combine(SettingsPath, "README.txt")))
            {
                sw.WriteLine($"This folder contains all Syvovo Library related Settings.\nThe folder '{LocalSettingsPath}' is ignored from the version control as it contains Local settings only.");
                sw.Close();
            }
        }
    }
}
