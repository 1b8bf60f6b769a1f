/*
 * Builds the instruction list for this minigame. On the first play it holds the single
 * introduction entry fetched from entryProvider; otherwise it comes back empty.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15020
{
    public class MG15020InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            List<IPlayableEntry> instructionEntries = new List<IPlayableEntry>();

            if (firstTime)
            {
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG15020_Introduction) as InstructionEntry);
            }
            
            return instructionEntries;
        }
    }
}
