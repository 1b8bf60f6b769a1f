/*
 * Published with the finished session's model when a play session ends or a persisted one is
 * replayed.
 */
using MelvoRio.CantWaitToLearn.PlaySession.Model;

using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.PlaySession.Events
{
    public class PlaySessionEndedEvent : AbstractEvent
    {        
        public PlaySessionModel PlaySessionModel { get; set; }
    }
}
