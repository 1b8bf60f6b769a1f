/*
 * Supplies this minigame's instruction entries. On a first run it gives MG1000_Introduction and
 * MG1000_SOUND_NUM_Introduction. On every run it then appends the voiced target number.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000c
{
    public class MG1000cInstructionProvider : MathInstructionProvider
    {
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            var entries = new List<IPlayableEntry>();

            if (firstTime)
            {
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG1000_Introduction) as InstructionEntry);
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG1000_SOUND_NUM_Introduction) as InstructionEntry);
            }
            // The "targetNumber" value comes from MG1000cInteractionController, which sets it to
            // data.Objective during generation.
            entries.Add(GetPlayableAudioVar("targetNumber"));
            return entries;
        }
    }
}
