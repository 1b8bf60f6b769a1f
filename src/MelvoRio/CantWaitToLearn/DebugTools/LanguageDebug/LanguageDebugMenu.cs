/*
 * Debug menu panel that switches the app language from a dropdown. Each time the panel is enabled,
 * the dropdown is rebuilt from the localization provider's available languages and set to the
 * active one without raising a change; choosing an option maps its index back into that same list
 * and applies that language.
 */
using System.Linq;
using Polyglot;
using Syvovo.DebugMenu;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;
using Observable = UniRx.Observable;

namespace MelvoRio.CantWaitToLearn.DebugTools.LanguageDebug
{
    public class LanguageDebugMenu : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected TMP_Dropdown languageSelectDropdown;
        
        [Inject]
        protected Localization.LocalizationProvider localizationProvider;
        [Inject]
        protected DebugMenuManager debugMenuManager;

        /// <summary>
        /// Kept from the last refresh so that dropdown option indices match list positions when
        /// OnSelectLanguageChanged looks them up.
        /// </summary>
        protected System.Collections.Generic.IList<Language> availableLanguages;
        
        
        protected void Start()
        {
            debugMenuManager.AddDebugPanel(this);
            // TakeUntilDestroy ends the subscription when this panel is destroyed.
            languageSelectDropdown.onValueChanged.AsObservable().TakeUntilDestroy(this).Subscribe(OnSelectLanguageChanged);
        }

        protected void OnEnable()
        {
            UpdateLanguages();
        }

        public override void Initialize()
        {
        }
        
        
        protected void UpdateLanguages()
        {
            var activeLanguage = localizationProvider.GetCurrentLanguage();
            availableLanguages = localizationProvider.GetAvailableLanguages();

            languageSelectDropdown.options = availableLanguages.Select(language => new TMP_Dropdown.OptionData(language.ToString())).ToList();

            // If the active language is not in the list, IndexOf gives -1.
            var index = availableLanguages.IndexOf(activeLanguage);
            languageSelectDropdown.SetValueWithoutNotify(index);
        }

        protected void OnSelectLanguageChanged(int optionIndex)
        {
            // An index outside the list yields the default Language value rather than an
            // exception.
            var selectedLanguage = availableLanguages.ElementAtOrDefault(optionIndex);
            localizationProvider.SetCurrentLanguage(selectedLanguage);
        }
    }
}
