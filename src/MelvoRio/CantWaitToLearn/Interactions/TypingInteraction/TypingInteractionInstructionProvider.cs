/*
 * Supplies one instruction entry looked up by the injected instructionEntryId. It ignores
 * firstTime, so the same instruction plays every time.
 */
using System.Collections.Generic;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public class TypingInteractionInstructionProvider : MathInstructionProvider
    {
        [Inject] private readonly string instructionEntryId;
        
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>
            {
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, instructionEntryId) as InstructionEntry
            };
        }
    }
}
