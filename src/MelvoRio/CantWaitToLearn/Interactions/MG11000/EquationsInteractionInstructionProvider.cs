/*
 * Chooses the first-run introduction from the runtime type of the launcher that started the scene.
 * On later runs it returns an empty list.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;

namespace MelvoRio.CantWaitToLearn.Interactions.MG11000
{
    public class EquationsInteractionInstructionProvider : MathInstructionProvider
    {
        /// <summary>
        /// The launcher binds itself for this class only, so this field holds the concrete launcher
        /// subclass.
        /// </summary>
        [Inject] private EquationsInteractionLauncher launcher;

        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            var entries = new List<IPlayableEntry>();

            if (firstTime)
            {
                // The cases are sibling classes, so their order does not matter.
                switch (launcher)
                {
                    case MG11010InteractionLauncher x:
                        entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG11010_Introduction) as InstructionEntry);
                        break;
                    case MG11040InteractionLauncher x:
                        entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG11040_Introduction) as InstructionEntry);
                        break;
                    case MG11050InteractionLauncher x:
                        entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG11050_Introduction) as InstructionEntry);
                        break;
                    // MG11000InteractionLauncher, the base launcher and any other subclass all
                    // fall here and get MG11000_Introduction.
                    default:
                        entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG11000_Introduction) as InstructionEntry);
                        break;
                }
            }
            return entries;
        }
    }
}
