/*
 * Builds the spoken instruction sequences for the MG3000 word problems and picks the sequence by
 * the runtime type of the injected launcher. Fixed instruction entries are interleaved with the
 * audio variables targetNumber1 and targetNumber2, which the controllers set from the equation
 * numbers. GetInstructionEntries covers phase 1, and the controllers request
 * GetPhaseTwoInstructionEntries when phase 2 begins.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class WordProblemInstructionProvider : MathInstructionProvider
    {
        /// <summary>
        /// WordProblemInteractionLauncher.BindInstructionProvider binds this for this class only,
        /// so it is the launcher that started the interaction.
        /// </summary>
        [Inject] private WordProblemInteractionLauncher launcher;

        /// <summary>
        /// The MG3000 check runs first, so a launcher matching both types gets the MG3000 sequence.
        /// Any other launcher gets an empty list, including MG3020InteractionLauncher, which
        /// derives directly from WordProblemInteractionLauncher. The result does not depend on
        /// firstTime.
        /// </summary>
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            List<IPlayableEntry> instructionEntries = new List<IPlayableEntry>();
            if (launcher is MG3000InteractionLauncher)
            {
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Step1_Introduction1) as InstructionEntry);
                // Each number variable follows the introduction entry that leads into it:
                // introduction 1, first number, introduction 2, second number.
                instructionEntries.Add(GetPlayableAudioVar("targetNumber1"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Step1_Introduction2) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber2"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_More) as InstructionEntry);
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Step1_Instruction1) as InstructionEntry);
            }
            else if (launcher is MG3010InteractionLauncher)
            {
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_Step1_Introduction1) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber1"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_Step1_Introduction2) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber2"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_ToJoy) as InstructionEntry);
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_Step1_Instruction1) as InstructionEntry);
            }
            return instructionEntries;
        }

        /// <summary>
        /// Always opens with the correct-answer feedback entry. The total is seven entries for
        /// MG3000, six for MG3010, and only the feedback entry for any other launcher.
        /// </summary>
        public List<IPlayableEntry> GetPhaseTwoInstructionEntries()
        {
            List<IPlayableEntry> instructionEntries = new List<IPlayableEntry>();
            instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Feedback_Correct) as InstructionEntry);
            if (launcher is MG3000InteractionLauncher)
            {
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Step2_Introduction1) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber1"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Step2_Introduction2) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber2"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_More) as InstructionEntry);
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3000_Step2_Instruction1) as InstructionEntry);
            }
            else if (launcher is MG3010InteractionLauncher)
            {
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_Step2_Introduction1) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber1"));
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_Step2_Introduction2) as InstructionEntry);
                instructionEntries.Add(GetPlayableAudioVar("targetNumber2"));
                // Unlike the MG3000 branch, no extra entry sits between the second number and the
                // instruction.
                instructionEntries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG3010_Step2_Instruction1) as InstructionEntry);
            }
            return instructionEntries;
        }
    }
}
