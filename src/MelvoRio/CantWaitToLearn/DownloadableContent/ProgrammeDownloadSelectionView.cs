/*
 * Shows one programme's grades as toggles for choosing what to download. Populate rebuilds the
 * toggles from the programme's chunk statuses and asks the caller's callback whether each grade
 * still needs downloading. Any later change to a toggle is re-emitted through OnToggleChanged
 * together with that toggle, so a listener can tell which grade changed.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Polyglot;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    /// <summary>
    /// The ProgrammeContainer manages the GradeToggles that make up a selection of grades that can be downloaded.
    /// Each Programme has a number of grades.
    /// </summary>
    public class ProgrammeDownloadSelectionView : MonoBehaviour
    {
        [SerializeField]
        private GradeToggle gradeToggleTemplate;
        [SerializeField]
        private LocalizedTextMeshProUGUI programmeTitle;

        private readonly Subject<GradeToggle> onToggleChanged = new Subject<GradeToggle>();
        public List<GradeToggle> GradeToggles { get; } = new List<GradeToggle>();
        public IObservable<GradeToggle> OnToggleChanged => this.onToggleChanged;
        public IProgrammeRemoteContentStatus ProgrammeContentStatus { get; private set; }

        protected void Awake()
        {
            // The template stays hidden and serves only as the source for clones.
            this.gradeToggleTemplate.gameObject.SetActive(false);
        }

        public void Populate(IProgrammeRemoteContentStatus programmeStatus,
            Func<string, MelvoRio.CantWaitToLearn.Programme.Model.Programme, bool> gradeIdInProgrammeNeedsDownload)
        {
            this.ProgrammeContentStatus = programmeStatus;
            this.programmeTitle.SetParameters(programmeStatus.Programme.Label);

            // Removes the toggles from a previous Populate, so repeated calls don't stack up rows.
            foreach (var grade in GradeToggles)
            {
                Destroy(grade.gameObject);
            }
            this.GradeToggles.Clear();

            foreach (var chunkStatus in programmeStatus.ChunkStatuses)
            {
                var gradeId = chunkStatus.Chunk.GradeId;
                var gradeNumber = Grades.Grade.NumberForId(gradeId);
                var gradeToggle = Instantiate(this.gradeToggleTemplate, this.gradeToggleTemplate.transform.parent, false);
                var needsDownload = gradeIdInProgrammeNeedsDownload(gradeId, programmeStatus.Programme);
                gradeToggle.Populate(chunkStatus);
                // A grade that is already available starts on and locked, while one that needs
                // downloading starts off and clickable. The download icon starts hidden in both
                // cases.
                gradeToggle.ToggleOn(!needsDownload, needsDownload, false);
                // Clones of the hidden template start inactive, so each one is activated here.
                gradeToggle.gameObject.SetActive(true);

                gradeToggle.OnValueChanged
                    .AsObservable()
                    .Subscribe((_) =>
                    {
                        this.onToggleChanged.OnNext(gradeToggle);
                    })
                    .AddTo(this);

                this.GradeToggles.Add(gradeToggle);
            }
        }
    }
}
