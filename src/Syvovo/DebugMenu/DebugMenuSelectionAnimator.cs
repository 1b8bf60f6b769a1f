/*
 * Slides the debug menu's scroll area between its starting anchored position and a hidden position
 * one full rect size away, using tweens. Initialize must be called first because it records the
 * starting position that every other method measures from.
 */
using UnityEngine;

using DG.Tweening;

using Syvovo.UIPanel.Animators;

namespace Syvovo.DebugMenu
{
	/// <summary>
	/// Slides the debug menu selection panel in and out
	/// </summary>
	public class DebugMenuSelectionAnimator : MonoBehaviour, IPanelAnimator
	{
		#region INSPECTOR PROPERTIES

		[Header("--- Debug Panel Components ---")]
		public CanvasGroup DebugPanelGroup;
		public RectTransform DebugScrollTransform;

		[Header("--- Animation Configuration ---")]
		public Vector2 SlideDirection = Vector2.up;
		public float SlideTime = 0.5f;
		public Ease SlideShowEase = Ease.Linear;
		public Ease SlideHideEase = Ease.Linear;

		#endregion
		
		private Vector3 _initialPosition;

		public void Initialize()
		{
			_initialPosition = DebugScrollTransform.anchoredPosition;
			// Starts hidden and non-interactable, with no animation.
			Reset();
		}

		public void HideAnimated()
		{
			DebugPanelGroup.interactable = false;
			Vector2 hiddenPosition = GetHiddenPosition();
			// Killing the running tween first keeps a show and a hide from fighting over the
			// position.
			DebugScrollTransform.DOKill();
			DebugScrollTransform.DOAnchorPos(hiddenPosition, SlideTime).SetEase(SlideHideEase);
		}

		public void ShowAnimated()
		{
			DebugPanelGroup.interactable = true;
			var initPosition = _initialPosition;
			DebugScrollTransform.DOKill();
			DebugScrollTransform.DOAnchorPos(initPosition, SlideTime)
				.SetEase(SlideShowEase)
				.OnStart(() => gameObject.SetActive(true));
		}

		public void Reset()
		{
			var hiddenPosition = GetHiddenPosition();
			DebugScrollTransform.DOKill();
			DebugScrollTransform.anchoredPosition = hiddenPosition;
			DebugPanelGroup.interactable = false;
		}

		private Vector2 GetHiddenPosition()
		{
			// The offset is one width or height per unit of SlideDirection. For example, with the
			// initial position (0,0), direction (0,1) and height 400, the hidden position is
			// (0,400), which is fully above.
			return new Vector2(_initialPosition.x + SlideDirection.x * DebugScrollTransform.rect.width, _initialPosition.y + SlideDirection.y * DebugScrollTransform.rect.height);
		}
	}
}
