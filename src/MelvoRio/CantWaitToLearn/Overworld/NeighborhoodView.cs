/*
 * Shows one neighborhood layout with a clamped drag camera and runs the camera and fade sequences
 * used to enter and leave the neighborhood and its exercises. OpenNeighborhood attaches a layout
 * and CloseNeighborhood destroys it; the POI methods expect a layout to be open and the POI id to
 * exist in it. Most transitions start a camera tween and return a timer promise that triggers the
 * global fade loader 0.5 seconds before the tween ends. With a duration of 1, the fade starts at
 * 0.5 seconds.
 */
using UnityEngine;
using DG.Tweening;
using RSG;
using UniRx;
using Zenject;
using Syvovo.ScreenTransition;
using System;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class NeighborhoodView : MonoBehaviour
	{
		[Header("Camera Enter Neighborhood")]
		[SerializeField]
		protected float cameraEnterOffset = -50f;
		[SerializeField]
		protected float cameraEnterDuration = 1f;
		[SerializeField]
		protected Ease cameraEnterEase = Ease.InOutSine;

		[Header("Camera Leave Neighborhood")]
		[SerializeField]
		protected float cameraLeaveOffset = -50f;
		[SerializeField]
		protected float cameraLeaveDuration = 1f;
		[SerializeField]
		protected Ease cameraLeaveEase = Ease.InOutSine;

		[Header("Camera Enter Exercise")]
		[SerializeField]
		protected float cameraEnterExerciseDuration = 1f;
		[SerializeField]
		protected Ease cameraEnterExerciseEase = Ease.InOutSine;

		[Header("Camera Leave Exercise")]
		[SerializeField]
		protected float cameraLeaveExerciseOffset = 50f;
		[SerializeField]
		protected float cameraLeaveExerciseDuration = 1f;
		[SerializeField]
		protected Ease cameraLeaveExerciseEase = Ease.InOutSine;

		[SerializeField]
		protected Transform layoutParent;
		[SerializeField]
		protected MapClampedCameraMovement cameraMovement;
		[SerializeField]
		protected Camera uiWorldCamera;

		[Inject(Id = App.LoaderInstances.GlobalLoader)]
		private FadeLoaderView fadeLoaderView;
		[Inject]
		private IPromiseTimer promiseTimer;

		protected NeighborhoodLayoutView currentLayout;

		public Subject<PoiView> OnPoiTap { get; private set; } = new Subject<PoiView>();


		public MapClampedCameraMovement NeigborhoodCamera => cameraMovement;
		public Camera UiWorldCamera => uiWorldCamera;


		/// <summary>
		/// Starts hidden; OpenNeighborhood is what activates it.
		/// </summary>
		protected void Awake()
		{
			gameObject.SetActive(false);
		}

		public void OpenNeighborhood(NeighborhoodLayoutView layoutView, Transform initialTarget)
		{
			currentLayout = layoutView;

			// The bounds must be set before PointAt, because Clamp reads this mesh.
			cameraMovement.MovementBoundsMesh = currentLayout.MovementBoundsMesh;

			currentLayout.transform.SetParent(layoutParent, false);
			currentLayout.gameObject.SetActive(true);

			gameObject.SetActive(true);

			cameraMovement.PointAt(initialTarget);

			// The subscription is tied to the layout's lifetime, so destroying the layout in
			// CloseNeighborhood ends the forwarding of taps.
			currentLayout.OnExerciseStatePress
				.TakeUntilDestroy(currentLayout)
				.Subscribe(poi => OnPoiTap.OnNext(poi));
		}

		public void CloseNeighborhood()
		{
			cameraMovement.MovementBoundsMesh = null;

			Destroy(currentLayout.gameObject);
			currentLayout = null;

			gameObject.SetActive(false);
		}

		public IPromise PlayEnterNeighborhood()
		{
			cameraMovement.PlayZoom(cameraEnterOffset, 0f, cameraEnterDuration, cameraEnterEase).Done();

			// The callback returns nothing, so the returned promise resolves once Hide has been
			// called, without waiting for the fade to finish.
			return promiseTimer.WaitFor(cameraEnterDuration - 0.5f).Then(() =>
			{
				fadeLoaderView.Hide(false);
			});
		}

		public IPromise PlayLeaveNeighborhood()
		{
			cameraMovement.PlayZoom(0f, cameraLeaveOffset, cameraLeaveDuration, cameraLeaveEase).Done();

			return promiseTimer.WaitFor(cameraLeaveDuration - 0.5f).Then(() =>
			{
				// The returned promise resolves only when the fade has fully shown.
				return fadeLoaderView.Show(false);
			});
		}

		public IPromise PlayEnterExerciseInPoi(PoiView poiView)
		{
			// Moves to the exact world position of the situation transform, without clamping and
			// without the cameraDistance offset.
			cameraMovement.PlayMoveTo(poiView.ExerciseSituationTransform.position, cameraEnterExerciseDuration, cameraEnterExerciseEase);

			return promiseTimer.WaitFor(cameraEnterExerciseDuration - 0.5f)
				.Then(() =>
				{
					return fadeLoaderView.Show(false);
				});
		}

		public IPromise PlayLeaveExerciseFromPoi(string poiId)
		{
			var poiView = currentLayout.GetPoi(poiId);

			// point at new target
			cameraMovement.PointAt(poiView.transform);

			cameraMovement.PlayZoom(cameraLeaveExerciseOffset, 0f, cameraLeaveExerciseDuration, cameraLeaveExerciseEase);

			fadeLoaderView.Show(true);
			return promiseTimer.WaitFor(cameraLeaveExerciseDuration - 0.5f)
				.Then(() =>
				{
					return fadeLoaderView.Hide(false);
				});
		}

		public void PrepareNewlyCompleted(string poiId)
		{
			var poiView = currentLayout.GetPoi(poiId);
			poiView.PrepareNewlyCompleted();
		}

		public IPromise PlayNewlyCompleted(string poiId, int score)
		{
			var poiView = currentLayout.GetPoi(poiId);
			return poiView.PlayNewlyCompleted(score);
		}

		public void PrepareNewlyUnlocked(string poiId)
		{
			var poiView = currentLayout.GetPoi(poiId);
			poiView.PrepareNewlyUnlocked();
		}

		public IPromise PlayNewlyUnlocked(string poiId)
		{
			// The second shake, started from the callback, kills this 3-second shake, because
			// Shake kills all running tweens first.
			cameraMovement.Shake(3f, 1f, 6, Ease.InSine);

			var poiView = currentLayout.GetPoi(poiId);
			return poiView.PlayNewlyUnlocked(() =>
			{
				cameraMovement.Shake(0.5f, 10, 50);
			});
		}

		public IPromise PlayFocusCameraToPoi(string poiId)
		{
			var poiView = currentLayout.GetPoi(poiId);

			cameraMovement.PlayMoveTo(poiView.ExerciseSituationTransform, cameraEnterExerciseDuration, cameraEnterExerciseEase);

			// Waits the full move duration, with no 0.5-second lead.
			return promiseTimer.WaitFor(cameraEnterExerciseDuration);
		}
	}
}
