/*
 * Supplies this minigame's instructions as a one-item list with the RMG600 introduction, whatever
 * firstTime is. The as cast yields a null item if the entry is not an InstructionEntry.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    public class RMG600InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>
            {
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.RMG600_Introduction) as InstructionEntry
            };
        }
    }
}
