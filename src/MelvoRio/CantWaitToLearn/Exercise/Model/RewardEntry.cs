/*
 * A serializable reward record that pairs an identifier with a default image and with separate
 * uncollected and collected images.
 */
using System;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
	[Serializable]
	public class RewardEntry
	{
		public  string RewardId { get; set; }
		public  ImageReference ImageReference { get; set; }
		public  ImageReference ImageReferenceUncollected { get; set; }
		public  ImageReference ImageReferenceCollected { get; set; }
	}
}
