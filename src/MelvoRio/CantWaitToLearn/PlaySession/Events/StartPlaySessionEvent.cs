/*
 * Request to start a play session; the controller uses At, UserProfileData and ProgrammeId, and
 * ignores the request when the profile has no PlayerGuid.
 */
using System;

using MelvoRio.CantWaitToLearn.PlaySession.Model;
using MelvoRio.CantWaitToLearn.User.Models;

using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.PlaySession.Events
{
    public class StartPlaySessionEvent : AbstractEvent
    {        
        public DateTime At { get; set; }

        public UserProfileData UserProfileData { get; set; }

        public UserProgressData UserProgressData { get; set; }

        public string ProgrammeId { get; set; }
    }
}
