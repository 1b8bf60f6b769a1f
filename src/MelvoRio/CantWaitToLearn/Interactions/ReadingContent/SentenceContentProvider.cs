/*
 * Deserialises each JSON file under content/sentences straight into SentenceData, with no DTO
 * conversion step, and keys the results by SentenceID. Two files with the same SentenceID make
 * ToDictionary throw.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class SentenceContentProvider : BaseReadingContentProvider<SentenceData>
    {
        [Inject]
        private readonly PersistentContentService contentService;
        
        protected override Dictionary<string, SentenceData> CreateContentDictionary()
        {
            var allFilePaths = contentService.GetAllFileFullPaths("content", "sentences", "*.json");
            var sentenceData = allFilePaths
                .Select(path => contentService.LoadJson<SentenceData>(path))
                .ToDictionary(k => k.SentenceID);

            return sentenceData;
        }
    }
}
