/*
 * Request to end the current play session; the controller passes At to EndSession as the end time.
 */
using System;

using MelvoRio.CantWaitToLearn.PlaySession.Model;
using MelvoRio.CantWaitToLearn.User.Models;

using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.PlaySession.Events
{
    public class EndPlaySessionEvent : AbstractEvent
    {        
        public DateTime At { get; set; }
    }
}
