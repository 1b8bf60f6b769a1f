/*
 * Three event types carrying UI commands: an action name, a new state name, and a sub-panel id
 * with an active flag. Each Clone builds a fresh event from the same field values.
 */
namespace Syvovo.UIPanel
{
	using Syvovo.Events;


	public class UIActionEvent : AbstractEvent 
	{
		public string Action;

		public UIActionEvent(string action)
		{
			Action = action;
		}

		public override AbstractEvent Clone()
		{
			return new UIActionEvent(Action);
		}
	}


	public class UISetStateEvent : AbstractEvent 
	{
		public string NewState;

		public UISetStateEvent(string newState)
		{
			NewState = newState;
		}

		public override AbstractEvent Clone()
		{
			return new UISetStateEvent(NewState);
		}
	}


	public class UIToggleSubPanelEvent : AbstractEvent 
	{
		public string ID;
		public bool IsActive;

		public UIToggleSubPanelEvent(string id, bool isActive)
		{
			ID = id;
			IsActive = isActive;
		}

		public override AbstractEvent Clone()
		{
			return new UIToggleSubPanelEvent(ID, IsActive);
		}
	}
}
