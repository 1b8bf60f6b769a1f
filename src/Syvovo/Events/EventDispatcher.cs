using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvovo.Events
{
	/// <summary>
	/// Keeps the listeners of each event type and calls them in the order they were added,
	/// until one of them stops the event's propagation.
	/// </summary>
	public class EventDispatcher : IEventDispatcher
	{
		private readonly Dictionary<Type, List<(Delegate listener, Action<AbstractEvent> call)>> listeners =
			new Dictionary<Type, List<(Delegate listener, Action<AbstractEvent> call)>>();

		public void Destroy()
		{
			listeners.Clear();
		}

		public bool AddEventListener<T>(Action<T> evtListener) where T : AbstractEvent
		{
			if (evtListener == null)
				return false;
			if (!listeners.TryGetValue(typeof(T), out var list))
				listeners[typeof(T)] = list = new List<(Delegate listener, Action<AbstractEvent> call)>();
			if (list.Any(entry => entry.listener.Equals(evtListener)))
				return false;
			list.Add((evtListener, evt => evtListener((T)evt)));
			return true;
		}

		public bool RemoveEventListener<T>(Action<T> evtListener) where T : AbstractEvent
		{
			return listeners.TryGetValue(typeof(T), out var list)
			       && list.RemoveAll(entry => entry.listener.Equals(evtListener)) > 0;
		}

		public bool RemoveAllEventListeners<T>() where T : AbstractEvent
		{
			return listeners.Remove(typeof(T));
		}

		public void DispatchEvent<T>(T evt) where T : AbstractEvent
		{
			if (evt == null || !listeners.TryGetValue(evt.GetType(), out var list))
				return;
			// Listeners added or removed by a listener take effect from the next dispatch.
			foreach (var entry in list.ToArray())
			{
				if (evt.IsCancelled)
					break;
				entry.call(evt);
			}
		}

		public bool HasEventListener<T>() where T : AbstractEvent
		{
			return listeners.TryGetValue(typeof(T), out var list) && list.Count > 0;
		}
	}
}
