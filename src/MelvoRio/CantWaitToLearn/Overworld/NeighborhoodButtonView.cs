/*
 * Shows one neighborhood button on the overworld map in either its locked or its unlocked state,
 * with character sprites and an optional "new" badge. Initialize sets the state. When the object
 * is enabled, a visible badge pops in from zero scale after a delay. Any badge tween still running
 * is killed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class NeighborhoodButtonView : MonoBehaviour
	{
		[SerializeField]
		protected Button button;
		[SerializeField]
		protected TMP_Text starsCountText;
		[SerializeField]
		protected GameObject unlockedState;
		[SerializeField]
		protected GameObject lockedState;
		[SerializeField]
		protected Image characterUnlockedImage;
		[SerializeField]
		protected Image characterLockedImage;
		[SerializeField]
		protected GameObject newIcon;
		[SerializeField]
		protected float newIconPopDuration = 0.5f;
		[SerializeField]
		protected Ease newIconPopEase = Ease.OutElastic;
		[SerializeField]
		protected float newIconPopOvershoot = 1f;
		[SerializeField]
		protected float newIconPopDelay = 1f;


		public Button Button => button;
		public TMP_Text StarsCountText => starsCountText;

		public string NeighborhoodId { get; private set; }


		/// <summary>
		/// Null mapAssets clears both character sprites. A null neighborhoodId is allowed; the
		/// overworld uses it to reset buttons before the real data arrives.
		/// </summary>
		public void Initialize(string neighborhoodId, bool isUnlocked, bool isNew, OverworldMapAssetsConfig.OverworldMapAssets mapAssets)
		{
			characterLockedImage.sprite = mapAssets != null ? mapAssets.LockedSprite : null;
			characterUnlockedImage.sprite = mapAssets != null ? mapAssets.UnlockedSprite : null;

			NeighborhoodId = neighborhoodId;
			unlockedState.SetActive(isUnlocked);
			lockedState.SetActive(!isUnlocked);
			newIcon.SetActive(isNew);

		}

		/// <summary>
		/// The pop runs only if the badge is active in the hierarchy at enable time, so Initialize
		/// has to run before the object becomes active. The badge starts at zero scale, waits
		/// newIconPopDelay seconds, then scales to one over newIconPopDuration seconds.
		/// </summary>
		protected void OnEnable()
		{
			if (newIcon.activeInHierarchy)
			{
				newIcon.transform.DOKill();
				newIcon.transform.localScale = Vector3.zero;
				newIcon.transform.DOScale(Vector3.one, newIconPopDuration)
					.SetEase(newIconPopEase, newIconPopOvershoot)
					.SetDelay(newIconPopDelay);
			}
		}

		protected void OnDestroy()
		{
			newIcon.transform.DOKill();
		}
	}
}
