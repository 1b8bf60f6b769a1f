/*
 * Shows or hides a full star by setting a canvas group's alpha to 1 or 0.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Exercise.Game
{
	public class StarView : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup fullStarGroup;

		public void ShowFullStar(bool show)
		{
			fullStarGroup.alpha = show ? 1 : 0;
		}
	}
}
