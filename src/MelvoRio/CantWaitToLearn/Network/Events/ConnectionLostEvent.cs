/*
 * Dispatched when the online check flips from online to offline.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Network.Events
{
  public class ConnectionLostEvent : AbstractEvent
  {
  }
}
