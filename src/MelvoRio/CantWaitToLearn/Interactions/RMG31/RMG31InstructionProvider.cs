/*
 * Supplies the RMG31 instructions as one introduction entry, the same whether or not firstTime is
 * set; if the stored entry is not an InstructionEntry, the as cast puts null in the list.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Localization;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    public class RMG31InstructionProvider : BaseInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            var instructionEntry =
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry,
                    MinigameInstructionHelper.RMG31_Introduction) as InstructionEntry;

            return new List<IPlayableEntry>
            {
                instructionEntry
            };
        }
    }
}
