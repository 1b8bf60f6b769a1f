/*
 * MonoBehaviour base for modals. Awake finds the Wrapper child and this object's Canvas, then
 * hides the modal. Show and Hide toggle the canvas and publish each change through StateRX.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Scripting;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public class BaseModal : MonoBehaviour
    {
		public IReactiveProperty<bool> IsReadyRX = new ReactiveProperty<bool>();
		public IReactiveProperty<ViewState> StateRX = new ReactiveProperty<ViewState>();

		[Inject]
		protected ViewService viewService;

		protected RectTransform wrapperRT;

		public virtual ModalType Id { get; }

		private Canvas canvas;

		private void Awake()
		{
			this.wrapperRT = this.transform.Find("Wrapper").GetComponent<RectTransform>();
			this.canvas = this.transform.GetComponent<Canvas>();
			this.Hide();
		}

		/// <summary>
		/// Zenject calls this after injection, running Init before Subscribe so that Subscribe
		/// overrides run with Init's setup already done.
		/// </summary>
		[Inject, Preserve]
		protected void PostConstruct()
		{
			this.Init();
			this.Subscribe();
		}

		protected virtual void Init() { }
		protected virtual void Subscribe() { }

		public virtual void Show(params object[] modalParams)
		{
			// A second Show leaves the canvas and the state untouched.
			if (this.StateRX.Value == ViewState.Active)
			{
				return;
			}

			this.canvas.enabled = true;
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
