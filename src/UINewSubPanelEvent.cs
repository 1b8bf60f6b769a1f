/*
 * An event that carries a sub-panel and whether that sub-panel starts active.
 */
using Syvovo.Events;
using Syvovo.UIPanel;

public class UINewSubPanelEvent : AbstractEvent
{
    public UISubPanel SubPanel;
    public bool DefaultIsActive;

    public UINewSubPanelEvent(UISubPanel subpanel, bool defaultIsActive)
    {
        SubPanel = subpanel;
        DefaultIsActive = defaultIsActive;
    }

    /// <summary>
    /// The copy refers to the same sub-panel object, not a duplicate of it.
    /// </summary>
    public override AbstractEvent Clone()
    {
        return new UINewSubPanelEvent(SubPanel, DefaultIsActive);
    }
}
