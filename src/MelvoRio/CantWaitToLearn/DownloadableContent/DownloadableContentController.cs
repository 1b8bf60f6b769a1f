/*
 * Runs the content download screen. Each of the four Open methods replaces the pending result with
 * a fresh completion source, builds per-programme content statuses, marks chunks for download and
 * shows a panel. Button handlers wired once in Start then drive the flow: confirm, cancel, back
 * from confirmation, or start the download. All of them act on the shared programmeStatuses,
 * completionSource and skipChooseContentPanel fields. StartDownload applies each programme's
 * marked chunks in turn and resolves the completion source that WaitForCompletion hands to
 * callers.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.AppSupport;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.Network.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;
using Syvovo.Events;
using Syvovo.ScreenTransition;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    public class DownloadableContentController : MonoBehaviour
    {
        [Inject] protected LocalizationProvider localizationProvider;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] private AppScreenService appScreenService;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;

        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private readonly ProgrammeLibrary programmeLibrary;

        [Inject] private DownloadableContentView view;

        [Inject] private DownloadModeModel downloadModeModel;

        [Inject] private readonly FeatureFlags featureFlags;

        /// <summary>
        /// Replaced by every Open method and read at click time by the button handlers, so it
        /// always reflects the flow opened last.
        /// </summary>
        private List<IProgrammeRemoteContentStatus> programmeStatuses;
        /// <summary>
        /// One source per opened flow; InitializeCompletionSource swaps it, and WaitForCompletion
        /// exposes whichever one is current.
        /// </summary>
        private UniTaskCompletionSource<DownloadContentResult> completionSource;
        /// <summary>
        /// Read only by the confirmation panel's cancel button: when true, cancel ends the flow;
        /// when false, it goes back to the choose panel.
        /// </summary>
        private bool skipChooseContentPanel;
        /// <summary>
        /// Only OpenDownloadSelection assigns this, so the other Open methods keep whatever value
        /// the last selection flow left.
        /// </summary>
        private bool canContinueWithoutDownloading;
        /// <summary>
        /// Created once per component and passed to the view each time a quick-play download
        /// finishes.
        /// </summary>
        private UniTaskCompletionSource<bool> minigameCompletionSource = new UniTaskCompletionSource<bool>();

        /// <summary>
        /// Subscriptions are made once here, so the button handlers outlive any single flow and use
        /// whatever state the latest Open call set.
        /// </summary>
        protected void Start()
        {
            Subscribe();
        }

        /// <summary>
        /// Shows every library programme with grade toggles; the user's toggles decide which chunks
        /// get marked for download.
        /// </summary>
        public async UniTask OpenDownloadSelection(bool canCancel, bool canContinueWithoutDownloading = false)
        {
            this.canContinueWithoutDownloading = canContinueWithoutDownloading;
            skipChooseContentPanel = false;
            InitializeCompletionSource();
            // The refresh must finish before InitializeProgrammeSelection, which reads the
            // statuses back from the service.
            await UpdateRemoteContentStatus();
            InitializeProgrammeSelection();

            view.Show();
            view.ShowCancelButton(canCancel);
            view.ShowCancelConfirmationButton(true);
            view.ShowPanel(view.ChooseContentPanel);
            // Size and confirm state are computed after the toggles exist, so the panel opens with
            // consistent values.
            UpdateDownloadSize();
            UpdateConfirmState();
        }

        /// <summary>
        /// Same as the selection flow, but turns on the toggles for the given grades before the
        /// panel is shown.
        /// </summary>
        public async UniTask OpenPreSelectedDownload(bool canCancel,
            Dictionary<Programme, List<string>> gradesToDownloadPerProgramme)
        {
            skipChooseContentPanel = false;
            InitializeCompletionSource();
            await UpdateRemoteContentStatus();
            InitializeProgrammeSelection();

            foreach (var kvp in gradesToDownloadPerProgramme)
            {
                var forceProgramme = kvp.Key;
                var gradeIds = kvp.Value;
                // Finds the selection view whose status belongs to the requested programme,
                // comparing programme references.
                var selectionView = view.DownloadSelectionViews.FirstOrDefault(selectionView => selectionView.ProgrammeContentStatus.Programme == forceProgramme);
                foreach (var gradeId in gradeIds)
                {
                    var toggle = selectionView.GradeToggles.FirstOrDefault(toggle => toggle.ChunkStatus.Chunk.GradeId == gradeId);
                    // A grade id with no matching toggle is skipped by the null-conditional call.
                    toggle?.ToggleOn(true);
                }
            }
            
            view.Show();
            view.ShowCancelButton(canCancel);
            view.ShowCancelConfirmationButton(true);
            view.ShowPanel(view.ChooseContentPanel);
            UpdateDownloadSize();
            UpdateConfirmState();
        }

        /// <summary>
        /// Skips the choose panel: chunks are marked directly from the dictionary and the
        /// confirmation panel opens straight away.
        /// </summary>
        public async UniTask OpenDownloadConfirmationForGrades(bool canCancel,
            Dictionary<Programme, List<string>> gradesToDownloadPerProgramme)
        {
            InitializeCompletionSource();
            await UpdateRemoteContentStatus();

            // Rebuilt after the refresh; programmes missing from the dictionary stay in the list
            // with no chunk marked.
            programmeStatuses = programmeLibrary.Programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p)).ToList();

            foreach (var programmeStatus in programmeStatuses)
            {
                if (gradesToDownloadPerProgramme.ContainsKey(programmeStatus.Programme))
                {
                    var gradesToDownload = gradesToDownloadPerProgramme[programmeStatus.Programme];
                    foreach (var chunkStatus in programmeStatus.ChunkStatuses)
                    {
                        var gradeId = chunkStatus.Chunk.GradeId;
                        if (!gradesToDownload.Contains(gradeId))
                            continue;

                        // Grades the service says need no download stay unmarked and add nothing
                        // to the download size.
                        if (!remoteContentService.GradeNeedsDownload(programmeStatus.Programme, gradeId))
                            continue;

                        UpdateChunk(programmeStatus, chunkStatus, IChunkStatus.ChunkAction.Download);
                    }
                }
            }

            // Makes cancel on the confirmation panel end the flow instead of returning to a choose
            // panel that was never set up. The selection flows reset this flag when they open.
            skipChooseContentPanel = true;

            view.Show();
            view.ShowCancelButton(canCancel);
            // Unlike the selection flows, back-out from this confirmation panel exists only when
            // the caller allows cancelling.
            view.ShowCancelConfirmationButton(canCancel);
            view.ShowPanel(view.DownloadConfirmationPanel);
            UpdateDownloadSize();
            UpdateConfirmState();
        }

        /// <summary>
        /// Re-marks every chunk already on the device for the given programmes, without refreshing
        /// remote status first. The method runs synchronously and returns a finished task.
        /// </summary>
        public UniTask OpenUpdate(bool canCancel, IEnumerable<Programme> programmesToUpdate)
        {
            InitializeCompletionSource();

            programmeStatuses = programmesToUpdate.Select(p =>
            {
                return remoteContentService.GetProgrammeContentStatus(p);
            }).ToList();

            foreach (var programmeStatus in programmeStatuses)
            {
                foreach (var chunkStatus in programmeStatus.ChunkStatuses)
                {
                    // Only chunks that are locally available are marked; grades not on the device
                    // are left as they are.
                    if(chunkStatus.IsLocallyAvailable)
                        UpdateChunk(programmeStatus, chunkStatus, IChunkStatus.ChunkAction.Download);
                }
            }

            view.Show();
            view.ShowCancelButton(canCancel);
            view.ShowCancelConfirmationButton(canCancel);
            view.ShowPanel(view.DownloadConfirmationPanel);
            UpdateDownloadSize();
            UpdateConfirmState();

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// If no flow has been opened yet, the caller gets an immediate Failed result instead of
        /// waiting forever.
        /// </summary>
        public UniTask<DownloadContentResult> WaitForCompletion()
        {
            if (completionSource != null)
                return completionSource.Task;

            return UniTask.FromResult(
                new DownloadContentResult(DownloadContentResult.ResultState.Failed));
        }

        /// <summary>
        /// Only hides the view; the completion source is not touched here.
        /// </summary>
        public UniTask Close()
        {
            view.Hide();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// A caller still awaiting the previous flow gets Aborted before the source is replaced, so
        /// that await does not hang.
        /// </summary>
        private void InitializeCompletionSource()
        {
            if (completionSource != null)
            {
                if (completionSource.Task.Status == UniTaskStatus.Pending)
                    completionSource.TrySetResult(new DownloadContentResult(DownloadContentResult.ResultState.Aborted));
            }

            completionSource = new UniTaskCompletionSource<DownloadContentResult>();
        }

        /// <summary>
        /// Builds statuses for all library programmes and lets the view create toggles. The view
        /// uses the service's GradeNeedsDownload as its predicate. Each toggle change then becomes
        /// a Download or None action through UpdateChunk.
        /// </summary>
        private void InitializeProgrammeSelection()
        {
            programmeStatuses = programmeLibrary.Programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p)).ToList();

            view.InitToggleStatusesForProgrammes(
                programmeStatuses,
                (gradeId, programme) => remoteContentService.GradeNeedsDownload(programme, gradeId)
            );

            foreach (var selectionView in view.DownloadSelectionViews)
            {
                foreach (var gradeToggle in selectionView.GradeToggles)
                {
                    // Subscriptions are bound to this component's lifetime, so each call adds
                    // handlers to the toggles the view currently holds.
                    gradeToggle.OnValueChanged
                        .Subscribe(isOn =>
                        {
                            gradeToggle.ShowDownloadIcon(isOn);
                            UpdateChunk(selectionView.ProgrammeContentStatus, gradeToggle.ChunkStatus,
                                isOn
                                    ? IChunkStatus.ChunkAction.Download
                                    : IChunkStatus.ChunkAction.None);
                        }).AddTo(this);
                }
            }
        }

        private async UniTask UpdateRemoteContentStatus()
        {
            // Refreshes the whole library, not just the programmes that will be shown.
            await remoteContentService.RefreshRemoteContentStatus(programmeLibrary.Programmes);
        }

        private void UpdateDownloadSize()
        {
            var downloadSizeBytes = programmeStatuses.Sum(status => status.GetTotalDownloadSizeBytes());
            // Divides by 1048576 (1024 × 1024) to get mebibytes; for example, 5,242,880 bytes
            // becomes 5.
            view.UpdateDownloadSize(downloadSizeBytes / 1048576);
        }

        private void UpdateConfirmState()
        {
            // The confirm button shows if anything is still to download, if any chunk is already
            // local or has an action set, or if the caller allows continuing without a download.
            // Example: no grade local, none toggled and the flag false, so the button is hidden.
            var showButton = programmeStatuses.Sum(programmeStatus => programmeStatus.GetTotalDownloadSizeBytes()) > 0
                             || programmeStatuses.SelectMany(programmeStatus => programmeStatus.ChunkStatuses)
                                 .Any(chunkStatus => chunkStatus.IsLocallyAvailable ||
                                                     chunkStatus.ActionToPerform != IChunkStatus.ChunkAction.None)
                             || canContinueWithoutDownloading;

            view.ShowConfirmButton(showButton);
        }

        private void Subscribe()
        {
            view.CancelButton
                .OnClickAsObservable()
                .Subscribe(_ => HandleCancel())
                .AddTo(this);

            // Confirm goes to the confirmation panel only when there are bytes to fetch. Otherwise
            // the flow finishes at once as DownloadFinished, with no programme list.
            view.ConfirmButton
                .OnClickAsObservable()
                .Subscribe(_ =>
                {
                    // Determine if we need to download something.
                    var downloadSizeBytes =
                        programmeStatuses.Sum(status => status.GetTotalDownloadSizeBytes());

                    if (downloadSizeBytes > 0)
                    {
                        view.ShowPanel(view.DownloadConfirmationPanel);
                    }
                    else
                    {
                        completionSource?.TrySetResult(
                            new DownloadContentResult(DownloadContentResult.ResultState.DownloadFinished));
                    }
                })
                .AddTo(this);

            view.CancelConfirmButton
                .OnClickAsObservable()
                .Subscribe(_ =>
                {
                    // Set only by the grades-confirmation flow, where no choose panel was built to
                    // return to.
                    if (skipChooseContentPanel)
                    {
                        HandleCancel();
                    }
                    else
                    {
                        view.ShowPanel(view.ChooseContentPanel);
                    }
                })
                .AddTo(this);

            // Fire-and-forget: the outcome reaches callers only through the completion source.
            view.StartDownloadButton
                .OnClickAsObservable()
                .Subscribe(_ => StartDownload().Forget())
                .AddTo(this);
        }

        /// <summary>
        /// Applies marked chunks programme by programme, keeping the screen awake, and maps the
        /// outcome to a result state. Success resolves DownloadFinished; a missing required
        /// connection resolves Failed with an event. Any other exception raises a blocking error,
        /// resolves Failed and is rethrown.
        /// </summary>
        private async UniTaskVoid StartDownload()
        {
            if (featureFlags.EnableQuickPlay)
            {
                view.ResetView();
            }

            // Set before the attempt, so a cleanup is queued for next startup even if the download
            // fails.
            PlayerPrefsUtils.SetBool(PlayerPrefBools.QueueCleanUnusedContentAtStartup, true);
            var resultState = DownloadContentResult.ResultState.Failed;
            var downloadedProgrammes = new List<Programme>();
            try
            {
                view.ShowPanel(view.DownloadProgressPanel);

                appScreenService.SetScreenNeverSleep(true);

                // Refreshes only the programmes about to be applied, just before applying them, so
                // sizes match the server at that moment.
                await remoteContentService.RefreshRemoteContentStatus(programmeStatuses.Select(status => status.Programme));

                foreach (var programmeStatus in programmeStatuses)
                {
                    // A comma-joined list of localized grade labels for the chunks marked
                    // Download, shown next to the progress bar.
                    var downloadText = string.Join(", ", programmeStatus.ChunkStatuses
                        .Where(chunkStatus => chunkStatus.ActionToPerform == IChunkStatus.ChunkAction.Download)
                        .Select(chunkStatus =>
                        {
                            return $"{localizationProvider.GetTextFormat("caregiver-panel-user-card-grade", Grade.NumberForId(chunkStatus.Chunk.GradeId))}";
                        }));

                    var programmeLabel = programmeStatus.Programme.Label;

                    // Each programme is awaited before the next starts, so programmes download one
                    // at a time in list order.
                    await remoteContentService.ApplyContentStatus(programmeStatus,
                        async progress =>
                        {
                            // The progress callback may arrive off the main thread; it switches
                            // back before touching the view.
                            await UniTask.SwitchToMainThread();
                            view.UpdateDownloadProgress(progress, programmeLabel, downloadText);
                        });
                }

                if (featureFlags.EnableQuickPlay)
                {
                    view.EndMinigameOnDownloadComplete();

                    // Ensure flock reaches the other side of the screen
                    // before closing the download screen.
                    view.ShouldReachFlock();

                    // Wait until minigame is done or for x amount of seconds if no flock created yet
                    var minigameTask = view.WaitForMinigameCompletionAsync(minigameCompletionSource);
                    var delayTask = UniTask.Delay(System.TimeSpan.FromSeconds(10));

                    // Continues on whichever comes first: the minigame finishing or a 10-second
                    // cap.
                    await UniTask.WhenAny(minigameTask, delayTask);
                }

                resultState = DownloadContentResult.ResultState.DownloadFinished;
                // Lists every programme in the statuses, including ones that had nothing to
                // download.
                downloadedProgrammes = programmeStatuses.Select(status => status.Programme).ToList();
            }
            catch (RequiredConnectionNotAvailableException)
            {
                // The connection failure is reported by event and falls through to resolve Failed
                // below.
                resultState = DownloadContentResult.ResultState.Failed;
                eventDispatcher.DispatchEvent(new RequiredConnectionNotAvailableEvent());
            }
            catch (System.Exception)
            {
                eventDispatcher.DispatchEvent(new BlockingErrorEvent("generic-error-title", "generic-error-message",
                    false));
                // Resolved as Failed before rethrowing so WaitForCompletion does not stay pending.
                completionSource?.TrySetResult(new DownloadContentResult(DownloadContentResult.ResultState.Failed));
                throw;
            }
            finally
            {
                // Runs for success, handled failure and rethrow alike, so the sleep setting and
                // music are always restored.
                appScreenService.SetScreenNeverSleep(false);
                view.StopMusic();
            }

            // TrySetResult does nothing if the source was already resolved, for example by a
            // cancel during the download.
            completionSource?.TrySetResult(new DownloadContentResult(resultState, downloadedProgrammes));
        }

        /// <summary>
        /// Funnels every action change through one place, so size, confirm button and log stay in
        /// step with the statuses.
        /// </summary>
        private void UpdateChunk(IProgrammeRemoteContentStatus programmeStatus, IChunkStatus chunkStatus,
            IChunkStatus.ChunkAction action)
        {
            // The predicate tells the status whether an archive must be fetched. Non-streamable
            // archives are always downloaded, and streamable ones only when streaming is not
            // preferred.
            programmeStatus.SetChunkAction(chunkStatus, action, archiveManifest =>
            {
                // We are not a streamable archive, so we have to download it.
                if (!archiveManifest.IsStreamable)
                    return true;

                // We are a streamable archive AND we are streaming, so we do not have to download it.
                if (archiveManifest.IsStreamable && downloadModeModel.PreferStreaming)
                    return false;

                // We are a streamable archive AND we prefer downloading, so we have to download it.
                return true;
            });

            UpdateDownloadSize();
            UpdateConfirmState();

            Debug.Log(
                $"[{GetType().Name}] Set chunk {chunkStatus.Chunk.Id} action to {action}. New total download size: {programmeStatus.GetTotalDownloadSizeBytes() / (1024 * 1024)}MB");
        }

        /// <summary>
        /// Clears every pending action and resolves CancelledByUser. Hiding the view is left to
        /// Close.
        /// </summary>
        private void HandleCancel()
        {
            // Cancel all chunks to prevent accidentally purging packs that are already downloaded.
            foreach (var status in programmeStatuses)
                status.ResetAllChunkActions();

            completionSource?.TrySetResult(new DownloadContentResult(DownloadContentResult.ResultState.CancelledByUser));
            view.StopMusic();
        }
    }
}
