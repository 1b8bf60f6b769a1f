/*
 * Supplies the book interaction's instructions as a list holding one entry, looked up by an
 * injected instruction entry id.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{
    public class RMGBookInstructionProvider : MathInstructionProvider
    {
        [Inject] private readonly string instructionEntryId;
        
        /// <summary>
        /// firstTime is ignored, so the list always has one element; that element is null when the
        /// looked-up entry is not an InstructionEntry, because the cast uses as.
        /// </summary>
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>
            {
                entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, instructionEntryId) as InstructionEntry
            };
        }
    }
}
