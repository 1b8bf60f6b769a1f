/*
 * Switches between the child views and modals found under Views and Modals, keyed by their Id.
 * GoToView hides the current view and shows the new one. Once the new view reports Active, it
 * pushes the old view onto a history list and updates the current view, navigation style and
 * state. GoToPreviousView pops that list in the same way. Awake must run before any call, because
 * it builds the dictionaries and StateRX.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Service.Base;

namespace MelvoRio.CantWaitToLearn.Service
{
	public class ViewService : MonoBehaviour
	{
		public IReactiveProperty<bool> IsReadyRX = new ReactiveProperty<bool>();

		/// <summary>
		/// Throws KeyNotFoundException if the current view type has no registered view.
		/// </summary>
		public IReactiveProperty<ViewState> CurrentViewStateRX
			=> views[this.CurrentViewRX.Value].StateRX;

		public IReactiveProperty<ViewType> CurrentViewRX = new ReactiveProperty<ViewType>();

		public IReactiveProperty<string> ViewTitleRX { get; } = new ReactiveProperty<string>();
		public IReactiveProperty<NavigationMenuStyle> NavigationStyleRX { get; } = new ReactiveProperty<NavigationMenuStyle>();

		public IReactiveProperty<ViewServiceState> StateRX { get; private set; }
		public ModalType CurrentModal { get; private set; }

		private IDictionary<ViewType, BaseView> views;
		private IDictionary<ModalType, BaseModal> modals;
		private IList<ViewType> viewsStack;

		private void Awake()
		{
			this.SetupViews();
			this.SetupModals();
			this.StateRX = new ReactiveProperty<ViewServiceState>(ViewServiceState.View);
		}

		public IReactiveProperty<ViewState> GetViewStateRX(ViewType viewTypeId) => this.views[viewTypeId].StateRX;

		public void GoToPreviousView(params object[] viewParams)
		{
			if(this.viewsStack.Count == 0) { return; }
			
			ViewType viewTypeId = this.viewsStack[this.viewsStack.Count - 1];
			
			BaseView activeView = this.views[this.CurrentViewRX.Value];
			BaseView newView = this.views[viewTypeId];

			activeView.Hide();
			newView.Show(viewParams);

			// ReactiveProperty sends its current value on subscribe, so if Show has already set
			// Active the callback runs at once.
			newView.StateRX
				.Where(x => x == ViewState.Active)
				.First()
				.Subscribe(x =>
				{
					this.CurrentViewRX.Value = viewTypeId;
					this.StateRX.Value = ViewServiceState.View;
					this.viewsStack.RemoveAt(this.viewsStack.Count - 1);
				})
				.AddTo(this);
		}
		
		public void GoToView(ViewType viewTypeId, params object[] viewParams)
		{
			if (this.CurrentViewRX.Value == viewTypeId)
			{
				return;
			}

			BaseView activeView = this.views[this.CurrentViewRX.Value];
			BaseView newView = this.views[viewTypeId];

			activeView.Hide();
			newView.Show(viewParams);

			newView.StateRX
				.Where(x => x == ViewState.Active)
				.First()
				.Subscribe(x =>
				{
					// Example: Home to A gives the history [Home], A to B gives [Home, A], and
					// going back from B shows A and leaves [Home].
					this.viewsStack.Add(this.CurrentViewRX.Value);

					this.CurrentViewRX.Value = viewTypeId;
					this.NavigationStyleRX.Value = GetNavigationMenuStyle(viewTypeId);
					this.StateRX.Value = ViewServiceState.View;

					// Arriving at Home empties the history, so going back from Home does nothing.
					if (this.CurrentViewRX.Value == ViewType.Home)
					{
						this.viewsStack.Clear();
					}
				})
				.AddTo(this);
		}

		public void ShowModal(ModalType modalTypeId, params object[] modalParams)
		{
			this.modals[modalTypeId].Show(modalParams);

			this.CurrentModal = modalTypeId;
			this.StateRX.Value = ViewServiceState.Modal;
		}

		public void HideModal()
		{
			// CurrentModal is not reset when the modal is hidden, so a later HideModal calls Hide
			// again, which returns early.
			if(this.CurrentModal == ModalType.None)
			{
				return;
			}

			this.modals[this.CurrentModal].Hide();
			this.StateRX.Value = ViewServiceState.View;
		}

		public NavigationMenuStyle GetNavigationMenuStyle(ViewType viewType)
		{
			return this.views[viewType].NavigationMenuStyle;
		}

		private void SetupViews()
		{
			this.views = new Dictionary<ViewType, BaseView>();
			this.viewsStack = new List<ViewType>();

			foreach (Transform view in this.transform.Find("Views"))
			{
				BaseView viewComponent = view.GetComponent<BaseView>();
				// Every child must carry a BaseView, and a duplicate Id makes Add throw.
				this.views.Add(viewComponent.Id, viewComponent);
			}
		}

		private void SetupModals()
		{
			this.modals = new Dictionary<ModalType, BaseModal>();

			foreach (Transform modal in this.transform.Find("Modals"))
			{
				BaseModal modalComponent = modal.GetComponent<BaseModal>();
				this.modals.Add(modalComponent.Id, modalComponent);
			}
		}
	}
}
