/*
 * Listener registry keyed by event type. Listeners are Action<T> where T derives from
 * AbstractEvent, and the add and remove calls return a bool.
 */
using System;


namespace Syvovo.Events
{
	/// <summary>
	/// Interface for event dispatchers.
	/// </summary>
	public interface IEventDispatcher
	{
		void Destroy();
		
		bool AddEventListener<T>(Action<T> evtListener) where T : AbstractEvent;
		
		bool RemoveEventListener<T>(Action<T> evtListener) where T : AbstractEvent;
		
		bool RemoveAllEventListeners<T>() where T : AbstractEvent;
		
		void DispatchEvent<T>(T evt) where T : AbstractEvent;
		
		bool HasEventListener<T>() where T : AbstractEvent;
	}
}
