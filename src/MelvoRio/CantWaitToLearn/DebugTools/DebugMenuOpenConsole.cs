/*
 * Button handler that toggles SRDebugger's panel on its Console tab. When it opens the panel, it
 * also dispatches SetDebugMenuActiveEvent(false) through the injected IEventDispatcher.
 */
using Syvovo.DebugMenu;
using Syvovo.Events;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class DebugMenuOpenConsole : MonoBehaviour
    {

        [Inject]
        protected IEventDispatcher eventDispatcher;

        protected Button button;

        // MonoBehaviour's

        protected void Awake()
        {
            // Searches children including inactive ones, so the button is found even when its
            // object starts disabled.
            this.button = GetComponentInChildren<Button>(true);
            this.button.onClick.AddListener(this.OnPressed);
        }

        // Private

        protected void OnPressed()
        {

            if (!SRDebug.Instance.IsDebugPanelVisible)
            {
                SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, false);
                this.eventDispatcher.DispatchEvent(new SetDebugMenuActiveEvent(false));
            }
            else
            {
                SRDebug.Instance.HideDebugPanel();
            }
            

            
        }

    }
}
