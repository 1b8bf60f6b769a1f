/*
 * Keeps UIPanel and UISubPanel instances in step with a current state string and with named
 * sub-panel toggles. Awake collects and initialises panels already under this object and then
 * applies DefaultState. Start subscribes to the dispatcher's state and sub-panel events, and
 * OnDestroy unsubscribes. SetState and ToggleSubPanel first instantiate any matching prefab under
 * PanelsParent and remove it from its prefab list, so each prefab is instantiated at most once.
 * They then show or hide the matching instances. When this object's children change after Awake,
 * it rescans them.
 */
using Syvovo.Events;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Syvovo.UIPanel
{
    public class UIPanelController : MonoBehaviour
    {
        /// <summary>
        /// Empty means no state is applied during Awake.
        /// </summary>
        [SerializeField] public string DefaultState = "";

        public string CurrentState { get; protected set; }

        [SerializeField] public List<string> DefaultActiveSubPanels;
        [SerializeField] public List<UIPanel> PanelsPrefabs;
        [SerializeField] public List<UISubPanel> SubPanelsPrefabs;
        [SerializeField] public Transform PanelsParent;

        protected List<UIPanel> instantiatedPanels;
        protected List<UISubPanel> instantiatedSubPanels;
        protected bool isInitialized;

        [Inject] protected IEventDispatcher eventDispatcher;

        private void Awake()
        {
            instantiatedPanels = new List<UIPanel>();
            instantiatedSubPanels = new List<UISubPanel>();

            // Set before InitializePanels so that each panel initialised there immediately
            // receives the default state.
            CurrentState = DefaultState;
            InitializePanels();
            if (!string.IsNullOrEmpty(DefaultState))
            {
                SetState(DefaultState);
            }
            // Set last, so a child change caused by instantiation during Awake does not start a
            // rescan.
            isInitialized = true;
        }

        private void Start()
        {
            // Events dispatched before Start are not received.
            AddEventListeners();
        }

        private void OnDestroy()
        {
            RemoveEventListeners();
        }

        protected void OnTransformChildrenChanged()
        {
            if (!isInitialized)
            {
                return;
            }

            // Picks up panels added as children, for example prefabs instantiated under this
            // object.
            InitializePanels();
        }

        protected void AddEventListeners()
        {
            eventDispatcher.AddEventListener<UINewSubPanelEvent>(HandleNewSubPanel);
            eventDispatcher.AddEventListener<UISetStateEvent>(HandleGameStateChange);
            eventDispatcher.AddEventListener<UIToggleSubPanelEvent>(HandleToggleSubPanel);
        }

        protected void RemoveEventListeners()
        {
            eventDispatcher.RemoveEventListener<UINewSubPanelEvent>(HandleNewSubPanel);
            eventDispatcher.RemoveEventListener<UISetStateEvent>(HandleGameStateChange);
            eventDispatcher.RemoveEventListener<UIToggleSubPanelEvent>(HandleToggleSubPanel);
        }

        protected void HandleNewSubPanel(AbstractEvent evt)
        {
            var newSubPanelEvent = (UINewSubPanelEvent)evt;
            instantiatedSubPanels.Add(newSubPanelEvent.SubPanel);
            // Initialize deactivates the sub-panel. It is shown only if the event marks it active
            // by default.
            newSubPanelEvent.SubPanel.Initialize();

            if (newSubPanelEvent.DefaultIsActive)
            {
                ToggleSubPanel(newSubPanelEvent.SubPanel.Type, true);
            }
        }

        protected void HandleGameStateChange(AbstractEvent evt)
        {
            var stateEvent = (UISetStateEvent)evt;
            SetState(stateEvent.NewState);
        }

        protected void HandleToggleSubPanel(AbstractEvent evt)
        {
            var subPanelEvent = (UIToggleSubPanelEvent)evt;
            ToggleSubPanel(subPanelEvent.ID, subPanelEvent.IsActive);
        }

        protected void InitializePanels()
        {
            // Both lists are rebuilt from this object's descendants, inactive ones included.
            instantiatedPanels.Clear();
            instantiatedSubPanels.Clear();

            instantiatedPanels.AddRange(GetComponentsInChildren<UIPanel>(true));
            for (int i = 0; i < instantiatedPanels.Count; i++)
            {
                // Only panels not yet initialised get initialised and receive CurrentState. A
                // rescan therefore leaves the visibility of existing panels alone.
                if (!instantiatedPanels[i].IsInitialized)
                {
                    instantiatedPanels[i].Initialize();
                    if (!string.IsNullOrEmpty(CurrentState))
                    {
                        instantiatedPanels[i].ApplyState(CurrentState);
                    }
                }
            }

            instantiatedSubPanels.AddRange(GetComponentsInChildren<UISubPanel>(true));
            for (int i = 0; i < instantiatedSubPanels.Count; i++)
            {
                if (!instantiatedSubPanels[i].IsInitialized)
                {
                    instantiatedSubPanels[i].Initialize();
                    // Goes through ToggleSubPanel, which also instantiates any prefab of that Type
                    // and shows every instance that has it.
                    if (DefaultActiveSubPanels.Contains(instantiatedSubPanels[i].Type))
                    {
                        ToggleSubPanel(instantiatedSubPanels[i].Type, true);
                    }
                }
            }
        }

        private void SetState(string state)
        {
            CurrentState = state;

            // The index is advanced only when nothing is removed, because RemoveAt shifts the next
            // prefab into slot i. Example: prefabs [A(Menu), B(Game), C(Menu)] with state Menu. A
            // is cloned and removed, giving [B,C]. B is skipped. C is cloned and removed, leaving
            // [B].
            for (int i = 0; i < PanelsPrefabs.Count; )
            {
                if (PanelsPrefabs[i].HasState(state))
                {
                    UIPanel uiPanel = GameObject.Instantiate(PanelsPrefabs[i].gameObject).GetComponent<UIPanel>();
                    // Passing false keeps the prefab's local layout rather than its world
                    // position.
                    uiPanel.transform.SetParent(PanelsParent, false);
                    // Parenting the clone can trigger OnTransformChildrenChanged, which rescans
                    // and may already have listed it. The check keeps it from being listed twice.
                    if (!instantiatedPanels.Contains(uiPanel))
                    {
                        instantiatedPanels.Add(uiPanel);
                    }
                    PanelsPrefabs.RemoveAt(i);
                    // A rescan may already have initialised the clone.
                    if (!uiPanel.IsInitialized)
                    {
                        uiPanel.Initialize();
                    }
                }
                else
                {
                    ++i;
                }
            }

            for (int i = 0; i < instantiatedPanels.Count; i++)
            {
                // New clones were hidden by Initialize, so this is where panels that have the
                // state get shown.
                instantiatedPanels[i].ApplyState(state);
            }
        }

        private void ToggleSubPanel(string id, bool isActive)
        {
            for (int i = 0; i < SubPanelsPrefabs.Count;)
            {
                // A matching prefab is instantiated on the first request for its Type, even when
                // isActive is false.
                if (SubPanelsPrefabs[i].Type == id)
                {
                    UISubPanel uiPanel = GameObject.Instantiate(SubPanelsPrefabs[i].gameObject).GetComponent<UISubPanel>();
                    uiPanel.transform.SetParent(PanelsParent, false);
                    instantiatedSubPanels.Add(uiPanel);
                    SubPanelsPrefabs.RemoveAt(i);
                    uiPanel.Initialize();
                }
                else
                {
                    ++i;
                }
            }

            for (int i = 0; i < instantiatedSubPanels.Count; i++)
            {
                UISubPanel subPanel = instantiatedSubPanels[i];

                // Every instance with the matching Type is shown or hidden, not just the first.
                if (subPanel.Type == id)
                {
                    if (isActive)
                    {
                        subPanel.Show();
                    }
                    else
                    {
                        subPanel.Hide();
                    }
                }
            }
        }
    }
}
