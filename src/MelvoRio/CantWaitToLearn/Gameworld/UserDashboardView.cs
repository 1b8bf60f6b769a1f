/*
 * Drives a user's dashboard screen: name, avatar, time played, grade progress, competencies,
 * consent toggle and a download confirmation panel. Button clicks are turned into calls on the
 * injected controller. Start wires the programme, grade, avatar and back buttons, then asks the
 * controller to subscribe to the consent toggle. Grade clicks are not handled here. They are
 * published on OnButtonChangeGradePressRX together with the account currently being edited in the
 * accounts panel. Competency rows are pooled under one parent: existing children are reused by
 * position, and new ones are instantiated only when the list grows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using IEnumerableExtensions;
using JetBrains.Annotations;
using Polyglot;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;
using SRF;
using TMPro;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class UserDashboardView : MonoBehaviour
    {
        [Inject] private LocalizationProvider localizationProvider;
        [Inject] private UserDashboardController userDashboardController;
        [Inject] private AccountsPanelView caregiverPanelView;
        [Inject] private ProgrammeLibrary programmeLibrary;

        [SerializeField] TextMeshProUGUI nameText;

        [SerializeField] LocalizedTextMeshProUGUI gradeLabel;
        [SerializeField] GradeButton[] gradeButtons;
        [SerializeField] Color selectedColour;
        [SerializeField] Color textDefaultColour;
        [SerializeField] Sprite selectedSprite;
        [SerializeField] Sprite deselectedSprite;

        [Header("Programme Buttons")]
        [SerializeField] Button mathButton;
        [SerializeField] Button readingButton;

        [Header("Grade Progress")]
        [SerializeField] Slider progressSlider;
        [SerializeField] TextMeshProUGUI progressText;
        [SerializeField] LocalizedTextMeshProUGUI progressTitleText;

        [Header("Time Played")]
        [SerializeField] TextMeshProUGUI timePlayedText;

        [Header("Consent Toggle")]
        [SerializeField] ToggleView consentToggle;
        [SerializeField] LocalizedTextMeshProUGUI toggleText;

        [Header("Competencies")]
        [SerializeField] CompetencyHelper competencyPrefab;
        [SerializeField] Transform competenciesContent;

        [Header("Download Panel")]
        [SerializeField] GameObject downloadConfirmationPanel;

        [Header("Avatar")]
        [SerializeField] private Button avatarEditButton;
        [SerializeField] private Image avatarImage;

        [Header("Back Buttons")]
        [SerializeField, Space(50)] Button profileBackButton;
        [SerializeField] Button downloadBackButton;

        [SerializeField] Button downloadStartButton;
        [SerializeField] LocalizedTextMeshProUGUI downloadInfoText;

        [Inject] FeatureFlags featureFlags = null;
        [Inject] AvatarImageProvider avatarImageProvider;

        /// <summary>
        /// Publishes (account, grade) pairs for grade button clicks. The grade is one-based, so the
        /// first entry of gradeButtons sends 1.
        /// </summary>
        public ISubject<(Guid AccountId, int Grade)> OnButtonChangeGradePressRX = new Subject<(Guid, int)>();

        public LocalizedTextMeshProUGUI GradeLabel => gradeLabel;
        public GradeButton[] GradeButtons => gradeButtons;
        public Color SelectedColour => selectedColour;
        public Color TextDefaultColour => textDefaultColour;
        public ToggleView ConsentToggle => consentToggle;
        public LocalizedTextMeshProUGUI ToggleText => toggleText;
        public Button ProfileBackButton  => profileBackButton;
        public Button DownloadBackButton  => downloadBackButton;
        public Button DownloadStartButton  => downloadStartButton;

        void Start()
        {
            InitProgrammeButtons();
            InitGradeButtons();

            userDashboardController.SubscribeToConsentToggle();

            profileBackButton.onClick.AddListener(ShowUserDashboard);
            // The avatar edit button is switched on here whatever its state in the scene.
            avatarEditButton.gameObject.SetActive(true);
        }
        
        void ShowUserDashboard()
        {
            userDashboardController.ShowUserDashboard(true);
        }
        
        void InitProgrammeButtons()
        {
            // AddTo(this) ties each subscription to this component, so they are disposed when it
            // is destroyed.
            avatarEditButton.OnPointerClickAsObservable()
                .Subscribe(_ =>
                {
                    userDashboardController.ShowAvatarSelection();
                }).AddTo(this);
            
            mathButton.OnPointerClickAsObservable()
                .Subscribe(_ =>
                {
                    // These id strings must match the ones compared in
                    // SelectProgrammeButtonBasedOnId, or the highlight will not follow the chosen
                    // programme. Forget drops the returned task, so the click handler does not
                    // wait for the switch.
                    var selectedProgramme = programmeLibrary.GetProgrammeById("ua-uk-math");
                    userDashboardController.SetViewingProgramme(selectedProgramme).Forget();
                }).AddTo(this);
            
            readingButton.OnPointerClickAsObservable()
                .Subscribe(_ =>
                {
                    var selectedProgramme = programmeLibrary.GetProgrammeById("ua-uk-reading");
                    userDashboardController.SetViewingProgramme(selectedProgramme).Forget();
                }).AddTo(this);
        }

        internal void SelectProgrammeButtonBasedOnId(string id)
        {
            // Both buttons are restyled on every call, so at most one is highlighted. An id
            // matching neither leaves both deselected.
            SelectButton(mathButton,        id == "ua-uk-math");
            SelectButton(readingButton,     id == "ua-uk-reading");
        }

        void SelectButton(Button button, bool selected)
        {
            if (selected)
            {
                button.GetComponent<Image>().color = selectedColour;
                button.GetComponent<Image>().sprite = selectedSprite;
                // Assumes the button's first child carries the label. A selected label turns
                // white; a deselected one uses textDefaultColour, the same colour as the
                // deselected background tint.
                button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
            }
            else
            {
                button.GetComponent<Image>().color = textDefaultColour;
                button.GetComponent<Image>().sprite = deselectedSprite;
                button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = textDefaultColour;
            }
        }

        void InitGradeButtons()
        {
            for (int i = 0; i < gradeButtons.Length; ++i)
            {
                // The loop variable is copied so that each click lambda captures its own grade.
                // Capturing i would give every button the value i holds when the loop ends.
                var newGrade = i + 1;

                gradeButtons[i].OnPointerClickAsObservable()
                    .Subscribe(x => OnButtonChangeGradePressRX.OnNext((caregiverPanelView.AccountToEdit, newGrade)))
                    .AddTo(this);
            }
        }

        public void UpdateAvatarById(string avatarId)
        {
            var newAvatar = avatarImageProvider.GetAvatarSpriteById(avatarId);
            avatarImage.sprite = newAvatar;
        }

        public void UpdateConsentToggleState(bool isInteractable)
        {
            consentToggle.toggle.interactable = isInteractable;
        }

        public void SetConsentToggle(bool value)
        {
            consentToggle.toggle.isOn = value;
        }

        public void SetGradeProgress(int grade, float value)
        {
            progressTitleText.SetParameters(grade);
            // DOKill stops any running slider tween so that rapid updates do not fight. The bar
            // then eases over 0.2 s while the text changes at once, e.g. 0.4567 shows "45.67%".
            progressSlider.DOKill();
            progressSlider.DOValue(value, 0.2f);
            progressText.text = (value * 100).ToString("F2") + "%";
        }

        public void SetTimePlayed(TimeSpan value)
        {
            // TotalHours is truncated and Minutes is the 0–59 part, so 1 day 2 h 5 min shows "26h
            // 5m".
            timePlayedText.text = $"{(int)value.TotalHours}h {value.Minutes}m";
        }

        public void SetName(string name)
        {
            nameText.text = name;
        }

        public void SetCompetencies(IEnumerable<string> competencyKeys)
        {
            // Select and Distinct run lazily, so the keys are localized only when the loop below
            // enumerates them.
            var uniqueCompetencies = GetUniqueLocalizations(competencyKeys);

            // Reset all of the competencies to be hidden
            foreach (Transform competency in competenciesContent.GetChildren())
            {
                competency.gameObject.SetActive(false);
            }

            if (uniqueCompetencies == null) return;

            // Force the update to re-create any missing entries
            foreach (var (competency, i) in uniqueCompetencies.WithIndex())
            {
                var helper = GetCompetencyView(i);
                helper.SetData(competency);
                helper.gameObject.SetActive(true);
            }
        }

        public void ShowDownloadConfirmation(bool show)
        {
            downloadConfirmationPanel.SetActive(show);
        }

        public void UpdateDownloadSize(long size)
        {
            // The byte count is passed as a plain number string, with no unit formatting here.
            downloadInfoText.SetParameters(size.ToString());
        }

        CompetencyHelper GetCompetencyView(int index)
        {
            // Indices are requested in order 0, 1, 2, …, so an instance created below becomes the
            // last child and lands exactly at the requested index.
            if (index < competenciesContent.childCount)
            {
                return competenciesContent.GetChild(index).GetComponent<CompetencyHelper>();
            }

            return Instantiate(competencyPrefab, competenciesContent);
        }

        // Get rid of any duplicate values and return our competency localizations
        IEnumerable<string> GetUniqueLocalizations(IEnumerable<string> keys)
        {
            // Distinct compares the localized text, not the keys, so two keys that translate to
            // the same string show as one row.
            return keys.Select(key => localizationProvider.GetText(key))
                // Used to hide duplications of an already existing competency
                .Distinct();
        }
    }
}
