/*
 * Event carrying a player's Guid, their programme and a grade number when that player's grade
 * changes.
 */
using System;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.User.Events
{
    public class UserGradeChangedEvent : AbstractEvent
    {
        public Guid PlayerGuid { get; set; }
        public Programme.Model.Programme Programme { get; set; }
        public int GradeNumber { get; set; }
    }
}
