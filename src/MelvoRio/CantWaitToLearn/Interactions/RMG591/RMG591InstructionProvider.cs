/*
 * Supplies this minigame's instructions as a one-item list with the RMG591 introduction, whatever
 * firstTime is. The as cast yields a null item if the entry is not an InstructionEntry.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>
            {
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.RMG591_Introduction) as InstructionEntry
            };
        }
    }
}
