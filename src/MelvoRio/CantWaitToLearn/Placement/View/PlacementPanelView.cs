/*
 * Drives the placement panel: the user picks a grade from a fixed row of grade buttons, then a
 * building from buttons generated for that grade, and confirms with OK. Populate stores the view
 * data, sets the title and intent text, resets the grade selection to index 0, loads the
 * programme's non-demo grades and rebuilds the building buttons. OK writes GradeNumber and
 * BuildingNumber into the view data and awaits the confirmation panel. It then reports the
 * one-based grade and the building's BuildingId through OnPlacementConfirmed, or raises
 * OnPlacementCancelled on cancel or abort; the back button raises OnPlacementCancelled directly.
 */
using System;
using System.Collections.Generic;
using Polyglot;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Placement.Model;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Placement.View
{
    public class PlacementPanelView : MonoBehaviour
    {
        [Inject] private GradeDataProvider gradeDataProvider;
        [Inject] private LocalizationProvider localizationProvider;

        [SerializeField] private LocalizedTextMeshProUGUI titleText;
        [SerializeField] private LocalizedTextMeshProUGUI descriptionText;
        [SerializeField] private List<SelectableButtonWithText> gradeButtons;
        [SerializeField] private Button backButton;
        [SerializeField] private Button okButton;
        [SerializeField] private GameObject blockingLoader;
        [SerializeField] private RectTransform placementButtonParent;
        [SerializeField] private PlacementButton placementButtonPrefab;
        [SerializeField] private RectTransform currentGradeContainerRect;
        [SerializeField] private LocalizedTextMeshProUGUI currentGradeText;
        [SerializeField] private PlacementPanelConfirmationView placementPanelConfirmationView;
        
        /// <summary>
        /// Raised by the back button and by a cancelled or aborted confirmation.
        /// </summary>
        public Action OnPlacementCancelled;
        /// <summary>
        /// Receives the one-based grade number and the selected building's BuildingId.
        /// </summary>
        public Action<int, string> OnPlacementConfirmed;

        /// <summary>
        /// Zero-based indexes into currentProgrammeGrades and into that grade's Buildings; -1 until
        /// the first selection is made.
        /// </summary>
        private int currentlySelectedGrade = -1;
        private int currentlySelectedPlacement = -1;

        private List<SelectableButtonWithText> placementButtons;
        private List<Grade> currentProgrammeGrades;
        private PlacementViewData placementViewData;

        private void Start()
        {
            InitGradeButtons();

            backButton.OnClickAsObservable()
                      .Subscribe(_ => { OnPlacementCancelled?.Invoke(); })
                      .AddTo(this);
        }

        public void Populate(Programme.Model.Programme programme, PlacementViewData placementViewData, bool show)
        {
            this.placementViewData = placementViewData;
            if (show)
            {
                titleText.SetParameters(programme.Label);

                descriptionText.Key = placementViewData.IntentLocalizationKey;
                descriptionText.SetParameters(placementViewData.IntentLocalizationParameters);
                
                SelectGradeButton(0); // Select default grade on panel show.

                currentProgrammeGrades = gradeDataProvider.GetGradesOfProgramme(programme).NonDemoGrades;

                // Must come after the grade index is reset and the grade list is loaded, since it
                // reads both; the rebuilt buttons then default to building index 0.
                LoadPlacementButtonsForCurrentGrade();
            }
        }

        private void DestroyAllPlacementButtons()
        {
            // The old button objects are destroyed and the list is emptied before
            // LoadPlacementButtonsForCurrentGrade builds a new list.
            foreach(Transform child in placementButtonParent)
            {
                Destroy(child.gameObject);
            }            
            placementButtons?.Clear();
        }

        public void ShowLoader(bool show)
        {
            blockingLoader.SetActive(show);
        }

        private void InitGradeButtons()
        {
            for (int i = 0; i < gradeButtons.Count; i++)
            {
                // Copies the loop index so each click handler keeps its own button index instead
                // of reading the shared loop variable after the loop ends.
                int buttonIndex = i;
                SelectableButtonWithText gradeButton = gradeButtons[i];
                
                gradeButton.OnPointerClickAsObservable().Subscribe(x => { OnGradeButtonClicked(buttonIndex); }).AddTo(this);
                LocalizedTextMeshProUGUI localizedText = gradeButton.GetComponentInChildren<LocalizedTextMeshProUGUI>();
                if (localizedText != null) localizedText.SetParameters(buttonIndex + 1); // Sets "1 - 5" grade number on button.
            }

            SelectGradeButton(0); // Select default grade on entering the panel.

            okButton.onClick.AddListener(OnOkButtonClicked);
        }

        private void InitPlacementButtons()
        {
            for (int i = 0; i < placementButtons.Count; i++)
            {
                int buttonIndex = i;
                placementButtons[i].OnPointerClickAsObservable().Subscribe(x => { OnPlacementButtonClicked(buttonIndex); }).AddTo(this);
            }

            SelectPlacementButton(0); // Select default Placement on entering the panel.
        }

        private void LoadPlacementButtonsForCurrentGrade()
        {
            DestroyAllPlacementButtons();
            placementButtons = new List<SelectableButtonWithText>();

            Grade grade = currentProgrammeGrades[currentlySelectedGrade];

            // Each building in the chosen grade gets one button. Its labels are the description
            // keys of the building's non-assessment lessons, and Init receives one-based numbers,
            // so grade index 1 and building index 0 pass 2 and 1.
            for (int i = 0, count = grade.Buildings.Count; i < count; i++)
            {
                List<string> lessonLabels = new List<string>();
                for (int j = 0, count2 = grade.Buildings[i].Lessons.Count; j < count2; j++)
                {
                    if(!grade.Buildings[i].Lessons[j].IsAssessment)
                        lessonLabels.Add(grade.Buildings[i].Lessons[j].DescriptionLocalizationKey);
                }

                PlacementButton placementButton = Instantiate(placementButtonPrefab, placementButtonParent);
                placementButton.Init(currentlySelectedGrade + 1, i + 1, lessonLabels);
                // The list holds each new button's SelectableButtonWithText in building order, so
                // a list index equals the building index used by AskForConfirmationAndPlace.
                placementButtons.Add(placementButton.GetComponent<SelectableButtonWithText>());
            }

            InitPlacementButtons();
        }

        private void OnPlacementButtonClicked(int index)
        {
            SelectPlacementButton(index);
        }

        private void OnGradeButtonClicked(int index)
        {
            SelectGradeButton(index);
            LoadPlacementButtonsForCurrentGrade();
        }

        private void SelectGradeButton(int index)
        {
            currentlySelectedGrade = index;

            for (int i = 0; i < gradeButtons.Count; i++)
                gradeButtons[i].SetSelected(index == i);
        }

        private void SelectPlacementButton(int index)
        {
            currentlySelectedPlacement = index;

            for (int i = 0; i < placementButtons.Count; i++)
                placementButtons[i].SetSelected(index == i);

            // Shows the one-based pair, so indexes 0 and 2 display grade 1, building 3.
            currentGradeText.SetParameters(currentlySelectedGrade + 1, currentlySelectedPlacement + 1);
        }

        private void OnOkButtonClicked()
        {
            AskForConfirmationAndPlace().Forget();
        }

        private async UniTask AskForConfirmationAndPlace()
        {
            // Reads the selection into locals before awaiting, so the reported grade and building
            // are the ones chosen when OK was pressed.
            var selectedBuilding = currentProgrammeGrades[currentlySelectedGrade].Buildings[currentlySelectedPlacement];
            int selectedGradeNumber = currentlySelectedGrade + 1;

            placementViewData.GradeNumber = currentlySelectedGrade + 1;
            // The building number is its position in its own Grade's Buildings list plus one; a
            // building at index 2 gives 3.
            placementViewData.BuildingNumber = selectedBuilding.Grade.Buildings.IndexOf(selectedBuilding) + 1;
            
            var confirmationTask = placementPanelConfirmationView.PromptConfirmation(placementViewData);
            var confirmationResult = await confirmationTask;
            switch (confirmationResult.State)
            {
                case PlacementConfirmationResult.ResultState.Confirmed:
                    OnPlacementConfirmed?.Invoke(selectedGradeNumber, selectedBuilding.BuildingId);
                    break;
                case PlacementConfirmationResult.ResultState.Cancelled:
                // An abort caused by a newer prompt is handled like a cancel, so the superseded
                // request also raises OnPlacementCancelled.
                case PlacementConfirmationResult.ResultState.Aborted:
                    OnPlacementCancelled?.Invoke();
                    break;
            }
        }
    }
}
