/*
 * Builds the lists of playable audio entries that interactions play as instructions. Entry and its
 * subclasses wrap content data into audio references, subtitles and a content library id. Some
 * take those values at construction, while others read them from the wrapped data on every access.
 * Instruction providers turn ids into entries through EntryDataProvider. The generic provider
 * resolves a list of instruction references set beforehand. The math providers keep string and
 * playable variables, which must be set before the entries that read them are requested.
 */
using RSG;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.MG22000;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions
{
    public class BaseInstructionProvider
    {
        [Inject] protected EntryDataProvider entryProvider;

        /// <summary>
        /// The base supplies no entries and returns null rather than an empty list.
        /// </summary>
        public virtual List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            return null;
        }
    }
    
    public class GenericInteractionInstructionProvider : BaseInstructionProvider
    {
        /// <summary>
        /// Null until SetInstructionIds is called.
        /// </summary>
        private List<InstructionReference> narratorInstructionReferences;

        public void SetInstructionIds(List<InstructionReference> narratorInstructionReferences)
        {
            this.narratorInstructionReferences = narratorInstructionReferences;
        }

        /// <summary>
        /// Returns an empty list when no references were set; ids that resolve to nothing are added
        /// as null entries.
        /// </summary>
        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            List<IPlayableEntry> entries = new List<IPlayableEntry>();

            // Play explanation reference
            if (narratorInstructionReferences != null)
            {
                foreach (var instructionReference in narratorInstructionReferences)
                {
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, instructionReference.InstructionEntryId) as InstructionEntry);
                }
            }

            return entries;
        }
    }

    public class MathInstructionProvider : BaseInstructionProvider
    {
        /// <summary>
        /// A missing key and a key stored as an empty string both give an empty string and log a
        /// warning.
        /// </summary>
        public string GetInstructionVar(string key)
        {
            string output = "";
            if (minigameInstructionVars.ContainsKey(key))
                output = minigameInstructionVars[key];
            if (output == "")
                Debug.LogWarning("Missing audio variable");

            return output;
        }

        public void SetInstructionVar(string key, object value)
        {
            // Values are stored as their ToString text; a later set replaces the earlier value
            // under the same key.
            minigameInstructionVars[key] = value.ToString();
        }

        public void SetPlayableAudioVar(string key, int number)
        {
            // Stores whatever the number lookup gives, which is null when no entry has that
            // number.
            minigamePlayableInstructionVars[key] = entryProvider.GetNumberEntry(number);
        }

        public void SetPlayableAudioVar(string key, IPlayableEntry playable)
        {
            minigamePlayableInstructionVars[key] = playable;
        }

        /// <summary>
        /// Unlike the string variables, a missing playable is an error rather than a default.
        /// </summary>
        public IPlayableEntry GetPlayableAudioVar(string key)
        {
            if (minigamePlayableInstructionVars.TryGetValue(key, out var playable))
            {
                return playable;
            }
            else throw new KeyNotFoundException($"The playable audio var {key} has not been set!");
        }

        /// <summary>
        /// Both dictionaries belong to the provider instance and nothing in this class clears them.
        /// </summary>
        private Dictionary<string, string> minigameInstructionVars = new Dictionary<string, string>();
        private IDictionary<string, IPlayableEntry> minigamePlayableInstructionVars = new Dictionary<string, IPlayableEntry>();
    }

    [Serializable]
    public abstract class Entry : IPlayableEntry
    {
        /// <summary>
        /// Write-only: assigning one reference replaces AudioReferences with a one-element array
        /// holding it.
        /// </summary>
        public virtual AudioReference AudioReference
        {
            set { AudioReferences = new AudioReference[] { value }; }
        }

        public virtual IEnumerable<AudioReference> AudioReferences { get; set; }
        public virtual string Subtitles { get; set; }
        public virtual string EntryId { get; set; }
        /// <summary>
        /// Subclasses that use other media set this in their constructors or override it.
        /// </summary>
        public virtual string ContentLibraryId { get; protected set; } = "audio";
    }

    [Serializable]
    public class InstructionEntry : Entry
    {
    }

    [Serializable]
    public class NumberEntry : Entry
    {
        public int Number { get; set; }

        /// <summary>
        /// Forwards to AudioReference, so assigning Audio also yields a one-element
        /// AudioReferences.
        /// </summary>
        public AudioReference Audio
        {
            set { AudioReference = value; }
        }
    }

    [Serializable]
    public class WordEntry : Entry
    {
        public WordData Word { get; }

        public WordEntry()
        {
        }

        /// <summary>
        /// Spelling and audio are read here once, so later reassigning them on the word does not
        /// change this entry; the parameterless constructor leaves Word null and the library at its
        /// default.
        /// </summary>
        public WordEntry(WordData word)
        {
            Word = word;
            Subtitles = word.Spelling;
            AudioReference = word.Audio;
            ContentLibraryId = "words-media";
        }
    }

    [Serializable]
    public class SentenceEntry : Entry
    {
        public SentenceData Sentence { get; }

        public SentenceEntry()
        {
        }

        public SentenceEntry(SentenceData sentence)
        {
            Sentence = sentence;
            Subtitles = sentence.Text;
            AudioReference = sentence.Audio;
            ContentLibraryId = "sentences-media";
        }
    }

    /// <summary>
    /// Plays a word as its phonemes. AudioReferences is rebuilt from Word.Breakdown on every
    /// enumeration, giving one phoneme audio per breakdown item, and Subtitles is left unset.
    /// </summary>
    public class PhonemicAudioWordPresenter : Entry
    {
        public WordData Word { get; set; }

        public override IEnumerable<AudioReference> AudioReferences
        {
            get { return Word.Breakdown.Select(breakdown => breakdown.Phoneme.Audio); }
        }

        public override string ContentLibraryId
        {
            get { return "words-media"; }
        }

        public PhonemicAudioWordPresenter(WordData word)
        {
            Word = word;
        }
    }

    [Serializable]
    public class BookAudioEntry : Entry
    {
        public BookAudioEntry()
        {
            Subtitles = "";
            ContentLibraryId = "books-media";
        }
    }

    [Serializable]
    public class AudioCueEntry : Entry
    {
        public AudioCueEntry()
        {
            Subtitles = "";
            ContentLibraryId = "interaction-media";
        }
    }

    [Serializable]
    public class PhonicEntry : Entry
    {
        public PhonicData Phonic { get; }

        public override IEnumerable<AudioReference> AudioReferences
        {
            // Built from Phonic on every read, unlike the values WordEntry takes in its
            // constructor.
            get { return new AudioReference[] { Phonic.Audio }; }
        }

        public override string Subtitles
        {
            get { return Phonic.PhoneticNotation; }
        }

        public override string ContentLibraryId
        {
            get { return "words-media"; }
        }

        public PhonicEntry(PhonicData phonic)
        {
            Phonic = phonic;
        }
    }

    [Serializable]
    public class LetterSoundEntry : Entry
    {
        public LetterData Letter { get; }

        public LetterSoundEntry()
        {
        }

        /// <summary>
        /// Pairs the letter's sound audio with its lowercase form as subtitles; LetterNameEntry
        /// below pairs the same subtitle with the name audio.
        /// </summary>
        public LetterSoundEntry(LetterData letter)
        {
            Letter = letter;
            AudioReference = Letter.SoundAudio;
            Subtitles = Letter.Lowercase;
            ContentLibraryId = "words-media";
        }
    }

    [Serializable]
    public class LetterNameEntry : Entry
    {
        public LetterData Letter { get; }

        public override IEnumerable<AudioReference> AudioReferences
        {
            get { return new AudioReference[] { Letter.NameAudio }; }
        }

        public override string Subtitles
        {
            get { return Letter.Lowercase; }
        }

        public override string ContentLibraryId
        {
            get { return "words-media"; }
        }

        public LetterNameEntry(LetterData letter)
        {
            Letter = letter;
        }
    }

    [Serializable]
    public class CardEntry : Entry
    {
    }

    [Serializable]
    public class CharacterEntry : Entry
    {
    }

    #region MinigameInstructionProviders

    public class MG22000SeriesInstructionProvider : MathInstructionProvider
    {
        /// <summary>
        /// The concrete type of this injected launcher selects the introduction.
        /// </summary>
        [Inject] private InARowInteractionLauncher launcher;

        public override List<IPlayableEntry> GetInstructionEntries(bool firstTime)
        {
            List<IPlayableEntry> entries = new List<IPlayableEntry>();

            // Intro
            switch (launcher)
            {
                case MG22010InteractionLauncher _:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22010_Introduction) as InstructionEntry);
                    break;
                case MG22020InteractionLauncher _:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22020_Introduction) as InstructionEntry);
                    break;
                case MG22030InteractionLauncher _:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22030_Introduction) as InstructionEntry);
                    break;
                default:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22000_Introduction) as InstructionEntry);
                    break;
            }

            // Instruction
            int columnCount = int.Parse(GetInstructionVar("columnCount"));
            switch (columnCount)
            {
                case 3:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22000_Instruction_3) as InstructionEntry);
                    break;
                case 4:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22000_Instruction_4) as InstructionEntry);
                    break;
                case 5:
                    entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, MinigameInstructionHelper.MG22000_Instruction_5) as InstructionEntry);
                    break;
                // For any other column count only the introduction is returned, and the error is
                // logged.
                default:
                    Debug.LogErrorFormat("No MinigameInstructions could be found for the case where the collumnCount = {0}", GetInstructionVar("columnCount"));
                    break;
            }

            return entries;
        }

        public List<IPlayableEntry> GetTargetInstructions()
        {
            // Throws KeyNotFoundException unless targetNumber was set through SetPlayableAudioVar.
            return new List<IPlayableEntry>() { GetPlayableAudioVar("targetNumber") };
        }
    }
    #endregion
}
