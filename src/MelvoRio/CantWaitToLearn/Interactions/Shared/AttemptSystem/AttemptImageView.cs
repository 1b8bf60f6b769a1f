/*
 * Shows one attempt icon as a full image over an empty one and plays the loss animation chosen in
 * the inspector. Animate builds a DOTween sequence for the selected AnimationType and publishes
 * true on OnAnimationEnded when the sequence completes. The exploding variant also plays a sound,
 * emits particles and hides the full image partway through. SetImage switches between full and
 * empty, and Hide fades the whole icon out.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem
{
	public class AttemptImageView : MonoBehaviour
	{
		protected enum AnimationType
		{
			DrainAnimation,
			DrainFlashAnimation,
			ExplodingAnimation
		}

		[Header("Fields")]
		[SerializeField]
		protected Image emptyImage;
		[SerializeField]
		protected Image fullImage;
		[SerializeField]
		protected ParticleSystem particleSystem;
		[SerializeField]
		protected Shader attemptShader;
		[SerializeField]
		protected CanvasGroup canvasGroup;

		[Header("AnimationSettings")]
		[SerializeField]
		protected AnimationType animation;
		[SerializeField]
		protected Color energyBurstColor;
		[SerializeField]
		protected float hdrIntensity = 10f;
		[SerializeField]
		protected float duration = 1f;
		[SerializeField]
		protected float flashSpeed = 1f;
		[SerializeField]
		protected float shakeStrength = 10f;
		[SerializeField]
		protected int vibrato = 10;
		[SerializeField]
		protected DOTweenAnimation popAnimation;
		[SerializeField]
		protected Ease easeIn = Ease.InOutExpo;
		[SerializeField]
		protected Ease easeOut = Ease.OutBounce;

		[Inject]
		protected AudioController audioController;

		/// <summary>
		/// Emits true when an Animate sequence completes; AttemptSystemController listens to the
		/// first icon's subject to report failure.
		/// </summary>
		public Subject<bool> OnAnimationEnded = new Subject<bool>();

		public DOTweenAnimation PopAnimation => popAnimation;

		/// <summary>
		/// Start calls the virtual Init, which does nothing here, so subclasses can add their own
		/// setup.
		/// </summary>
		private void Start()
		{
			Init();
		}

		protected virtual void Init()
		{
		}

		/// <summary>
		/// isEmpty true hides the full image, leaving only the empty one visible.
		/// </summary>
		public void SetImage(bool isEmpty)
		{
			fullImage.gameObject.SetActive(!isEmpty);
		}

		public virtual void Animate()
		{
			var sequence = DOTween.Sequence();

			switch (animation)
			{
				case AnimationType.DrainAnimation:
					// Drains the full image's fill amount to zero over duration.
					sequence.Append(fullImage.DOFillAmount(0, duration).SetEase(easeIn));
					break;

				case AnimationType.DrainFlashAnimation:
					// After the drain, the image fades to transparent over flashSpeed seconds,
					// with SetLoops(-1) repeating it without end.
					sequence.Append(fullImage.DOFillAmount(0, duration).SetEase(easeIn))
						.Append(fullImage.DOFade(0f, flashSpeed).SetLoops(-1));
					break;

				case AnimationType.ExplodingAnimation:
					// Shakes position, and rotation about z only, while shrinking to half the
					// current scale, all over duration.
					sequence.Append(transform.DOShakePosition(duration, Vector3.one * shakeStrength, vibrato, 90f))
						.Join(transform.DOShakeRotation(duration, new Vector3(0f, 0f, shakeStrength), vibrato, 90f, true))
						.Join(transform.DOScale(transform.localScale / 2f, duration).SetEase(easeIn))
						.AppendCallback(() =>
						{
							// Runs once the shake ends: sound, particles and the full image
							// disabled, then the scale goes back to one over 0.2 seconds.
							audioController.PlayOneShot(AudioIds.AttemptLost, 1f);
							particleSystem.Play();
							fullImage.enabled = false;
						})
						.Append(transform.DOScale(Vector3.one, .2f).SetEase(easeOut));
					break;

				default:
					break;
			}

			// The callback is attached to the sequence that was just started, whichever animation
			// type filled it.
			sequence.Play().OnComplete(() => { OnAnimationEnded.OnNext(true); });
		}

		public void Hide()
		{
			// Fades the canvas group to zero over half a second; the GameObject stays active.
			canvasGroup.DOFade(0.0f, 0.5f);
		}
	}
}
