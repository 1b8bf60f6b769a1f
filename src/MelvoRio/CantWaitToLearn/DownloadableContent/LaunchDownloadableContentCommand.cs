/*
 * Wraps each download flow of the content controller for callers. A global fade loader covers the
 * controller's remote refresh, then hides once the panel is up. After the controller's result
 * arrives, the loader is shown again. If a finished download included the current programme, that
 * programme's content is reset, and then the controller view is closed. The loader is still shown
 * when the result is returned.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;
using Syvovo.Events;
using Syvovo.ScreenTransition;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    public class LaunchDownloadableContentCommand
    {
        /// <summary>
        /// Zenject placeholder factory; Create only defers to the base implementation.
        /// </summary>
        public class Factory : PlaceholderFactory<LaunchDownloadableContentCommand>
        {
            public override LaunchDownloadableContentCommand Create()
            {
                return base.Create();
            }
        }

        [Inject] protected DownloadableContentController downloadableContentController;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
        [Inject] protected ProgrammeLibrary programmeLibrary;
        [Inject] protected ResetCurrentProgrammeContentCommand.Factory resetCurrentProgrammeContentFactory;

        /// <summary>
        /// The loader stays up during OpenDownloadSelection, which awaits the remote status refresh
        /// before showing the panel.
        /// </summary>
        public async UniTask<DownloadContentResult> ExecuteDownloadSelection(bool canCancel,
            bool canContinueWithoutDownloading = false)
        {
            await globalLoaderView.ShowAsync();
            await downloadableContentController.OpenDownloadSelection(canCancel, canContinueWithoutDownloading);
            await globalLoaderView.HideAsync();

            return await WaitAndClose();
        }

        public async UniTask<DownloadContentResult> ExecutePreSelectedDownload(bool canCancel,
            Dictionary<Programme, List<string>> gradesToDownloadPerProgramme)
        {
            await globalLoaderView.ShowAsync();
            await downloadableContentController.OpenPreSelectedDownload(canCancel, gradesToDownloadPerProgramme);
            await globalLoaderView.HideAsync();

            return await WaitAndClose();
        }

        public async UniTask<DownloadContentResult> ExecuteDownloadConfirmationForGrades(bool canCancel,
            Dictionary<Programme, List<string>> gradesToDownloadPerProgramme)
        {
            await globalLoaderView.ShowAsync();
            await downloadableContentController.OpenDownloadConfirmationForGrades(canCancel, gradesToDownloadPerProgramme);
            await globalLoaderView.HideAsync();

            return await WaitAndClose();
        }

        /// <summary>
        /// OpenUpdate returns at once, so the loader here only fades in and out around building the
        /// view.
        /// </summary>
        public async UniTask<DownloadContentResult> ExecuteUpdate(bool canCancel, IEnumerable<Programme> programmesToUpdate)
        {
            await globalLoaderView.ShowAsync();
            await downloadableContentController.OpenUpdate(canCancel, programmesToUpdate);
            await globalLoaderView.HideAsync();

            return await WaitAndClose();
        }

        /// <summary>
        /// Shared tail of every flow: wait for the result, then tidy up before returning it.
        /// </summary>
        private async UniTask<DownloadContentResult> WaitAndClose()
        {
            var result = await downloadableContentController.WaitForCompletion();

            // True only for DownloadFinished with a current programme set whose Id appears in
            // DownloadedProgrammes. Cancelled, failed or aborted results never trigger a reset,
            // and the match is by Id rather than by reference.
            var hasAffectedCurrentProgramme = result.State == DownloadContentResult.ResultState.DownloadFinished
                                              && programmeLibrary.HasCurrentProgramme
                                              && result.DownloadedProgrammes.Any(p => p.Id == programmeLibrary.CurrentProgramme.Id);

            // Shown before the reset and close and not hidden here, so the screen stays covered
            // after this returns.
            await globalLoaderView.ShowAsync();

            if (hasAffectedCurrentProgramme)
            {
                await resetCurrentProgrammeContentFactory.Create().Execute();
            }

            await downloadableContentController.Close();

            return result;
        }
    }
}
