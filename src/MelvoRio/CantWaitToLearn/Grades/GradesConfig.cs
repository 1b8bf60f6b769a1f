/*
 * Root list of all grades, with a view that leaves out demo grades.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class GradesConfig
	{
		public List<Grade> Grades = new List<Grade>();

		/// <summary>
		/// Builds a new filtered list on every access.
		/// </summary>
		public List<Grade> NonDemoGrades => Grades.Where(g => !g.IsDemoGrade).ToList();
	}
}
