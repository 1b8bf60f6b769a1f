/*
 * Supplies the RMG460 instructions: one instruction entry for the RMG460 introduction, taken from
 * entryProvider whatever firstTime is.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class RMG460InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            // Because of the as cast, the list holds null if the returned entry is not an
            // InstructionEntry.
            return new List<IPlayableEntry>
            {
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.RMG460_Introduction) as InstructionEntry
            };
        }
    }
}
