/*
 * MonoBehaviour base for full-screen views, built like BaseModal but without hiding itself in
 * Awake. ViewService uses its Id and NavigationMenuStyle overrides to register the view and to
 * style the navigation bar.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Scripting;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Service.Base
{
	public class BaseView : MonoBehaviour
	{
		public IReactiveProperty<bool> IsReadyRX { get; } = new ReactiveProperty<bool>();
		public IReactiveProperty<ViewState> StateRX { get; } = new ReactiveProperty<ViewState>();

		[Inject]
		protected ViewService viewService;

		protected RectTransform wrapperRT;

		public virtual ViewType Id { get; }
		public virtual NavigationMenuStyle NavigationMenuStyle { get; }

		private Canvas canvas;

		private void Awake()
		{
			// Needs a child named Wrapper: without one, Find returns null and the GetComponent
			// call throws.
			this.wrapperRT = this.transform.Find("Wrapper").GetComponent<RectTransform>();
			this.canvas = this.transform.GetComponent<Canvas>();
		}

		[Inject, Preserve]
		protected void PostConstruct()
		{
			this.Init();
			this.Subscribe();
		}

		protected virtual void Init() { }
		protected virtual void Subscribe() { }

		public virtual void Show(params object[] viewParams)
		{
			if (this.StateRX.Value == ViewState.Active)
			{
				return;
			}

			this.canvas.enabled = true;
			// ViewService waits for this Active value before it records the view as current.
			this.StateRX.Value = ViewState.Active;
		}

		public virtual void Hide()
		{
			if (this.StateRX.Value == ViewState.Inactive)
			{
				return;
			}

			this.canvas.enabled = false;
			this.StateRX.Value = ViewState.Inactive;
		}
	}
}
