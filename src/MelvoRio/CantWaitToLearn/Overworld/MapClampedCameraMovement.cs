/*
 * Moves the map camera under drag input and scripted tweens while keeping its x and z inside the
 * world-space bounds of an assigned mesh. The drag update and every Transform-targeted move pass
 * through Clamp, which reads MovementBoundsMesh, so the mesh must be set before PointAt or
 * PlayMoveTo(Transform) is called. Every scripted move or shake kills the transform's running
 * tweens first, so a new one cuts off the old one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Lean.Touch;
using DG.Tweening;
using RSG;
using Syvovo.Utils;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class MapClampedCameraMovement : LeanDragCamera
	{
		[SerializeField]
		protected internal float cameraDistance = 75f;
		[SerializeField]
		protected internal bool panVertical = false;

		public MeshRenderer MovementBoundsMesh { get; set; }
		/// <summary>
		/// Toggles the component's enabled flag, which stops Unity from calling LateUpdate, so drag
		/// movement and clamping pause while locked.
		/// </summary>
		public bool IsEnabled
		{
			get => enabled;
			private set => enabled = value;
		}


		protected void OnDestroy()
		{
			transform.DOKill();
		}

		public void LockUserMovement()
		{
			IsEnabled = false;
		}

		public void UnlockUserMovement()
		{
			IsEnabled = true;
		}

		/// <summary>
		/// Both positions are measured from where the camera is at call time, along its forward
		/// axis. With from -50 and to 0, the camera jumps 50 units back and glides forward to where
		/// it started.
		/// </summary>
		public IPromise PlayZoom(float from, float to, float duration, Ease ease)
		{
			Transform t = transform;
			var startPosition = t.position + t.forward * from;
			var toPosition = t.position + t.forward * to;

			t.DOKill();
			t.position = startPosition;
			return t
				.DOMove(toPosition, duration)
				.SetEase(ease)
				.ResolvePromiseOnComplete();

		}

		public void PointAt(Transform target)
		{
			transform.DOKill();

			// Places the camera cameraDistance units back along its forward axis from the target,
			// so the target sits in view; a null target uses the world origin.
			var pos = (target != null ? target.position : Vector3.zero) - transform.forward * cameraDistance;

			transform.position = Clamp(pos);
		}

		public IPromise PlayMoveTo(Vector3 target, float duration, Ease ease)
		{
			transform.DOKill();

			// The target is used as given and is not clamped, unlike the Transform overload below.
			return transform.DOMove(target, duration)
				.SetEase(ease)
				.ResolvePromiseOnComplete();
		}

		public IPromise PlayMoveTo(Transform target, float duration, Ease ease)
		{
			transform.DOKill();

			var castPosition = (target != null ? target.position : Vector3.zero) - transform.forward * cameraDistance;

			return transform.DOMove(Clamp(castPosition), duration)
				.SetEase(ease)
				.ResolvePromiseOnComplete();
		}

		public IPromise Shake(float duration, float strength, int vibrato, Ease ease = Ease.Linear)
		{
			transform.DOKill();

			return transform.DOShakePosition(duration, strength, vibrato)
				.SetEase(ease)
				.ResolvePromiseOnComplete();

		}

		/// <summary>
		/// With no bounds mesh the method returns early, so the base drag update is skipped as
		/// well.
		/// </summary>
		protected override void LateUpdate()
		{
			if (MovementBoundsMesh == null)
				return;
			var originalPosition = transform.position;

			base.LateUpdate();

			var touchedPosition = transform.position;
			// Keeps z fixed, so a drag can only pan along x.
			if (!panVertical)
				touchedPosition.z = originalPosition.z;

			transform.position = Clamp(touchedPosition);
		}

		protected Vector3 Clamp(Vector3 position)
		{
			var bounds = MovementBoundsMesh.bounds;

			Vector3 min = bounds.min;
			Vector3 max = bounds.max;

			// Only x and z are clamped; y is left as it is. The bounds are the renderer's
			// world-space box.
			position.x = Mathf.Clamp(position.x, min.x, max.x);
			position.z = Mathf.Clamp(position.z, min.z, max.z);

			return position;
		}
	}
}
