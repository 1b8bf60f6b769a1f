/*
 * Shows the grade selection view for one or more programmes, waits for the user to confirm, and
 * offers downloads for selected grades whose content is missing before enrolling the user. Each
 * loop pass reinitializes and shows the view and waits for one confirmation event. If the user
 * cancels the download, the method returns Cancelled and nothing is enrolled; any other unfinished
 * download result starts a new pass. After confirmation, each programme's progress is set to the
 * selected grade number.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class GradeSelectionController : MonoBehaviour 
	{
		public enum ResultState
		{
			None,
			Cancelled,
			Confirmed
		}

		/// <summary>
		/// Keeps the view hidden until a selection is requested.
		/// </summary>
		protected void Start() 
		{
			gradeSelectionView.Hide();
		}

		public async UniTask<ResultState> RequestSelectionAndWaitForResult(
			Guid userId,
			params Programme.Model.Programme[] programmes) 
		{
			// Deferred query: GetProgrammeContentStatus runs again each time it is enumerated, so
			// each pass can see current statuses.
			IEnumerable<IProgrammeRemoteContentStatus> programmeStatuses = programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p));
			var result = ResultState.None;
			do
			{
				// Reset every pass; the Take(1) subscription sets it on the first confirmation and
				// then completes.
				var hasConfirmed = false;
				gradeSelectionView.InitializeGradesForProgrammes(programmeStatuses, remoteContentService);
				gradeSelectionView.Show();

				// Wait for check first
				gradeSelectionView.OnGradeSelectionConfirmed
					.Take(1)
					.Subscribe(_ => hasConfirmed = true)
					.AddTo(this);

				// Wait for confirm to get triggered
				await UniTask.WaitUntil(() => hasConfirmed);

				// Keeps only selected grades that need downloading, keyed by programme with a
				// one-item list of grade ids.
				var downloadCheck = gradeSelectionView.GetSelectedGradeIdByProgramme()
					.Where(kvp => remoteContentService.GradeNeedsDownload(kvp.Key.Programme, kvp.Value))
					.ToDictionary(kvp => kvp.Key.Programme, kvp => new List<string> { kvp.Value });

				if (downloadCheck.Any())
				{
					var contentDownloadResult = await launchDownloadableContentFactory.Create().ExecuteDownloadConfirmationForGrades(true, downloadCheck);
					if (contentDownloadResult.State == DownloadContentResult.ResultState.CancelledByUser)
					{
						// if user cancelled, hide the dialog.
						gradeSelectionView.Hide();
						return ResultState.Cancelled;
					}

					// A result that is neither cancelled nor finished jumps to the loop condition;
					// result is still None, so the user selects again.
					if (contentDownloadResult.State != DownloadContentResult.ResultState.DownloadFinished)
					{
						continue;
					}
				}

				// Also reached directly when no selected grade needed a download.
				result = ResultState.Confirmed;
				gradeSelectionView.Hide();
			} while (result == ResultState.None);

			// Enroll in the new grades
			var selectedByProgramme = gradeSelectionView.GetSelectedGradeIdByProgramme();
			// Each enrollment is awaited before the next starts.
			foreach (var kvp in selectedByProgramme)
			{
				var programme = kvp.Key.Programme;
				var gradeId = kvp.Value;

				await EnrollInGrade(userId, programme, gradeId);
			}

			return result;
		}

		/// <summary>
		/// Converts the id to its number ("grade-g2" gives 2), ensures the user has a progress
		/// record, then sets the grade, awaiting each step in that order.
		/// </summary>
		private async UniTask EnrollInGrade(Guid userId, Programme.Model.Programme programme, string gradeId)
		{
			Debug.Log($"[{GetType().Name}] Enrolling user {userId} in the '{programme.Id}' programme at grade '{gradeId}'.");

			var gradeNumber = Grade.NumberForId(gradeId);
			var programmeProgress = await progressProvider.GetProgressForProgramme(programme);
			await programmeProgress.EnsureProgressForUser(userId);
			await programmeProgress.SetUserGrade(userId, gradeNumber);
		}

		/// <summary>
		/// Filled by Zenject; GradeSelectionInstaller binds the view and this controller as
		/// singles.
		/// </summary>
		[Inject] 
		private readonly LaunchDownloadableContentCommand.Factory launchDownloadableContentFactory;
		[Inject]
		private readonly IRemoteContentService remoteContentService;
		[Inject]
		private readonly GradeSelectionView gradeSelectionView;
		[Inject]
		private readonly ProgressProvider progressProvider;
	}
}
