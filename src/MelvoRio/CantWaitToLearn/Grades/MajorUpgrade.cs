/*
 * A major upgrade of a building: image, placement, optional animal and character, story audio, and
 * its minor upgrades. Building and Progress are runtime-only and not serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class MajorUpgrade
	{
		public string ImageReference;
		public Character Animal;
		public Character Character;
		public List<float> Position;
		public List<float> Rotation;
		public int SizeHeight;
		public int SizeWidth;
		/// <summary>
		/// Minor upgrades appear both as reference strings and as objects; this class does not keep
		/// the two in step.
		/// </summary>
		public List<string> MinorUpgradeReferences = new List<string>();
		public List<MinorUpgrade> MinorUpgrades = new List<MinorUpgrade>();

		public string MajorUpgradeId { get; set; }
		public Sprite Sprite { get; set; }
		public string StoryAudioReference { get; set; }
		public string CharacterId { get; set; }
		public string AnimalId { get; set; }

		[JsonIgnore]
		public Building Building { get; set; }

		[JsonIgnore]
		public MajorUpgradeProgress Progress { get; set; }
	}
}
