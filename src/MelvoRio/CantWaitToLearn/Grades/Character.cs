/*
 * Placement data for one character: image reference, position and rotation lists, integer size,
 * and the id of its major upgrade.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class Character
	{
		public string CharacterId;
		public string ImageReference;
		public List<float> Position;
		public List<float> Rotation;
		public int SizeHeight;
		public int SizeWidth;
		public string MajorUpgradeId;
	}
}
