/*
 * Runs the download-mode prompt end to end and applies the chosen mode.
 * PromptDownloadModeSelection shows the global fade loader around opening and closing the dialog
 * and waits for the controller's result. On a confirmed choice it queues cleanup of unused content
 * at startup and hands over to HandleNewDownloadModeConfirmed. That method picks a path from the
 * old and new modes: streaming to offline may first download the active grades, offline to
 * streaming may first remove streamable content, and other changes are applied directly.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.RemoveContent;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class LaunchDownloadModeCommand
    {
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView globalLoaderView;
        [Inject] protected DownloadModeController downloadModeController;
        
        [Inject] private DownloadModeModel downloadModeModel;
        [Inject] private LaunchDownloadableContentCommand.Factory launchDownloadableContentCommandFactory;
        [Inject] private LaunchRemoveContentFlowCommand.Factory launchRemoveAllStreamableContentCommand;
        [Inject] private ProgressProvider progressProvider;
        [Inject] private IRemoteContentService remoteContentService;

        public async UniTask<DownloadModeResult> PromptDownloadModeSelection(bool canCancel, bool askForDownloadIfNeeded = true)
        {
            await globalLoaderView.ShowAsync(false);
            await downloadModeController.Open(canCancel, downloadModeModel.DownloadMode);
            await globalLoaderView.HideAsync(false);

            // On cancel, the controller hides the view itself and completes the task as canceled,
            // so this await throws instead of returning.
            var result = await downloadModeController.WaitForCompletion();
            // The flag below is set for any confirmed choice, including one equal to the current
            // mode.
            if (result.State == DownloadModeResult.ResultState.Confirmed && result.NewDownloadMode.HasValue)
            {
                PlayerPrefsUtils.SetBool(PlayerPrefBools.QueueCleanUnusedContentAtStartup, true);
                await HandleNewDownloadModeConfirmed(result.NewDownloadMode.Value, askForDownloadIfNeeded);
            }
            
            await globalLoaderView.ShowAsync(false);
            // Close comes after the mode-change flow, so the dialog stays active while any
            // download or removal prompt runs.
            await downloadModeController.Close();  // if confirm button is pressed, close the downloadModeController
            await globalLoaderView.HideAsync(false);

            return result;
        }

        private async UniTask HandleNewDownloadModeConfirmed(DownloadMode newDownloadMode, bool askForDownloadIfNeeded = true)
        {
            // Captured before any change, so a download that does not finish can restore it.
            var currentDownloadMode = downloadModeModel.DownloadMode;
            
            // Example: StreamingWifiOnly to Offline with askForDownloadIfNeeded true enters this
            // branch. With it false, neither condition matches and the final else applies the mode
            // without downloading.
            if (askForDownloadIfNeeded && downloadModeModel.ModePrefersStreaming(downloadModeModel.DownloadMode)
                                       && !downloadModeModel.ModePrefersStreaming(newDownloadMode))
            {
                var activeGradesPerProgramme = await progressProvider.GetActiveGradesPerProgramme();

                // All over an empty collection is true, so with no active grades the new mode is
                // saved straight away.
                bool allActiveGradesAreLocallyAvailable = activeGradesPerProgramme.All(
                    gradesPerProgramme =>
                    {
                        Programme.Model.Programme programme = gradesPerProgramme.Key;
                        return gradesPerProgramme.Value.All(gradeId => remoteContentService.IsGradeLocallyAvailable(programme, gradeId));
                    });
                if (allActiveGradesAreLocallyAvailable)
                {
                    Debug.Log($"[{GetType().Name}] Active grades are already available, no need to download anything. Setting download mode to: {newDownloadMode}.");
                    downloadModeModel.DownloadMode = newDownloadMode;
                    return;
                }
                
                // Set in memory only, so anything reading the model during the download already
                // sees the new mode, while PlayerPrefs keeps the old one until the outcome is
                // known.
                downloadModeModel.SetDownloadModeWithoutPersisting(newDownloadMode);
                var downloadResult = await launchDownloadableContentCommandFactory.Create().ExecutePreSelectedDownload(true, activeGradesPerProgramme);

                if (downloadResult.State == DownloadContentResult.ResultState.DownloadFinished)
                {
                    Debug.Log($"[{GetType().Name}] Download finished! Setting download mode to: {newDownloadMode}.");
                    downloadModeModel.DownloadMode = newDownloadMode;
                }
                else
                {
                    // Any state other than DownloadFinished (cancelled, aborted or failed)
                    // restores the old mode through the setter. Because the cache holds the new
                    // mode, this persists the old one and dispatches a change event back.
                    Debug.Log($"[{GetType().Name}] Reverting to previous download mode: {currentDownloadMode}.");
                    downloadModeModel.DownloadMode = currentDownloadMode;
                }
            }
            else if (!downloadModeModel.ModePrefersStreaming(downloadModeModel.DownloadMode) 
                     && downloadModeModel.ModePrefersStreaming(newDownloadMode))
            {
                // Offline to streaming: the mode changes only if the removal flow reports
                // RemovalFinished. Otherwise nothing is written and the model keeps its current
                // mode.
                var removeAllStreamableContentCommand = launchRemoveAllStreamableContentCommand.Create();
                var result = await removeAllStreamableContentCommand.PromptRemoveAllStreamableChunks();
                if (result.State == RemoveContentResult.ResultState.RemovalFinished)
                {
                    Debug.Log($"[{GetType().Name}] Content cleanup finished! Setting download mode to: {newDownloadMode}.");
                    downloadModeModel.DownloadMode = newDownloadMode;
                }
                else
                    Debug.Log($"[{GetType().Name}] Content cleanup was not finished. Keeping current download mode...");
            }
            else
            {
                // Reached when both modes are in the same group, e.g. StreamingWifiOnly to
                // StreamingWifiAndCellular or re-confirming the current mode, and also for
                // streaming to offline when askForDownloadIfNeeded is false.
                downloadModeModel.DownloadMode = newDownloadMode;
            }
        }

        /// <summary>
        /// The installer binds this factory as transient, so each Create gives a new command with
        /// its own injected fields.
        /// </summary>
        public class Factory : PlaceholderFactory<LaunchDownloadModeCommand>
        {
            public override LaunchDownloadModeCommand Create()
            {
                return base.Create();
            }
        }
    }
}
