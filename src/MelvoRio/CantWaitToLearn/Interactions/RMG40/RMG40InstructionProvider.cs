/*
 * Returns the RMG40 minigame's instruction list as a single entry: the RMG40 introduction
 * instruction, fetched from the entry provider and cast to InstructionEntry.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG40
{
	public class RMG40InstructionProvider : BaseInstructionProvider
	{
		public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
		{
			return new List<IPlayableEntry>()
			{
				entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry,
					MinigameInstructionHelper.RMG40_Introduction) as InstructionEntry
			};
		}
	}
}
