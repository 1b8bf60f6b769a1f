using UnityEngine;

using Zenject;

namespace Syvovo.Events
{
	/// <summary>
	/// Base event
	/// </summary>
	public abstract class AbstractEvent
    {
        /// <summary>
        /// Getter to know if an event is cancelled
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Constructor for events
        /// </summary>
        protected AbstractEvent()
        {
            // Events start uncancelled. Only StopPropagation ever changes the flag, and it only
            // sets it.
            IsCancelled = false;
        }

		/// <summary>
		/// Stop all consequent event callbacks to get called
		/// </summary>
		public void StopPropagation()
        {
            // The setter is private, so once cancelled the event stays cancelled if it is
            // dispatched again.
            IsCancelled = true;
        }

		/// <summary>
		/// Useful cast function.
		/// </summary>
		public T Cast<T>() where T : AbstractEvent => this as T;

		/// <summary>
		/// A copy of the event; events with fields that must not be shared override it.
		/// </summary>
		public virtual AbstractEvent Clone() => (AbstractEvent)MemberwiseClone();

    }

	/// <summary>
	/// A global dispatcher injected in the container
	/// </summary>
	public class GlobalEventDispatcherInstaller : MonoInstaller
	{
		public override void InstallBindings()
		{
			// AsSingle shares one dispatcher across the container, and NonLazy builds it at
			// install time.
			Container.Bind<IEventDispatcher>().To<EventDispatcher>().AsSingle().NonLazy();
		}
	}
}
