/*
 * Supplies the instruction entries shown before the MG15000 minigame. On a first play the list
 * holds the single introduction entry; otherwise it comes back empty.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class MG15000InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            List<IPlayableEntry> entries = new List<IPlayableEntry>();
            if (firstTime)
            {
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG15000_Introduction) as InstructionEntry);
            }

            return entries;
        }
    }
}
