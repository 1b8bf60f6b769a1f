/*
 * Serializable configuration for the book interaction: PageData describes a two-sided page with
 * text, image and audio id per side plus two license lines, and RMGBookInteractionData carries the
 * book id and the autoplay flag and reports analytics.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{
	[Serializable]
	public class PageData
	{
		public string LeftText;
		public ImageReference LeftImage;
		public string LeftAudioId;
		public string RightText;
		public ImageReference RightImage;
		public string RightAudioId;
		public string licenseUpperText;
		public string licenseBottomText;
	}

    [System.Serializable]
	public class RMGBookInteractionData : BaseInteractionData
	{
		public string BookId { get; set; }
		public bool AutoPlayAudio { get; set; }

		/// <summary>
		/// The whole book counts as one correct answer.
		/// </summary>
		public override int CountCorrectAnswers()
		{
			return 1;
		}

		public override string GetAnalyticsId()
		{
			return InteractionType;
		}

		/// <summary>
		/// Adds the book id to analytics under the key BookId.
		/// </summary>
		public override Dictionary<string, object> GetAdditionalAnalyticsData()
		{
			return new Dictionary<string, object>()
			{
				{"BookId", BookId}
			};
		}
	}
}
