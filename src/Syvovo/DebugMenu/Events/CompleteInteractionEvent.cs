/*
 * An event that carries no data beyond the cancel flag.
 */
using UnityEngine;

using Syvovo.Events;

namespace Syvovo.DebugMenu.Events
{
	public class CompleteInteractionEvent : AbstractEvent
	{
		public CompleteInteractionEvent()
		{

		}
	}
}
