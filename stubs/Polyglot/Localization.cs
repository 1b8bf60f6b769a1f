// Stand-in for Polyglot (Polyglot.Localization): keys -> one text per language, the selected language, lookups and redraw events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Polyglot
{
    /// <summary>
    /// This is a plain object built on first use, whereas Polyglot's Localization is a
    /// ScriptableObject asset whose settings come from the project. Here the texts, supported
    /// languages and selection start empty or English and are filled only through
    /// LocalizationImporter.
    /// </summary>
    public class Localization
    {
        private static Localization instance;

        private readonly Dictionary<string, Dictionary<Language, string>> texts = new Dictionary<string, Dictionary<Language, string>>();
        private readonly List<Language> supportedLanguages = new List<Language>();
        private readonly List<ILocalize> listeners = new List<ILocalize>();
        private Language selectedLanguage = Language.English;

        static Localization()
        {
            EngineLoop.Resetting += () => instance = null;
        }

        public static Localization Instance => instance ??= new Localization();

        /// <summary>The languages that imported sheets hold (in enum order); English until a sheet is loaded.</summary>
        public List<Language> SupportedLanguages
        {
            get
            {
                if (supportedLanguages.Count == 0)
                {
                    return new List<Language> { Language.English };
                }
                return supportedLanguages;
            }
        }

        public Language SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                if (selectedLanguage == value)
                {
                    return;
                }
                selectedLanguage = value;
                InvokeOnLocalize();
            }
        }

        public void AddOnLocalizeEvent(ILocalize localize)
        {
            listeners.Remove(localize);
            listeners.Add(localize);
            localize.OnLocalize();
        }

        public void RemoveOnLocalizeEvent(ILocalize localize)
        {
            listeners.Remove(localize);
        }

        public void InvokeOnLocalize()
        {
            foreach (ILocalize listener in listeners.ToArray())
            {
                listener.OnLocalize();
            }
        }

        public static string Get(string key)
        {
            return Get(key, Instance.SelectedLanguage);
        }

        /// <summary>The text in that language; English when that cell is empty; the key itself when the key is unknown.</summary>
        public static string Get(string key, Language language)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            if (!Instance.texts.TryGetValue(key, out Dictionary<Language, string> row))
            {
                return key;
            }
            if (row.TryGetValue(language, out string text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }
            // English is the fixed fallback here, where Polyglot uses the fallback language set on
            // its asset.
            if (row.TryGetValue(Language.English, out string english) && !string.IsNullOrEmpty(english))
            {
                return english;
            }
            return string.Empty;
        }

        public static string GetFormat(string key, params object[] arguments)
        {
            string format = Get(key);
            if (arguments == null || arguments.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, arguments);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        internal void SetText(string key, Language language, string text)
        {
            if (!texts.TryGetValue(key, out Dictionary<Language, string> row))
            {
                row = new Dictionary<Language, string>();
                texts[key] = row;
            }
            row[language] = text;
        }

        internal void MarkSupported(Language language)
        {
            if (supportedLanguages.Contains(language))
            {
                return;
            }
            supportedLanguages.Add(language);
            supportedLanguages.Sort();
        }
    }
}
