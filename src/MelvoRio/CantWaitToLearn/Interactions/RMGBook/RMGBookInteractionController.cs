/*
 * Drives a paged book: it loads the book content by data.BookId into the view, then turns the
 * view's events (previous, next, start button, submitted answer) into page turns. currentPage is
 * one-based, and the page shown is view.BookPages[currentPage - 1]. GotoPage is the one place that
 * changes currentPage, and the turning flag drops any turn requested while an animation runs.
 * Moving past the last page shows the back cover and submits a correct answer, and going back from
 * page 1 shows the front cover. A correct question answer blocks input, turns that page's question
 * buttons into text and moves to the next page.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{
	public class RMGBookInteractionController : BaseInteractionController<RMGBookInteractionData>
	{
		[Inject] protected RMGBookInteractionView view;

		[Inject] private readonly BookContentProvider bookContentProvider;

		/// <summary>
		/// One-based page number; subtract one to index view.BookPages.
		/// </summary>
		private int currentPage = 1;
		/// <summary>
		/// True while GotoPage animates; other turn requests return early until it is reset.
		/// </summary>
		private bool turning;
		/// <summary>
		/// Page numbers that PreviousPage and NextPage step over.
		/// </summary>
		private List<int> disabledPageIndexes = new List<int>();
		private BookData bookData;

		/// <summary>
		/// Resolves the book by id and waits until the view has built itself from that content.
		/// </summary>
		protected override async UniTask Init()
		{
			bookData = bookContentProvider.GetContent(data.BookId);
			await view.Init(bookData);
		}

		protected override void Subscribe()
		{
			base.Subscribe();

			view.PreviousPageRx.Subscribe(_ =>
			{
				// Page 1 has no earlier page, so the front cover is shown instead of a turn.
				if (currentPage > 1)
				{
					PreviousPage().Forget();
					CheckForAutoplay();
				}
				else
				{
					view.ShowFrontCover();
				}
			}).AddTo(this);

			view.NextPageRx.Subscribe(_ =>
			{
				NextPage().Forget();
				CheckForAutoplay();
			}).AddTo(this);

			view.SubmittedAnswerRx.Subscribe(answer =>
			{
				HandleSubmittedAnswer(answer).Forget();
			}).AddTo(this);

			// Start button: silence every audio source, show page 1 and stop the instructor before
			// the optional autoplay.
			view.BookStartButton.OnClickAsObservable().Subscribe(_ =>
			{
				StopAudio();

				view.ShowFirstPage();
				instructor.StopInstructions();

				CheckForAutoplay();
			}).AddTo(this);
		}

		/// <summary>
		/// When enabled, plays the current page's audio after one second; currentPage is read when
		/// the timer fires, not when it starts.
		/// </summary>
		private void CheckForAutoplay()
		{
			if (data.AutoPlayAudio)
			{
				Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => view.BookPages[currentPage - 1].PlayAudioOnPage());
			}
		}

		/// <summary>
		/// Steps back one page number past disabled ones, e.g. from 5 with 4 and 3 disabled it
		/// targets 2.
		/// </summary>
		private async UniTask PreviousPage()
		{
			int newIndex = currentPage - 1;

			while (disabledPageIndexes.Contains(newIndex)) newIndex--;
			await GotoPage(newIndex);
		}

		/// <summary>
		/// Steps forward past disabled numbers; a target beyond the last page is turned into the
		/// back cover by GotoPage.
		/// </summary>
		private async UniTask NextPage()
		{
			int newIndex = currentPage + 1;

			while (disabledPageIndexes.Contains(newIndex)) newIndex++;
			await GotoPage(newIndex);
		}

		/// <summary>
		/// Stops every AudioSource found in the scene, not only the book's.
		/// </summary>
		private void StopAudio()
		{
			foreach (AudioSource source in GameObject.FindObjectsOfType<AudioSource>())
			{
				source.Stop();
			}
		}

		private async UniTask GotoPage(int newPageIndex)
		{
			// Ignore the request while a turn is already animating.
			if (turning)
			{
				return;
			}

			StopAudio();

			// With 10 pages a target of 11 shows the back cover and submits, and currentPage stays
			// unchanged.
			if (newPageIndex > view.BookPages.Count)
			{
				view.ShowBackCover();

				ReachedLastPage();

				return;
			}

			turning = true;
			newPageIndex = Mathf.Clamp(newPageIndex, 0, view.BookPages.Count);
			// Forward flip when the target is at or after the current page, backward otherwise.
			bool showForwardFlipAnimation = newPageIndex >= currentPage;

			ShowBackgroundForPageIndex(newPageIndex);

			// The old page animates out before currentPage changes, so this index still points at
			// the page being left.
			await view.BookPages[currentPage - 1].AnimateOut(showForwardFlipAnimation);

			currentPage = newPageIndex;

			// Making the new page the last sibling draws it above the other pages while it
			// animates in.
			view.BookPages[currentPage - 1].transform.SetAsLastSibling();

			await view.BookPages[currentPage - 1].AnimateIn(showForwardFlipAnimation);

			// Cleared only after both animations finish, which re-enables turning.
			turning = false;
		}

		private void ShowBackgroundForPageIndex(int pageIndex)
		{
			// Page 1 gets the first background, the last page the last one, any other the middle
			// one; with a single page the first wins.
			if (pageIndex == 1)
			{
				view.SetBackgroundImage("first");
			}
			else if (pageIndex == view.BookPages.Count)
			{
				view.SetBackgroundImage("last");
			}
			else
			{
				view.SetBackgroundImage("middle");
			}
		}

		private void ReachedLastPage()
		{
			// Reaching the end of the book is submitted as one correct answer.
			SubmitAnswer(true);
		}

		private async UniTask HandleSubmittedAnswer(BookData.PageQuestion.Answer answer)
		{
			bool correct = answer.IsCorrect;

			// Feedback appears for both outcomes; only a correct answer moves on.
			view.ShowFeedback(correct, true);

			if (correct)
			{
				// Input stays blocked through the one second pause, the button change and the page
				// turn.
				BlockInteraction();

				await UniTask.Delay(1000);

				await view.BookPages[currentPage - 1].TurnQuestionButtonsToText();

				await NextPage();

				UnblockInteraction();
			}
		}
	}
}
