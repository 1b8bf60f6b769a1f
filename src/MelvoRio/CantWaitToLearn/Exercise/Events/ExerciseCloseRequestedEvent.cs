/*
 * An empty AbstractEvent subclass with no payload; only its type carries meaning.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Exercise.Events
{
	public class ExerciseCloseRequestedEvent : AbstractEvent
	{
	}
}
