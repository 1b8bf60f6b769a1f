/*
 * Removes locally stored grade content per programme and reports the outcome through a result
 * object. RemoveGradesPerProgramme refreshes remote status and marks matching, locally available
 * grade chunks for removal. It then either starts removal directly or shows a confirmation panel
 * whose buttons lead to HandleConfirm or HandleCancel. StartContentRemoval applies each
 * programme's marked actions while driving the progress panel. Callers learn the outcome by
 * awaiting WaitForCompletion, whose completion source each new request replaces.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User;
using MelvoRio.CantWaitToLearn.Utils;
using Polyglot;
using Syvovo.Events;
using Syvovo.ScreenTransition;
using UniRx;
using Zenject;

namespace MelvoRio.CantWaitToLearn.RemoveContent
{
    public class RemoveContentResult
    {
        public enum ResultState
        {
            CancelledByUser,
            Aborted,
            Failed,
            RemovalFinished
        }

        public ResultState State { get; }
        /// <summary>
        /// Defaults to an empty list so the single-argument constructor never leaves it null.
        /// </summary>
        public IEnumerable<Programme.Model.Programme> RemovedProgrammes { get; } = new List<Programme.Model.Programme>();

        public RemoveContentResult(ResultState result)
        {
            State = result;
        }
        
        public RemoveContentResult(ResultState result, IEnumerable<Programme.Model.Programme> removedProgrammes)
        {
            State = result;
            RemovedProgrammes = removedProgrammes;
        }
    }
    
    public class RemoveContentController : MonoBehaviour
    {
        [Inject]
        protected LocalizationProvider localizationProvider;

        [Inject]
        protected IEventDispatcher eventDispatcher;

        [Inject]
        private AppScreenService appScreenService;
        
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView globalLoaderView;
        
        [Inject]
        private readonly IRemoteContentService remoteContentService;

        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        
        [Inject]
        private ContentRemovalConfirmationPanelView contentRemovalConfirmationPanelView;

        [Inject]
        private ContentRemovalProgressPanelView contentRemovalProgressPanelView;

        /// <summary>
        /// Statuses for every programme in the library, rebuilt by each RemoveGradesPerProgramme
        /// call and read later by the confirm and cancel handlers.
        /// </summary>
        private List<IProgrammeRemoteContentStatus> programmeStatuses;
        /// <summary>
        /// Resolved once per request with its outcome and replaced at the start of the next
        /// request.
        /// </summary>
        private UniTaskCompletionSource<RemoveContentResult> completionSource;
        private readonly CompositeDisposable confirmationSubscriptions = new CompositeDisposable();

        /// <summary>
        /// With promptConfirmation true this returns once the panel is shown, before the user
        /// answers, so the outcome arrives only through WaitForCompletion.
        /// </summary>
        public async UniTask RemoveGradesPerProgramme(Dictionary<Programme.Model.Programme, List<string>> gradesToRemovePerProgramme, bool promptConfirmation = true)
        {
            // Runs first so that a still-pending earlier request is resolved as Aborted before its
            // statuses are overwritten below.
            InitializeCompletionSource();
            await UpdateRemoteContentStatus();
            // Taken after the refresh, so statuses reflect the latest remote state; every library
            // programme is included, even ones absent from the dictionary.
            programmeStatuses = programmeLibrary.Programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p)).ToList();

            foreach (var programmeStatus in programmeStatuses)
            {
                if (gradesToRemovePerProgramme.ContainsKey(programmeStatus.Programme))
                {
                    var gradesToRemove = gradesToRemovePerProgramme[programmeStatus.Programme];
                    foreach (var chunkStatus in programmeStatus.ChunkStatuses)
                    {
                        var gradeId = chunkStatus.Chunk.GradeId;
                        // A chunk is marked only if its grade is requested and also present
                        // locally: requesting two grades when only one is downloaded marks just
                        // that one's chunks.
                        if (gradesToRemove.Contains(gradeId) 
                            && remoteContentService.IsGradeLocallyAvailable(programmeStatus.Programme, gradeId))
                            UpdateChunk(programmeStatus, chunkStatus, IChunkStatus.ChunkAction.Remove);
                    }
                }
            }

            if (promptConfirmation)
            {
                // Summed in bytes across all programmes, then truncated to whole megabytes, so
                // 1,572,864 bytes in total shows as 1.
                var totalTotalToBeRemoved = programmeStatuses
                    .Sum(status => status.GetTotalSizeBytesToBeRemoved()) / 1024 / 1024;
                contentRemovalConfirmationPanelView.SetContentSize(totalTotalToBeRemoved);
                
                // Handlers from an earlier prompt are released first, so each button has one
                // handler at a time.
                confirmationSubscriptions.Clear();
                contentRemovalConfirmationPanelView.CancelButton.OnClickAsObservable()
                    .Subscribe(_ =>
                    {
                        HandleCancel();
                        contentRemovalConfirmationPanelView.Hide().Forget();
                    })
                    .AddTo(confirmationSubscriptions)
                    .AddTo(this);
                
                contentRemovalConfirmationPanelView.ConfirmButton.OnClickAsObservable()
                    .Subscribe(_ =>
                    {
                        HandleConfirm();
                        contentRemovalConfirmationPanelView.Hide().Forget();
                    })
                    .AddTo(confirmationSubscriptions)
                    .AddTo(this);
                
                await contentRemovalConfirmationPanelView.Show();
            }
            else
            {
                await StartContentRemoval();
            }
        }

        public UniTask<RemoveContentResult> WaitForCompletion()
        {
            // Before any request there is no source, so callers get an immediate Failed result
            // rather than waiting forever.
            return completionSource?.Task ?? UniTask.FromResult(new RemoveContentResult(RemoveContentResult.ResultState.Failed));
        }

        public async UniTask Close()
        {
            await contentRemovalConfirmationPanelView.Hide();
        }
        
        private void InitializeCompletionSource()
        {
            if (completionSource != null)
            {
                // Earlier awaiters receive Aborted; a source that has already resolved is left as
                // it is.
                if (completionSource.Task.Status == UniTaskStatus.Pending)
                    completionSource.TrySetResult(new RemoveContentResult(RemoveContentResult.ResultState.Aborted));
            }
            completionSource = new UniTaskCompletionSource<RemoveContentResult>();
        }

        private async UniTask UpdateRemoteContentStatus()
        {
            await remoteContentService.RefreshRemoteContentStatus(programmeLibrary.Programmes);
        }
        
        private async UniTask StartContentRemoval()
        {
            // Set before any removal work, so the flag stays set even if removal later fails.
            PlayerPrefsUtils.SetBool(PlayerPrefBools.QueueCleanUnusedContentAtStartup, true);
            
            var result = RemoveContentResult.ResultState.Failed;
            var downloadedProgrammes = new List<Programme.Model.Programme>();
            try
            {
                await globalLoaderView.ShowAsync(false, 0f);
                appScreenService.SetScreenNeverSleep(true);
                await remoteContentService.RefreshRemoteContentStatus(programmeStatuses.Select(status => status.Programme));
                
                foreach (var programmeStatus in programmeStatuses)
                {
                    // Builds the message from the grades marked Remove, joined by commas; a
                    // programme with nothing marked gets an empty string but is still passed to
                    // ApplyContentStatus.
                    var downloadText = string.Join(", ", programmeStatus.ChunkStatuses
                        .Where(chunkStatus => chunkStatus.ActionToPerform == IChunkStatus.ChunkAction.Remove)
                        .Select(chunkStatus => localizationProvider.GetTextFormat("caregiver-panel-user-card-grade", Grade.NumberForId(chunkStatus.Chunk.GradeId))));
                    
                    var programmeLabel = programmeStatus.Programme.Label;
                    await remoteContentService.ApplyContentStatus(programmeStatus,
                        progress =>
                        {
                            contentRemovalProgressPanelView.UpdateDownloadProgress(progress, programmeLabel, downloadText);
                        });
                }
                // Set only after every programme has been applied, so any throw leaves the outcome
                // to the catch block.
                result = RemoveContentResult.ResultState.RemovalFinished;
                
                // Lists every programme in the statuses, not only those that had chunks removed.
                downloadedProgrammes = programmeStatuses.Select(status => status.Programme).ToList();
            }
            catch
            {
                // Resolves waiters with Failed before rethrowing, so WaitForCompletion does not
                // hang.
                completionSource?.TrySetResult(new RemoveContentResult(RemoveContentResult.ResultState.Failed));
                throw;
            }
            finally
            {
                // Runs on both success and failure, restoring screen sleep and hiding the loader
                // shown at the start.
                appScreenService.SetScreenNeverSleep(false);
                await globalLoaderView.HideAsync(false, 0f);
            }
            
            // Not reached if removal throws; the catch above reports Failed instead.
            completionSource?.TrySetResult(new RemoveContentResult(result, downloadedProgrammes));
        }

        private void UpdateChunk(IProgrammeRemoteContentStatus programmeStatus, IChunkStatus chunkStatus,
            IChunkStatus.ChunkAction action)
        {
            // The status object keeps the action, and its to-be-removed total, which feeds the
            // confirmation figure, reflects it.
            programmeStatus.SetChunkAction(chunkStatus, action);
            
            Debug.Log($"[{GetType().Name}] Set chunk {chunkStatus.Chunk.Id} action to {action}. New total size for '{programmeStatus.Programme}' to be removed: {programmeStatus.GetTotalSizeBytesToBeRemoved() / 1024 / 1024}MB");
        }

        private void HandleCancel()
        {
            // Clears every mark so the shared statuses carry no Remove actions after a cancel.
            foreach (var programme in programmeStatuses)
            {
                programme.ResetAllChunkActions();
            }
            // TrySetResult has no effect if this source has already been resolved.
            completionSource?.TrySetResult(new RemoveContentResult(RemoveContentResult.ResultState.CancelledByUser));
        }
        
        private void HandleConfirm()
        {
            // The removal runs unawaited; callers get its outcome through the completion source,
            // not through this call.
            StartContentRemoval().Forget();
        }
    }
}
