/*
 * Loads words from content/words and converts each word's breakdown into grapheme and phoneme
 * pairs. Each phoneme is resolved by id through PhonicContentProvider, which loads all phonics on
 * its first GetContent call, so loading words also loads phonics. Words are keyed by WordId.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class WordContentProvider : BaseReadingContentProvider<WordData>
    {
        [Inject]
        private readonly PersistentContentService contentService;
        [Inject]
        protected PhonicContentProvider phonicProvider;
        
        protected override Dictionary<string, WordData> CreateContentDictionary()
        {
            var allFilePaths = contentService.GetAllFileFullPaths("content", "words", "*.json");

            return allFilePaths
                .Select(path =>
                {
                    var content = contentService.LoadJson<WordDto>(path);
                    return WordDtoToData(content);

                })
                .ToDictionary(letter => letter.WordId);
        }
        
        private WordData WordDtoToData(WordDto dto)
        {
            var wordData = new WordData()
            {
                WordId = dto.WordId,
                Spelling = dto.Spelling,
                EnglishWord = dto.EnglishWord,
                Illustration = dto.Illustration,
                Audio = dto.Audio,
                Breakdown = dto.Breakdown.Select(breakdownEntryDto => BreakdownDtoToData(breakdownEntryDto)).ToList(),
            };
            
            return wordData;
        }
        
        private WordData.BreakdownEntry BreakdownDtoToData(WordDto.BreakdownEntryDto dto)
        {
            var breakDownEntry = new WordData.BreakdownEntry()
            {
                Grapheme = dto.Grapheme,
                Phoneme = phonicProvider.GetContent(dto.Phoneme.PhonicId),
            };
            
            return breakDownEntry;
        }
    }
}
