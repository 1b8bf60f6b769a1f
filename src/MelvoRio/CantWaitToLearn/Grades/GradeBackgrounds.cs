/*
 * Per-grade lists of background and foreground layers, each a Background with a location and image
 * reference.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class GradeBackgrounds
	{
		public string GradeId { get; set; }
		public List<Background> Backgrounds = new List<Background>();
		public List<Background> Foregrounds = new List<Background>();
	}
}
