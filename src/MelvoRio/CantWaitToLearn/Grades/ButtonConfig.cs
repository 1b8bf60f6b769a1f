/*
 * Per-exercise button state inside a lesson: ids, progress, lock and completion flags, sprite, and
 * runtime-only links to the lesson, rewards and stars.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class ButtonConfig
	{
		private const int MAX_PROGRESS = 400;
		public string ExerciseId;
		public string ImageId;

		public int currentProgress { get; set; }
		/// <summary>
		/// Optional buttons have a progress target of 0 and mandatory ones 400, the MAX_PROGRESS
		/// constant.
		/// </summary>
		public int MaxProgress
		{
			get
			{
				if (IsOptional)
				{
					return 0;
				}
				return MAX_PROGRESS;
			}
		}
		public bool IsCompleted { get; set; }
		public bool IsLocked { get; set; }
		public bool IsOptional { get; set; }
		public bool IsStreamingContent { get; set; }
		public string DebugDescription { get; set; }
		public string DescriptionLocalizationKey { get; set; }
		public bool JustUnlocked { get; set; }
		public bool JustCompleted { get; set; }
		public Sprite Sprite { get; set; }

		/// <summary>
		/// Members from here down are JsonIgnore, so Newtonsoft neither reads nor writes them.
		/// </summary>
		[JsonIgnore]
		public Lesson Lesson { get; set; }

		[JsonIgnore]
		public string[] Rewards { get; set; }

		[JsonIgnore]
		public int Stars { get; set; }

		[JsonIgnore]
		public bool IsMandatory => !IsOptional;
	}
}
