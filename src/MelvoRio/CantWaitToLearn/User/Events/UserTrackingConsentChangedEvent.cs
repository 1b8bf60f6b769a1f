using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.User.Events
{
    /// <summary>
    /// We want the data of players with tracking consent only, we need to make sure that we are not collecting any data if they
    /// don't have tracking consents
    /// </summary>
    public class UserTrackingConsentChangedEvent : AbstractEvent
    {
        /// <summary>
        /// Consents is the new value; when false, no further data should be collected for this
        /// player.
        /// </summary>
        public Guid PlayerGuid { get; set; }
        public bool Consents { get; set; }
    }
}
