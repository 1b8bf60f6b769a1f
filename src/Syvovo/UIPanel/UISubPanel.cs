/*
 * A panel tagged with a Type string that UIPanelController matches against sub-panel IDs.
 */
using Syvovo.Events;
using UnityEngine;

namespace Syvovo.UIPanel
{
    public class UISubPanel : AbstractUIPanel
    {
        [Header("--- Sub-Panel Configuration ---")] [SerializeField]
        public string Type;
    }
}
