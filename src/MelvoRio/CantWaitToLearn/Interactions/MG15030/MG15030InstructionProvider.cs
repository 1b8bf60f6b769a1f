/*
 * Supplies this minigame's instruction entries. On a first visit it returns one introduction entry
 * fetched from the entry provider; otherwise it returns an empty list.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    public class MG15030InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            var entries = new List<IPlayableEntry>();

            if (firstTime)
            {
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG15020_Introduction) as InstructionEntry);
            }

            return entries;
        }
    }
}
