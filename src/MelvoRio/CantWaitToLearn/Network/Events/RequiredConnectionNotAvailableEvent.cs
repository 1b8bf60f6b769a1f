/*
 * Payload-free event announcing that a required network connection is unavailable.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Network.Events
{
  public class RequiredConnectionNotAvailableEvent : AbstractEvent
  {
  }
}
