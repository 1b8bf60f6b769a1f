/*
 * Saves, loads and looks up localization sheets through the Polyglot library. Sheets are written
 * as files under a localization folder that follows the local debug switch.
 * LoadPersistedAppLocalization later imports every CSV found there into Polyglot, after which
 * GetText and the language accessors read from the Polyglot instance. Verbose logging is tied to
 * demo mode.
 */
using System.IO;
using MelvoRio.CantWaitToLearn.Content;
using Syvovo.Demo;
using Zenject;
using MelvoRio.CantWaitToLearn.LocalDebugContent;
using MelvoRio.CantWaitToLearn.FileSystem.Util;

namespace MelvoRio.CantWaitToLearn.Localization
{

    public class LocalizationProvider : IInitializable
    {
               
        [Inject] protected PersistentContentService persistentContentService = null;
        [Inject] protected DemoMode demoMode = null;
        [Inject] protected LocalDebugContentConfig localDebugContentConfig = null;

        public const string AppLocalizationFileName = "app-localization.csv";

        /// <summary>
        /// This is worked out on each access. With local debug content enabled it points at
        /// &lt;LocalDebugContentPath&gt;/localization, otherwise at
        /// &lt;PersistentContentService.CachePath&gt;/localization, so writes and reads always use
        /// the same folder.
        /// </summary>
        public string AppLocalizationDirectory => Path.Combine(localDebugContentConfig.IsEnabled ? LocalDebugContentConfig.LocalDebugContentPath : PersistentContentService.CachePath, "localization");

        protected bool IsVerbose => demoMode.IsDemo;

        protected Polyglot.Localization LocalizationInstance => Polyglot.Localization.Instance;

        /// <summary>
        /// Empty: being bound as IInitializable triggers no startup work, and sheets are loaded
        /// only when LoadPersistedAppLocalization is called.
        /// </summary>
        public void Initialize()
        {
        }

        public string PersistAppLocalization(string text)
        {
            return PersistLocalization(text, AppLocalizationFileName);
        }

        public string PersistLocalization(string text, string fileNameWithExtension)
        {
            if (IsVerbose){
                UnityEngine.Debug.Log($"[LocalizationProvider] PersistLocalization: {fileNameWithExtension}");
            }
            
            // Missing folders are created before writing. An existing file of the same name is
            // overwritten, and the full path is returned to the caller.
            string path = Path.Combine(AppLocalizationDirectory, fileNameWithExtension);
            FileSystemUtils.EnsureDirectoryToFilePathExists(path);
            File.WriteAllText(path, text);
            return path;
        }

        public void LoadPersistedAppLocalization()
        {
            if (!Directory.Exists(AppLocalizationDirectory))
            {
                UnityEngine.Debug.Log($"[{GetType().Name}] No persisted app localization at '{AppLocalizationDirectory}'");
                return;
            }

            // Get all .csv files in Directory
            var files = Directory.GetFiles(AppLocalizationDirectory, "*.csv");

            if(IsVerbose){
                UnityEngine.Debug.Log($"[{GetType().Name}] Localisation sheets to load:\n" + string.Join("\n", files));
            }

            foreach (string localizationSheetPath in files)
            {
                // The text is read through the PersistentContentService rather than File, then
                // handed to Polyglot as CSV text.
                string localizationLocalizationCsv =  persistentContentService.ReadAllText(localizationSheetPath);
                
                if(IsVerbose){
                    UnityEngine.Debug.Log($"[{GetType().Name}] Imported localisation sheet from: '" + localizationSheetPath + "'");
                }
                
                LoadLocalization(localizationLocalizationCsv);
            }
        }

        public void LoadLocalization(string text)
        {
            Polyglot.LocalizationImporter.ImportTextFile(text, Polyglot.GoogleDriveDownloadFormat.CSV);
        }

        public string GetText(string tag)
        {
            return Polyglot.Localization.Get(tag);
        }

        public string GetText(string tag, Polyglot.Language language)
        {
            return Polyglot.Localization.Get(tag, language);
        }

        public string GetTextFormat(string tag, params object[] arguments)
        {
            return Polyglot.Localization.GetFormat(tag, arguments);
        }

        public void AddTexToAllLanguages(string tag, string text){
            Polyglot.LocalizationImporter.AddToAllLanguages(tag, text);
        }

        public System.Collections.Generic.IList<Polyglot.Language> GetAvailableLanguages()
        {
            return LocalizationInstance.SupportedLanguages;
        }

        public Polyglot.Language GetCurrentLanguage()
        {
            return LocalizationInstance.SelectedLanguage;
        }

        public void SetCurrentLanguage(Polyglot.Language language){
            // This changes the language on the shared Polyglot instance, so it affects every later
            // GetText call that takes no language argument.
            LocalizationInstance.SelectedLanguage = language;
        }
    }

}
