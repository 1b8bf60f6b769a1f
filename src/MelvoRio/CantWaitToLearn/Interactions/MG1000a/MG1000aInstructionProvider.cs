/*
 * Builds the spoken instruction list for this minigame. On a first run it queues
 * MG1000_Introduction and then MG1000_OBJECT_NUM_Introduction. On later runs it returns an empty
 * list.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000a
{
    public class MG1000aInstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            
            var entries = new List<IPlayableEntry>();

            // Nothing is appended outside this branch, unlike the b and c providers, so a repeat
            // run gets no entries at all.
            if (firstTime)
            {
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG1000_Introduction) as InstructionEntry);
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG1000_OBJECT_NUM_Introduction) as InstructionEntry);
            }
            return entries;
        }
    }
}
