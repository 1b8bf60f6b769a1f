/*
 * Published with the new session's model after the controller starts a play session for a player.
 */
using MelvoRio.CantWaitToLearn.PlaySession.Model;
using MelvoRio.CantWaitToLearn.User.Models;

using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.PlaySession.Events
{
    public class PlaySessionStartedEvent : AbstractEvent
    {        
        public PlaySessionModel PlaySessionModel { get; set; }
    }
}
