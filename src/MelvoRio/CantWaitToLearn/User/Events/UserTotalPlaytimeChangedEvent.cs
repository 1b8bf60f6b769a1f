/*
 * Event reporting a change in a player's total playtime, carrying the player's Guid with the old
 * and new totals.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.User.Events
{
    public class UserTotalPlaytimeChangedEvent : AbstractEvent
    {
        public Guid PlayerGuid { get; set; }
        public TimeSpan OldPlaytime { get; set; }
        public TimeSpan NewPlaytime { get; set; }
    }
}
