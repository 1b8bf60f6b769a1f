/*
 * Builds one grade-selection panel per programme from a list of remote content statuses. Each
 * panel is cloned from a hidden template, and a cloned separator goes between consecutive panels.
 * The confirm button is shown only while at least one panel has a grade selected, and this is
 * rechecked whenever any panel reports a selection change. On confirm, the button is emitted on
 * OnGradeSelectionConfirmed right away if the quick-play flag is set or no selected grade needs
 * downloading. Otherwise a download confirmation runs first for the grades that still need
 * content, and the emit happens only if that download finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using IEnumerableExtensions;
using Syvovo.ScreenTransition;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class AccountCreationGradeSelectionView : MonoBehaviour
    {
        /// <summary>
        /// Kept inactive and cloned under its own parent for each programme; the template itself is
        /// never added to gradeSelectionViews, so ClearGradesForProgrammes never destroys it.
        /// </summary>
        [SerializeField]
        private ProgrammeGradeSelectionView gradeSelectionTemplate;
        [SerializeField]
        private GameObject gradeSelectionSeparatorTemplate;
        [SerializeField] 
        private ButtonView confirmButton;
        
        [Inject]
        private readonly IRemoteContentService remoteContentService;
        [Inject]
        private readonly LaunchDownloadableContentCommand.Factory launchDownloadContentFactory;
        [Inject(Id = LoaderInstances.GlobalLoader)]
        private readonly FadeLoaderView globalLoaderView;
        [Inject]
        private readonly FeatureFlags featureFlags;
        
        /// <summary>
        /// The live clones, kept so they can be destroyed on reinitialisation and queried for
        /// selections; separators are tracked apart only for the same cleanup.
        /// </summary>
        private readonly List<ProgrammeGradeSelectionView> gradeSelectionViews = new List<ProgrammeGradeSelectionView>();
        private readonly List<GameObject> gradeSelectionSeparators = new List<GameObject>();

        private readonly Subject<ButtonView> onGradeSelectionConfirmed = new Subject<ButtonView>();
        
        private IEnumerable<IProgrammeRemoteContentStatus> programmeStatuses = new List<IProgrammeRemoteContentStatus>();

        public IObservable<ButtonView> OnGradeSelectionConfirmed => onGradeSelectionConfirmed;

        /// <summary>
        /// Templates and the confirm button start inactive, so nothing is visible until clones are
        /// created and a grade is picked; the listener added here is removed again in OnDestroy.
        /// </summary>
        private void Awake() {
            gradeSelectionTemplate.gameObject.SetActive(false);
            gradeSelectionSeparatorTemplate.gameObject.SetActive(false);
            confirmButton.gameObject.SetActive(false);
            confirmButton.Button.onClick.AddListener(HandleConfirmationButton);
        }

        private void OnDestroy() {
            confirmButton.Button.onClick.RemoveListener(HandleConfirmationButton);
        }

        /// <summary>
        /// Clearing first makes repeated calls replace the panels rather than append to them. For
        /// example, three statuses give panel, separator, panel, separator, panel: two separators,
        /// because index 0 gets none.
        /// </summary>
        public void InitializeGradesForProgrammes(IEnumerable<IProgrammeRemoteContentStatus> programmeStatuses) {
            ClearGradesForProgrammes();
            
            foreach (var (programmeStatus, index) in programmeStatuses.WithIndex()) {
                if (index != 0) {
                    CreateGradeSelectionSeperator(gradeSelectionSeparatorTemplate);
                }
                CreateGradeSelectionForProgramme(gradeSelectionTemplate, programmeStatus);
            }

            this.programmeStatuses = programmeStatuses;
        }   
        
        /// <summary>
        /// Only panels with a selection contribute, each keyed by its programme; Dictionary.Add
        /// throws ArgumentException if two panels carry the same Programme.
        /// </summary>
        public Dictionary<Programme.Model.Programme, string> GetSelectedGradeIdByProgramme() {
            Dictionary<Programme.Model.Programme, string> selectedGradeByProgramme = new Dictionary<Programme.Model.Programme, string>();
            
            foreach (var gradeSelection in gradeSelectionViews) {
                if (gradeSelection.HasGradeSelected) {
                    var programme = gradeSelection.ProgrammeContentStatus.Programme;
                    // The grade id comes from the chunk behind the panel's selected toggle.
                    var gradeId = gradeSelection.SelectedGradeToggle.ChunkStatus.Chunk.GradeId;
                    selectedGradeByProgramme.Add(programme, gradeId);
                }
            }
            
            return selectedGradeByProgramme;
        }

        /// <summary>
        /// Instantiate with false keeps the template's local transform under the shared parent. The
        /// callback lets the panel ask the remote content service whether a grade of this programme
        /// needs downloading. The subscription refreshes the confirm button on every selection
        /// change.
        /// </summary>
        private ProgrammeGradeSelectionView CreateGradeSelectionForProgramme(ProgrammeGradeSelectionView template, IProgrammeRemoteContentStatus programmeStatus) {
            var programmeSelectionInstance = Instantiate(template, template.transform.parent, false);
            programmeSelectionInstance.Populate(programmeStatus, gradeId => remoteContentService.GradeNeedsDownload(programmeStatus.Programme, gradeId));
            programmeSelectionInstance.name = "selection-view-" + programmeStatus.Programme.Id;
            programmeSelectionInstance.gameObject.SetActive(true);
            
            programmeSelectionInstance.OnSelectedGradeUpdated.Subscribe(HandleSelectedGradeChanged);
            
            gradeSelectionViews.Add(programmeSelectionInstance);
            return programmeSelectionInstance;
        }

        /// <summary>
        /// The quick-play flag skips the download check entirely; otherwise the prompt runs without
        /// being awaited by the click handler.
        /// </summary>
        private void HandleConfirmationButton() {
            if (featureFlags.EnableQuickPlay || !DownloadIsNeeded())
            {
                onGradeSelectionConfirmed.OnNext(confirmButton);
            }
            else
            {
                PromptContentDownloadConfirmation().Forget();
            }
        }

        private void HandleSelectedGradeChanged(ProgrammeGradeSelectionView programmeGradeSelectionView) {
            UpdateConfirmButton();
        }

        /// <summary>
        /// With three panels of which one has a grade selected, Any is true and the button is
        /// shown.
        /// </summary>
        private void UpdateConfirmButton() {
            bool hasGradeSelected = gradeSelectionViews.Any(gradeSelectionView => gradeSelectionView.HasGradeSelected);
            confirmButton.gameObject.SetActive(hasGradeSelected);
        }

        private GameObject CreateGradeSelectionSeperator(GameObject template) {
            var separatorInstance = Instantiate(template, template.transform.parent, false);
            separatorInstance.SetActive(true);
            gradeSelectionSeparators.Add(separatorInstance);
            return separatorInstance;
        }

        /// <summary>
        /// Unity's Destroy takes effect later in the frame, but both lists are emptied at once, so
        /// newly created clones are never mixed with the old ones.
        /// </summary>
        private void ClearGradesForProgrammes() {
            foreach (var gradeSelectionView in gradeSelectionViews) {
                Destroy(gradeSelectionView.gameObject);
            }
            gradeSelectionViews.Clear();
            
            foreach (var gradeSelectionSeparator in gradeSelectionSeparators) {
                Destroy(gradeSelectionSeparator);
            }
            gradeSelectionSeparators.Clear();
        }

        /// <summary>
        /// Returns true at the first panel whose selected grade needs a download; panels without a
        /// selection are ignored.
        /// </summary>
        private bool DownloadIsNeeded() {
            foreach (var gradeSelection in gradeSelectionViews) {
                if (gradeSelection.HasGradeSelected && remoteContentService.GradeNeedsDownload(gradeSelection.ProgrammeContentStatus.Programme, gradeSelection.SelectedGradeToggle.ChunkStatus.Chunk.GradeId)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The selections are filtered to grades needing download, and each is wrapped in a
        /// one-element list keyed by programme. For example, A with g1 needing download and B with
        /// g2 already present give {A: [g1]}.
        /// </summary>
        private async UniTask PromptContentDownloadConfirmation() {
            var selectedGradeIdByProgramme = GetSelectedGradeIdByProgramme();
            var downloadsByProgramme = selectedGradeIdByProgramme
                .Where(kvp => remoteContentService.GradeNeedsDownload(kvp.Key, kvp.Value))
                .ToDictionary(kvp => kvp.Key, kvp => new List<string> { kvp.Value });
            
            var result = await launchDownloadContentFactory.Create().ExecuteDownloadConfirmationForGrades(true, downloadsByProgramme);
            
            // Only a finished download refreshes the toggles and continues the flow; any other
            // result state emits nothing and leaves the panels for another try.
            if (result.State == DownloadContentResult.ResultState.DownloadFinished) {
                UpdateDownloadStatusOfGradeToggles();
                // Flow is ready to continue.
                onGradeSelectionConfirmed.OnNext(confirmButton);
            }
            
            // Reached for every result state once the confirmation returns, so the global loader
            // is hidden whether or not the flow continued.
            await globalLoaderView.HideAsync();
        }

        /// <summary>
        /// Each panel re-reads its toggles' download state so newly downloaded grades no longer
        /// show as needing download.
        /// </summary>
        private void UpdateDownloadStatusOfGradeToggles() {
            foreach (var gradeSelectionView in gradeSelectionViews) {
                gradeSelectionView.UpdateDownloadStatusOfGradeToggles();
            }
        }
    }
}
