/*
 * A numbered progress marker labels itself from its sibling position, and the first sibling starts
 * highlighted; callers then toggle its highlight and check state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Exercise.Game
{
	public class ProgressionDot : MonoBehaviour
	{
		[SerializeField]
		private Image activeDot;
		
		[SerializeField]
		private TMP_Text count;

		[SerializeField]
		private Image checkMark;
		
		void Start()
		{
			var idx = transform.GetSiblingIndex();
			// The sibling index is zero-based, so the first dot shows 1.
			count.text = $"{idx + 1}";
			
			if (idx == 0)
			{
				SetActive(true);
			}
		}

		public void SetActive(bool active)
		{
			activeDot.gameObject.SetActive(active);
		}

		public void SetChecked(bool check)
		{
			count.gameObject.SetActive(!check);
			checkMark.enabled = check;
		}

	}
}
