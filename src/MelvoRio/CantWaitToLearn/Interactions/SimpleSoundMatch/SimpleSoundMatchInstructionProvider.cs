/*
 * Gives the instruction as a single entry looked up by the injected id. It ignores firstTime, so
 * the same entry is returned on every call.
 */
using System.Collections.Generic;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public class SimpleSoundMatchInstructionProvider : MathInstructionProvider
    {
        /// <summary>
        /// The launcher binds this string only for injection into this class.
        /// </summary>
        [Inject] private readonly string instructionEntryId;

        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>
            {
                entryProvider.GetEntry(
                    EntryDataProvider.EntryType.InstructionEntry,
                    instructionEntryId
                )
            };
        }

    }
    
}
