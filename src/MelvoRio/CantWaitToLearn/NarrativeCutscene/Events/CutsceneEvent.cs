/*
 * Requests a cutscene by id, with optional callbacks that the controller calls on completion or
 * cancellation.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Events
{
    public class CutsceneEvent : AbstractEvent
    {
        public string CutsceneId;
        public Action OnCompleted;
        public Action OnCancelled;

        public CutsceneEvent(string cutsceneId, Action onCompleted = null, Action onCancelled = null)
        {
            CutsceneId = cutsceneId;
            OnCompleted = onCompleted;
            OnCancelled = onCancelled;
        }

        public override AbstractEvent Clone()
        {
            // Clone copies only the id, so a cloned event has null callbacks.
            return new CutsceneEvent(CutsceneId);
        }
    }
}
