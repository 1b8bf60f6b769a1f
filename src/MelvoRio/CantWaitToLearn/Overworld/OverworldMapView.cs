/*
 * Runs the overworld map screen: it sets up one button and border per configured neighborhood,
 * reports which neighborhood the player picks, and plays the zoom into and out of a neighborhood.
 * Initialize pairs config neighborhoods with serialized zones by zone id, and sets each zone
 * button's NeighborhoodId from the config. All later lookups go through that id, so Show and the
 * zoom methods only find zones once Initialize has run. The zoom methods move the whole overworld
 * panel so the chosen button lands at the panel's center, and request the fade loader 0.5 seconds
 * before the tween ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using DG.Tweening;
using RSG;
using Zenject;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.Score;
using UnityEngine.Assertions;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class OverworldMapView : MonoBehaviour
	{
		[Serializable]
		protected class NeighborhoodZone
		{
			public string zoneId;
			public NeighborhoodButtonView button;
			public NeighborhoodBorderView border;
		}



		[SerializeField]
		protected float zoomInOffset = 50f;
		[SerializeField]
		protected float zoomInDuration = 1f;
		[SerializeField]
		protected Ease zoomInEase = Ease.InSine;
		[SerializeField]
		protected float zoomOutDuration = 1f;
		[SerializeField]
		protected Ease zoomOutEase = Ease.OutSine;

		[SerializeField]
		protected RectTransform overworldPanel;
		[SerializeField]
		protected Canvas overworldCanvas;
		[SerializeField]
		protected ScrollRect mapScroll;

		[Inject]
		protected IPromiseTimer promiseTimer;
		[Inject(Id = App.LoaderInstances.GlobalLoader)]
		protected FadeLoaderView fadeLoaderView;
		[Inject]
		protected IScoreService scoreService;
		[Inject]
		protected OverworldConfigProvider overworldConfigProvider;
		[Inject]
		protected OverworldAssetProvider assetProvider;

		[SerializeField]
		protected List<NeighborhoodZone> neighborhoodZones;

		public ISubject<string> OnNeigborhoodSelected { get; private set; } = new Subject<string>();


		protected void Awake()
		{
			gameObject.SetActive(false);
		}

		public void Initialize()
		{
			var answeringGameplayRules = overworldConfigProvider.GetConfig();

			foreach (NeighborhoodZone neighborhoodZone in neighborhoodZones)
			{
				// Resets every button to locked, not new, with no id and no sprites, so a zone
				// that no config neighborhood matches stays in that state.
				neighborhoodZone.button.Initialize(null, false, false, null);
			}

			foreach (var configsNeighborhood in answeringGameplayRules.Neighborhoods)
			{
				var neighborhoodId = configsNeighborhood.NeighborhoodId;
				var zoneId = configsNeighborhood.OverworldZone.ZoneId;
				// The zone id is matched case-insensitively. Neighborhoods whose zone is missing
				// are skipped with a warning.
				var neighborhoodZone = neighborhoodZones.Find(zone => StringUtils.IsEqualsIgnoreCase(zone.zoneId, zoneId));
				if (neighborhoodZone == null)
				{
					Debug.LogWarning($"[{GetType().Name}] Neighborhood zone '{zoneId}' does not exist in the overworld for neighborhood '{neighborhoodId}'!");
					continue;
				}

				var neighborhoodButton = neighborhoodZone.button;
				var neighborhoodBorderView = neighborhoodZone.border;

				var isNeighborhoodUnlocked = scoreService.IsNeighborhoodUnlocked(neighborhoodId);
				var isNewlyUnlocked = scoreService.IsNewNeighborhood(neighborhoodId);

				var characterMapAsset = assetProvider.GetCharacterMapAssets(configsNeighborhood.OverworldCharacter.CharacterId);
				// A missing asset is logged but not skipped; the button still initializes and
				// shows empty sprites.
				if (characterMapAsset == null) Debug.LogError($"[{GetType().Name}] Could not find Overworld Map Assets for character '{configsNeighborhood.OverworldCharacter.CharacterId}'");

				neighborhoodButton.Initialize(neighborhoodId, isNeighborhoodUnlocked, isNewlyUnlocked, characterMapAsset);
				// Shows stars won over total. With 3 won out of 9, the text is "3/9".
				neighborhoodButton.StarsCountText.text = $"{scoreService.GetStarsWonInNeighbourhood(neighborhoodId)}/{scoreService.GetTotalStarsInNeighbourhood(neighborhoodId)}";

				neighborhoodButton.Button.OnClickAsObservable()
					.TakeUntilDestroy(this)
					.Subscribe(_ => OnNeigborhoodSelected.OnNext(neighborhoodButton.NeighborhoodId));

				neighborhoodBorderView.SetUnlocked(isNeighborhoodUnlocked);
			}
		}

		public void Show(string targetNeighborhood = null)
		{
			gameObject.SetActive(true);

			if (!string.IsNullOrEmpty(targetNeighborhood))
			{
				var neighborhoodZone = GetNeighborhoodZone(targetNeighborhood);
				if (neighborhoodZone == null)
				{
					Debug.LogError($"[{GetType().Name}] Could not find zone for neighborhood with id '{targetNeighborhood}'");
					return;
				}

				//Point the scroll at target without animating
				CenterScrollAtTarget(neighborhoodZone.button.transform as RectTransform);
				Debug.Log($"[{GetType().Name}] Showing overworld with target neighborhood '{targetNeighborhood}'");
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}



		public IPromise PlayEnterNeighborhood(string neighborhoodId)
		{
			overworldPanel.DOKill();
			var zone = GetNeighborhoodZone(neighborhoodId);
			if (zone == null)
			{
				Debug.LogError($"[{GetType().Name}] Could not find zone for neighborhood with id '{neighborhoodId}'");
				// With no zone there is nothing to animate, so the method moves straight to
				// showing the fade.
				return fadeLoaderView.Show(false);
			}
			var toPosition = GetZoomOffset(zone);

			overworldPanel.DOMove(toPosition, zoomInDuration)
				.SetEase(zoomInEase);

			return promiseTimer.WaitFor(zoomInDuration - 0.5f).Then(() =>
			{
				return fadeLoaderView.Show(false);
			});
		}

		public IPromise PlayLeaveNeighborhood(string neighborhoodId)
		{
			overworldPanel.DOKill();

			var zone = GetNeighborhoodZone(neighborhoodId);
			if (zone == null)
			{
				Debug.LogError($"[{GetType().Name}] Could not find zone for neighborhood with id '{neighborhoodId}'");
				return fadeLoaderView.Hide(false);
			}

			// Snap everything back to place
			overworldPanel.localPosition = Vector3.zero;
			CenterScrollAtTarget(zone.button.transform as RectTransform);

			// Do an exit animation from where we left
			var fromPosition = GetZoomOffset(zone);

			// Jumps to the zoomed-in pose, then eases back to local zero, which plays the zoom-in
			// in reverse.
			overworldPanel.position = fromPosition;
			overworldPanel.DOLocalMove(Vector3.zero, zoomOutDuration)
				.SetEase(zoomOutEase);

			return promiseTimer.WaitFor(zoomOutDuration - 0.5f).Then(() =>
			{
				return fadeLoaderView.Hide(false);
			});
		}

		/// <summary>
		/// Translates the panel by the gap from the zone button to the panel's rect center, and
		/// offsets z by zoomInOffset. Panel at (0,0,0), rect center at (100,50,0), button at
		/// (300,80,0) gives (-200,-30,-50). If the button moves with the panel, this puts the
		/// button where the center was.
		/// </summary>
		protected Vector3 GetZoomOffset(NeighborhoodZone zone)
		{
			var overworldOrigin = overworldPanel.TransformPoint(overworldPanel.rect.center);
			var zoneOrigin = zone.button.transform.position;
			return new Vector3(overworldPanel.position.x + overworldOrigin.x - zoneOrigin.x, overworldPanel.position.y + overworldOrigin.y - zoneOrigin.y, overworldPanel.position.z - zoomInOffset);
		}

		protected NeighborhoodZone GetNeighborhoodZone(string neighborhoodId)
		{
			// Matches on the id that Initialize assigned to each button, ignoring case. Returns
			// null if no zone matches.
			return neighborhoodZones.Find(zone => StringUtils.IsEqualsIgnoreCase(zone.button.NeighborhoodId, neighborhoodId));
		}

		/// <summary>
		/// Converts the target's center and the viewport's center into content-local space, then
		/// shifts the content's x by the difference. If the viewport center is at local x 0 and the
		/// target at 400, content x drops by 400, which lines the two centers up horizontally.
		/// </summary>
		protected void CenterScrollAtTarget(RectTransform target)
		{
			Vector3 pos = mapScroll.content.InverseTransformPoint(GetRectTransformWorldPosition(target));
			Vector3 vpPos = mapScroll.content.InverseTransformPoint(GetRectTransformWorldPosition(mapScroll.viewport));
			var nortmalizedPosition = mapScroll.content.localPosition;
			nortmalizedPosition.x += vpPos.x - pos.x;
			mapScroll.content.localPosition = nortmalizedPosition;
			Debug.Log($"Pointing at {target.name} with normalized position {nortmalizedPosition}", target);
		}

		/// <summary>
		/// Adds the offset from the pivot to the rect center onto the local pivot position, then
		/// maps the result through the parent into world space. The target therefore needs a
		/// parent. With pivot (0,1) and size 200x100, the offset is (100,-50,0).
		/// </summary>
		protected Vector3 GetRectTransformWorldPosition(RectTransform target)
		{
			Vector3 pivotOffset = new Vector3(
				(0.5f - target.pivot.x) * target.rect.size.x,
				(0.5f - target.pivot.y) * target.rect.size.y,
				0f);

			// Calculate the global position
			Vector3 localPosition = target.localPosition + pivotOffset;
			return target.parent.TransformPoint(localPosition);
		}
	}
}
