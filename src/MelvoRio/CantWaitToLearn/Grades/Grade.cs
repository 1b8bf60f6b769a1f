/*
 * A grade with its buildings and backgrounds; the numeric grade is parsed out of GradeId.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class Grade
	{
		public string GradeId;
		public GradeBackgrounds GradeBackgrounds;
		public List<Building> Buildings = new List<Building>();
		public List<string> BuildingReferences = new List<string>();

		public static string IdFromNumber(int number) => $"grade-g{number}";
		public int Number => NumberForId(GradeId);
		/// <summary>
		/// Takes the first run of digits, so "grade-g12" gives 12; an id with no digits makes
		/// int.Parse throw.
		/// </summary>
		public static int NumberForId(string gradeId) => int.Parse(Regex.Match(gradeId, @"\d+").Value);

		public bool IsDemoGrade { get; set; }
	}
}
