/*
 * Pairs a building id with the ids of its major upgrades.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class UpgradeBuilding
	{
		public string BuildingId;
		public List<string> MajorUpgradeReferences = new List<string>();
	}
}
