/*
 * A panel visible only in the states listed in ActiveStates. ApplyState tracks its own _isShowing
 * flag and calls Show or Hide only when state membership changes.
 */
using System.Collections.Generic;
using Syvovo.Events;
using UnityEngine;

namespace Syvovo.UIPanel
{
    public class UIPanel : AbstractUIPanel
    {
        [SerializeField] public List<string> ActiveStates;

        protected bool _isShowing;

        public bool HasState(string state)
        {
            // A null list means the panel belongs to no state.
            return ActiveStates != null && ActiveStates.Contains(state);
        }

        public void ApplyState(string state)
        {
            // Example: with ActiveStates {"Menu"} and _isShowing false, ApplyState("Game") does
            // nothing and ApplyState("Menu") calls Show.
            if (_isShowing == HasState(state))
            {
                return;
            }

            _isShowing = HasState(state);
            if (_isShowing)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }
}
