/*
 * Serializable config for the RMG440 round: a background image and the clickables to place over
 * it.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
	/// <summary>
	/// The position is applied as the anchored position and the size as sizeDelta; the image and
	/// audio ids are looked up when the clickable is initialised.
	/// </summary>
	[Serializable]
	public class ClickableData
	{
		public string ImageId;
		public float X;
		public float Y;
		public float SizeWidth;
		public float SizeHeight;
		public string AudioId;
	}
	
	[Serializable]
	public class RMG440InteractionData : BaseInteractionData
	{
		public string BackgroundImageId;
		public List<ClickableData> Clickables;

		/// <summary>
		/// Counts the round as one answer and reports no extra analytics fields.
		/// </summary>
		public override int CountCorrectAnswers()
		{
			return 1;
		}

		public override string GetAnalyticsId()
		{
			return InteractionType;
		}

		public override Dictionary<string, object> GetAdditionalAnalyticsData()
		{
			return new Dictionary<string, object>();
		}
	}
}
