/*
 * Builds the RMG440 scene from config: it sets the background, spawns and initialises one
 * Clickable per entry, and pops each one in. Every clickable's click is re-emitted as
 * ClickableClickedRx carrying that clickable. The submit button stays hidden until
 * ShowSubmitButton is called.
 */
using System.Collections.Generic;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
	public class RMG440InteractionView : BaseInteractionView
	{
		public Subject<Clickable> ClickableClickedRx = new Subject<Clickable>();
		
		[Inject] private InteractionItemProvider imageHelper;
		[Inject] private DiContainer diContainer;

		[SerializeField] private Button submitButton;

		[SerializeField] private Image backgroundImage;
		[SerializeField] private Transform clickableContainer;
		[SerializeField] private GameObject clickablePrefab;

		private List<Clickable> clickables = new List<Clickable>();
		
		public Button SubmitButton => submitButton;
		public List<Clickable> Clickables => clickables;

		private void Awake()
		{
			submitButton.gameObject.SetActive(false);
		}
		
        /// <summary>
        /// A missing background sprite keeps the Image's current sprite, but the background is
        /// enabled either way.
        /// </summary>
        public async UniTask Init(RMG440InteractionData data)
		{
			var _targetData = data.BackgroundImageId;
			var loadedBackgroundImage = await imageHelper.GetItemSprite(_targetData);

			if (loadedBackgroundImage != null)
				backgroundImage.sprite = loadedBackgroundImage;

			backgroundImage.enabled = true;
			
			foreach (Transform child in clickableContainer)
				GameObject.Destroy(child.gameObject);
			
			foreach (ClickableData clickableData in data.Clickables)
			{
				// Instantiating through the container fills the clickable's injected image and
				// audio helpers.
				var _clickableGO = diContainer.InstantiatePrefab(clickablePrefab, clickableContainer);
				
				_clickableGO.transform.localScale = Vector3.zero;
				
				var _clickable = _clickableGO.GetComponent<Clickable>();
				// Clickables are initialised one at a time, each waiting for its sprite and audio.
				await _clickable.InitWithData(clickableData);
				
				_clickable.ButtonRx.Subscribe((_) =>
					{
						ClickableClickedRx.OnNext(_clickable);
					});
				
				clickables.Add(_clickable);
			}

			var _delay = 0;
			foreach(var rectTransform in clickableContainer)
			{
				// Uses the same stagger as RMG40: the child with index k starts at 0.9 + 0.05k
				// seconds.
				var _tweenScaleDuration = 0.9f + _delay * 0.05f;
				((Transform)rectTransform).DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(_tweenScaleDuration);
				_delay++;
			}

			// Feedback is shown on the background's feedback component.
			lastClickedButton = backgroundImage.GetComponent<ButtonPosNegFeedback>();
		}

		public void ShowSubmitButton()
		{
			submitButton.gameObject.SetActive(true);
			submitButton.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
		}
	}
}
