/*
 * Base UI panel that can be shown, hidden, toggled and initialised. Each action runs its
 * inspector-wired UnityEvent if one has persistent listeners, and otherwise just toggles the
 * GameObject. Other public methods forward UI requests as events on the injected dispatcher, such
 * as changing the state, running an action or toggling a sub-panel. Inspector bindings can
 * therefore reach UIPanelController without holding a reference to it.
 */
using Syvovo.Events;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Syvovo.UIPanel
{
    public abstract class AbstractUIPanel : MonoBehaviour
    {
        public bool IsShowing { get; protected set; }
        public bool IsInitialized { get; protected set; }

        [Header("--- Activation Events ---")]
        [SerializeField] public UnityEvent OnInitialize;
        [SerializeField] public UnityEvent OnShow;
        [SerializeField] public UnityEvent OnHide;

        [Inject] protected IEventDispatcher eventDispatcher;

        public void Show()
        {
            IsShowing = true;

            // GetPersistentEventCount counts only listeners assigned in the inspector. A panel
            // with only runtime AddListener handlers therefore falls back to SetActive.
            if (OnShow != null && OnShow.GetPersistentEventCount() > 0)
            {
                OnShow.Invoke();
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            IsShowing = false;

            if (OnHide != null && OnHide.GetPersistentEventCount() > 0)
            {
                OnHide.Invoke();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Toggle()
        {
            if (IsShowing)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void ChangeState(string newState)
        {
            // UIPanelController handles UISetStateEvent by applying the new state to every panel
            // it knows.
            eventDispatcher.DispatchEvent(new UISetStateEvent(newState));
        }

        public void DoAction(string action)
        {
            eventDispatcher.DispatchEvent(new UIActionEvent(action));
        }

        public void ShowSubPanel(string id)
        {
            // The controller matches id against UISubPanel.Type.
            eventDispatcher.DispatchEvent(new UIToggleSubPanelEvent(id, true));
        }

        public void HideSubPanel(string id)
        {
            eventDispatcher.DispatchEvent(new UIToggleSubPanelEvent(id, false));
        }

        public virtual void Initialize()
        {
            // Panels start deactivated, and only a later state or toggle makes them visible.
            // IsShowing is left unchanged.
            gameObject.SetActive(false);
            IsInitialized = true;

            if (OnInitialize != null && OnInitialize.GetPersistentEventCount() > 0)
            {
                OnInitialize.Invoke();
            }
        }
    }
}
