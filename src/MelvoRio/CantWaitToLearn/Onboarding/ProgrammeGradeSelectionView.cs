/*
 * Builds one toggle per chunk of a programme from a hidden template and keeps at most one toggle
 * selected. Each toggle's change is funnelled through an internal subject to HandleToggleChanged,
 * which turns the others off and publishes this view on OnSelectedGradeUpdated. Populate must run
 * before UpdateDownloadStatusOfGradeToggles or any toggle change, since all of them call the
 * gradeNeedsDownload callback it stores to decide each grade id's download icon.
 */
using System;
using System.Collections.Generic;
using Polyglot;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.RemoteContent;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class ProgrammeGradeSelectionView : MonoBehaviour
    {
        [SerializeField] private GradeToggle gradeToggleTemplate;
        [SerializeField] private LocalizedTextMeshProUGUI programmeTitleTextField;
        public List<GradeToggle> GradeToggles { get; } = new List<GradeToggle>();
        public IProgrammeRemoteContentStatus ProgrammeContentStatus { get; private set; }
        public GradeToggle SelectedGradeToggle { get; private set; }
        public bool HasGradeSelected => SelectedGradeToggle != null;
        public IObservable<ProgrammeGradeSelectionView> OnSelectedGradeUpdated => onSelectedGradeUpdated;

        private readonly Subject<ProgrammeGradeSelectionView> onSelectedGradeUpdated = new Subject<ProgrammeGradeSelectionView>();
        private readonly Subject<GradeToggle> onToggleChanged = new Subject<GradeToggle>();
        private IDisposable onToggleChangedSubscription;
        private Func<string, bool> gradeNeedsDownload;

        private void Awake()
        {
            // The template stays hidden; only its clones are shown.
            gradeToggleTemplate.gameObject.SetActive(false);
            // Single subscription for every toggle's change, disposed in OnDestroy.
            onToggleChangedSubscription = onToggleChanged.Subscribe(HandleToggleChanged);
        }

        private void OnDestroy()
        {
            onToggleChangedSubscription.Dispose();
            onToggleChangedSubscription = null;
        }

        public void Populate(IProgrammeRemoteContentStatus programmeStatus, Func<string, bool> gradeNeedsDownload)
        {
            ProgrammeContentStatus = programmeStatus;
            this.gradeNeedsDownload = gradeNeedsDownload;
            programmeTitleTextField.SetParameters(new object[]{programmeStatus.Programme.Label});

            // Old toggles are destroyed before new ones are built, so a repeat Populate replaces
            // the list rather than appending to it.
            ClearGradeToggles();
            
            foreach (IChunkStatus chunkStatus in programmeStatus.ChunkStatuses)
            {
                CreateGradeToggleFromTemplate(gradeToggleTemplate, chunkStatus);
            }

            // A repopulate clears any prior selection and announces the change only when one
            // existed.
            if (SelectedGradeToggle != null)
            {
                SelectedGradeToggle = null;
                onSelectedGradeUpdated.OnNext(this);
            }
        }
        
        public void UpdateDownloadStatusOfGradeToggles()
        {
            foreach (var gradeToggle in GradeToggles)
            {
                gradeToggle.ShowDownloadIcon(gradeNeedsDownload(gradeToggle.ChunkStatus.Chunk.GradeId));
            }
        }
        
        private void HandleToggleChanged(GradeToggle changedGradeToggle)
        {
            // A toggle turning off leaves no grade selected.
            if (changedGradeToggle.IsOff)
            {
                SelectedGradeToggle = null;
                onSelectedGradeUpdated.OnNext(this);
                return;
            }

            // The assignment follows the deselection, so any off events the others raise while
            // being turned off cannot leave the selection empty.
            DeselectAllGradeTogglesExcept(changedGradeToggle);
            SelectedGradeToggle = changedGradeToggle;
            onSelectedGradeUpdated.OnNext(this);
        }

        private void DeselectAllGradeTogglesExcept(GradeToggle except)
        {
            foreach (GradeToggle t in GradeToggles)
            {
                if (t == except) continue;
                // Turns each other toggle off, passing whether its grade needs downloading.
                t.ToggleOn(false, true, gradeNeedsDownload(t.ChunkStatus.Chunk.GradeId));
            }
        }

        private void ClearGradeToggles()
        {
            foreach (GradeToggle t in GradeToggles)
            {
                Destroy(t.gameObject);
            }

            GradeToggles.Clear();
        }

        private GradeToggle CreateGradeToggleFromTemplate(GradeToggle template, IChunkStatus chunkStatus)
        {
            // Clone sits under the template's parent and keeps its local transform values.
            GradeToggle gradeToggle = Instantiate(template, template.transform.parent, false);
            gradeToggle.Populate(chunkStatus);
            gradeToggle.ShowDownloadIcon(gradeNeedsDownload(chunkStatus.Chunk.GradeId));
            gradeToggle.gameObject.SetActive(true);
            // The closure captures this clone so the subject learns which toggle changed; AddTo
            // ties the subscription to this view's lifetime.
            gradeToggle.OnValueChanged.AsObservable().Subscribe(_ => { onToggleChanged.OnNext(gradeToggle); })
                .AddTo(this);
            GradeToggles.Add(gradeToggle);
            return gradeToggle;
        }
    }
}
