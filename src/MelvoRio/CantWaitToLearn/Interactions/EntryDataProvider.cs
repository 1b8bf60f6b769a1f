/*
 * Loads number entries and instruction entries from JSON files in two content folders and keeps
 * them in memory. Each list is filled lazily, the first time it is read while empty. GetEntry
 * fills both lists and looks up by id, while GetNumberEntry fills only the number list and looks
 * up by value. Reset empties both lists, so the next lookup reads the files again.
 */
using Cysharp.Threading.Tasks;
using ModestTree;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions
{
    public class EntryDataProvider : IProgrammeResettableProvider
    {
        public enum EntryType
        {
            NumberEntry,
            InstructionEntry,
        }

        private readonly List<NumberEntry> NumberEntries = new List<NumberEntry>();
        private readonly List<InstructionEntry> InstructionEntries = new List<InstructionEntry>();

        private string numberEntryCollectionPath = "entries/numbers";
        private string instructionEntryCollectionPath = "entries/instructions";
        private PersistentContentService contentService;
        
        [Inject]
        protected void Init(PersistentContentService contentService)
        {
            this.contentService = contentService;
        }

        private void LoadNumberEntries(string path)
        {
            // Cleared first so a reload never appends duplicates.
            NumberEntries.Clear();

            string collectionPath = contentService.GetFullPath("content", path);
            // A missing folder leaves the list empty, so the next lookup tries again.
            if (!Directory.Exists(collectionPath))
                return;
            foreach (var file in Directory.GetFiles(collectionPath))
            {
                // Directory.GetFiles returns rooted paths, and Path.Combine returns a rooted
                // second argument unchanged, so each file is loaded by its full path.
                NumberEntry entry = contentService.LoadJson<NumberEntry>("content", Path.Combine(path, file));
                NumberEntries.Add(entry);
            }
        }

        private void LoadInstructionEntries(string path)
        {
            InstructionEntries.Clear();

            // Unlike the number loader there is no folder check here, so a missing folder makes
            // Directory.GetFiles throw.
            foreach (var file in Directory.GetFiles(contentService.GetFullPath("content", path)))
            {
                InstructionEntry entry = LoadInstructionEntry(Path.Combine(path, file));
                InstructionEntries.Add(entry);
            }
        }

        private InstructionEntry LoadInstructionEntry(string path)
        {
            InstructionDto dto = contentService.LoadJson<InstructionDto>("content", path);

            // Setting AudioReference stores the DTO's single audio as a one-element
            // AudioReferences sequence.
            return new InstructionEntry
            {
                EntryId = dto.EntryId,
                Subtitles = dto.Subtitles,
                AudioReference = dto.Audio
            };
        }

        public Entry GetEntry(EntryType type, string entryId)
        {
            if (NumberEntries.IsEmpty())
            {
                LoadNumberEntries(numberEntryCollectionPath);
            }

            if (InstructionEntries.IsEmpty())
            {
                LoadInstructionEntries(instructionEntryCollectionPath);
            }

            Entry entry;
            switch (type)
            {
                case EntryType.NumberEntry:
                    // List.Find gives null when no id matches, so callers get null for unknown ids
                    // as well as for unknown types.
                    entry = NumberEntries.Find(e => e.EntryId == entryId);
                    break;
                case EntryType.InstructionEntry:
                    entry = InstructionEntries.Find(e => e.EntryId == entryId);
                    break;
                default:
                    entry = null;
                    break;
            }

            return entry;
        }

        public NumberEntry GetNumberEntry(int number)
        {
            if (NumberEntries.IsEmpty())
            {
                LoadNumberEntries(numberEntryCollectionPath);
            }

            return NumberEntries.Find(e => e.Number == number);
        }

        /// <summary>
        /// Synchronous; returns an already completed task.
        /// </summary>
        public UniTask Reset()
        {
            NumberEntries.Clear();
            InstructionEntries.Clear();
            return UniTask.CompletedTask;
        }
    }

    /// <summary>
    /// Represents an instruction given to the child with a body of audio and subtitles
    /// </summary>
    public class InstructionDto
    {
        public string EntryId { get; set; }
        public string Subtitles { get; set; }
        public AudioReference Audio { get; set; }
    }
}
