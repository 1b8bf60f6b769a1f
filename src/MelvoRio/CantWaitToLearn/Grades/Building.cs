/*
 * Holds one building's lessons and major upgrades, each both as id reference strings and as
 * objects. Grade, PreviousBuilding and NextBuilding are JsonIgnore, so they stay unset after
 * deserialization until other code links them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class Building
	{
		public string BuildingId;
		public bool ContentComplete = true;
		public List<Lesson> Lessons = new List<Lesson>();
		public List<string> LessonReferences = new List<string>();
		public List<string> MajorUpgradeReferences = new List<string>();
		public List<MajorUpgrade> MajorUpgrades = new List<MajorUpgrade>();

		public string DebugDescription { get; set; }
		public string DescriptionLocalizationKey { get; set; }
		public bool IsLocked { get; set; }
		public bool IsUnlockable { get; set; }
		
		/// <summary>
		/// Filters Lessons lazily on each enumeration, so it reflects later changes to the list.
		/// </summary>
		public IEnumerable<Lesson> Assessments => Lessons.Where(l => l.IsAssessment);
		
		[JsonIgnore]
		public Grade Grade { get; set; }
		[JsonIgnore]
		public Building PreviousBuilding { get; set; }
		[JsonIgnore]
		public Building NextBuilding { get; set; }
	}
}
