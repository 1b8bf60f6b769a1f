/*
 * Supplies the RMG35 instructions as a single introduction entry fetched from the entry provider,
 * returning the same list whether or not firstTime is set.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35InstructionProvider : BaseInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>()
            {
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.RMG35_Introduction) as InstructionEntry
            };
        }
    }
}
