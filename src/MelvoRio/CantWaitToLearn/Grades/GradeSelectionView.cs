/*
 * Builds one grade picker per programme by cloning a hidden template, with a cloned separator
 * between neighbours. The confirm button stays visible only while at least one picker has a grade
 * chosen. InitializeGradesForProgrammes destroys the old clones before building new ones. Each
 * picker's selection change re-checks the button, and a click pushes a value to
 * OnGradeSelectionConfirmed. GetSelectedGradeIdByProgramme then reads the chosen grade id from
 * each picker that has one.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UniRx;

using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.RemoteContent;

using System.Collections.Generic;
using IEnumerableExtensions;

namespace MelvoRio.CantWaitToLearn.Grades
{
    public class GradeSelectionView : MonoBehaviour
    {
        [SerializeField] private ProgrammeGradeSelectionView gradeSelectionTemplate = null;
        [SerializeField] private GameObject gradeSelectionSeparatorTemplate = null;
        [SerializeField] private ButtonView confirmButton = null;

        public IObservable<bool> OnGradeSelectionConfirmed => onGradeSelectionConfirmed;

        private readonly List<ProgrammeGradeSelectionView> gradeSelectionViews = new List<ProgrammeGradeSelectionView>();
        private readonly List<GameObject> gradeSelectionSeparators = new List<GameObject>();
        private readonly Subject<bool> onGradeSelectionConfirmed = new Subject<bool>();

        /// <summary>
        /// Templates stay inactive so that only clones show. The button starts hidden until a
        /// selection exists, and AddTo ties the click subscription to this object's lifetime.
        /// </summary>
        private void Awake()
        {
            gradeSelectionTemplate.gameObject.SetActive(false);
            gradeSelectionSeparatorTemplate.gameObject.SetActive(false);
            confirmButton.gameObject.SetActive(false);

            confirmButton.Button.OnClickAsObservable()
                .Subscribe(_ => HandleConfirmationButton())
                .AddTo(this);
        }

        public void Show() => gameObject.SetActive(true);

        public void Hide() => gameObject.SetActive(false);

        public void InitializeGradesForProgrammes(IEnumerable<IProgrammeRemoteContentStatus> programmeStatuses, IRemoteContentService remoteContentService)
        {
            ClearGradesForProgrammes();

            // A separator goes before every programme but the first, so three programmes give two
            // separators.
            foreach ((IProgrammeRemoteContentStatus programmeStatus,int index) in programmeStatuses.WithIndex())
            {
                if (index != 0)
                    CreateGradeSelectionSeperator(gradeSelectionSeparatorTemplate);

                CreateGradeSelectionForProgramme(gradeSelectionTemplate, programmeStatus,
                    (gradeId) => remoteContentService.GradeNeedsDownload(programmeStatus.Programme, gradeId));
            }

            UpdateConfirmButton();
        }

        /// <summary>
        /// Programmes with no grade picked are left out. ToDictionary throws if two pickers share
        /// the same status object.
        /// </summary>
        public Dictionary<IProgrammeRemoteContentStatus, string> GetSelectedGradeIdByProgramme()
        {
            return gradeSelectionViews
                .Where(view => view.HasGradeSelected)
                .ToDictionary(view => view.ProgrammeContentStatus,
                    view => view.SelectedGradeToggle.ChunkStatus.Chunk.GradeId);
        }

        //--------------------------------------------------------------
        // Private
        //--------------------------------------------------------------

        private ProgrammeGradeSelectionView CreateGradeSelectionForProgramme(ProgrammeGradeSelectionView template,
            IProgrammeRemoteContentStatus programmeStatus,
            Func<string, bool> gradeNeedsDownload)
        {
            // Cloned under the template's parent with worldPositionStays false, so the clone takes
            // local layout values. It is activated explicitly because the template is inactive.
            ProgrammeGradeSelectionView gradeSelection =
                Instantiate(template, template.transform.parent, false);

            gradeSelection.Populate(programmeStatus,gradeNeedsDownload);

            gradeSelection.gameObject.name = "selection-view-" + programmeStatus.Programme.Id;
            gradeSelection.gameObject.SetActive(true);

            // Any selection change re-evaluates the confirm button across all pickers.
            gradeSelection.OnSelectedGradeUpdated.Subscribe(HandleSelectedGradeChanged);

            gradeSelectionViews.Add(gradeSelection);

            return gradeSelection;
        }

        private void HandleConfirmationButton()
        {
            onGradeSelectionConfirmed.OnNext(confirmButton);
        }

        private void HandleSelectedGradeChanged(ProgrammeGradeSelectionView programmeGradeSelectionView)
        {
            UpdateConfirmButton();
        }

        private void UpdateConfirmButton()
        {
            bool selectionPerformed = gradeSelectionViews.Any(gradeSelectionView =>
                gradeSelectionView.HasGradeSelected);

            confirmButton.gameObject.SetActive(selectionPerformed);
        }

        private GameObject CreateGradeSelectionSeperator(GameObject template)
        {
            GameObject seperator = Instantiate(template, template.transform.parent, false);
            seperator.SetActive(true);

            gradeSelectionSeparators.Add(seperator);

            return seperator;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, but the lists are cleared at once, so old
        /// clones never count in later selection checks.
        /// </summary>
        private void ClearGradesForProgrammes()
        {
            foreach (ProgrammeGradeSelectionView gradeSelectionView in gradeSelectionViews)
            {
                Destroy(gradeSelectionView.gameObject);
            }

            gradeSelectionViews.Clear();

            foreach (GameObject gradeSelectionSeparator in gradeSelectionSeparators)
            {
                Destroy(gradeSelectionSeparator);
            }

            gradeSelectionSeparators.Clear();
        }

    }
}
