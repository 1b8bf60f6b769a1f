/*
 * Supplies the MG15010 instruction entries. The introduction entry is included only on a first
 * play, so later plays start with an empty list.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15010
{
    public class MG15010InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            List<IPlayableEntry> entries = new List<IPlayableEntry>();
            if (firstTime)
            {
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG15010_Introduction) as InstructionEntry);
            }

            return entries;
        }
    }
}
