/*
 * Supplies the RMG440 instruction entries; GetInstructionEntries returns a new empty list whatever
 * firstTime is, so no instruction entry is supplied.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
    public class RMG440InstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return new List<IPlayableEntry>();
        }
    }
}
