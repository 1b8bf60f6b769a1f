/*
 * A lesson or assessment inside a building, with its button configurations. Serialized members
 * describe content; JsonIgnore properties hold runtime flags and links to the building and
 * neighbouring lessons.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class Lesson
	{
		public enum Types
		{
			Assessment,
			Lesson
		}

		public string LessonId;

		public string LessonType { get; set; }
		public string DebugDescription { get; set; }
		public string DescriptionLocalizationKey { get; set; }
		public bool IsLastLessonOfTheGrade { get; set; }

		[JsonIgnore]
		public bool IsCompleted { get; set; }

		[JsonIgnore]
		public bool IsLocked { get; set; }

		[JsonIgnore]
		public bool JustUnlocked { get; set; }

		[JsonIgnore]
		public bool RecentlyAdded { get; set; }

		/// <summary>
		/// Compares the LessonType string case-insensitively, so "ASSESSMENT" also matches;
		/// Building.Assessments filters on this.
		/// </summary>
		[JsonIgnore]
		public bool IsAssessment => LessonType.Equals("Assessment", StringComparison.OrdinalIgnoreCase);

		[JsonIgnore]
		public Building Building { get; set; }

		[JsonIgnore]
		public Lesson PreviousLesson { get; set; }

		//Lesson || Assessment-Lesson
		[JsonIgnore]
		public Lesson NextLesson { get; set; }

		/// <summary>
		/// One ButtonConfig per exercise button.
		/// </summary>
		public List<ButtonConfig> Configuration = new List<ButtonConfig>();
	}
}
