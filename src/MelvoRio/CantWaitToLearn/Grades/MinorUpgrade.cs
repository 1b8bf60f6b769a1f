/*
 * A minor upgrade's image, placement and label, with runtime links to its major upgrade and
 * progress.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class MinorUpgrade
	{
		public string ImageReference;
		public List<float> Position;
		public List<float> Rotation;
		public int SizeHeight;
		public int SizeWidth;
		public string Label;

		public string MinorUpgradeId { get; set; }
		public Sprite Sprite { get; set; }

		/// <summary>
		/// The back-link is JsonIgnore, so serializing MajorUpgrade.MinorUpgrades does not loop
		/// back.
		/// </summary>
		[JsonIgnore]
		public MajorUpgrade MajorUpgrade { get; set; }
		[JsonIgnore]
		public MinorUpgradeProgress Progress { get; set; }
	}
}
