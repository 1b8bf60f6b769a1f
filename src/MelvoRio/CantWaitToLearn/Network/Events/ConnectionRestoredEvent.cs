/*
 * Dispatched when the online check flips from offline to online.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Network.Events
{
  public class ConnectionRestoredEvent : AbstractEvent
  {
  }
}
