/*
 * Shows or hides the navigation bar's canvas according to the current view's menu style, and sends
 * the home button to the Home view.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Service.Base
{
	public class NavigationBar : MonoBehaviour
	{
		[SerializeField]
		private Button homeButton;

		[Inject]
		private ViewService viewService;

		private Canvas canvas;

		private void Awake()
		{
			this.canvas = this.GetComponent<Canvas>();
		}

		void Start()
		{
			
		}

		[Inject]
		private void PostConstruct()
		{
			viewService.CurrentViewRX
				.Select(view => viewService.GetNavigationMenuStyle(view))
				.Subscribe(navigationMenuStyle =>
				{
					// The canvas is hidden for Invisible views and shown for all others.
					this.canvas.enabled = navigationMenuStyle != NavigationMenuStyle.Invisible;
				})
				.AddTo(this);

			// AddTo(this) ends both subscriptions when this object is destroyed; going Home
			// through ViewService also clears its back history.
			this.homeButton.OnClickAsObservable()
				.Subscribe(x => this.viewService.GoToView(ViewType.Home))
				.AddTo(this);
		}
	}
}
