/*
 * Loads letters from every JSON file under content/letters into LetterData keyed by LetterId. It
 * can also find a letter by its written form and report whether the lowercase or the uppercase
 * form matched. Duplicate LetterIds make ToDictionary throw during loading.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class LetterContentProvider : BaseReadingContentProvider<LetterData>
    {
        /// <summary>
        /// Pairs a found letter with the case of the string that matched it.
        /// </summary>
        public class LetterCaseResult
        {
            public LetterData Letter { get; }
            public bool IsLowercase { get; }

            public LetterCaseResult(LetterData letter, bool isLowercase)
            {
                Letter = letter;
                IsLowercase = isLowercase;
            }
        }
        
        [Inject]
        private readonly PersistentContentService contentService;
        
        /// <summary>
        /// Does a linear scan of all letters and takes the first whose Lowercase or Uppercase
        /// equals the input, in dictionary enumeration order. For a letter with Lowercase "a" and
        /// Uppercase "A", "a" returns IsLowercase true and "A" returns false. If both forms equal
        /// the input, lowercase wins. No match returns null rather than an empty result.
        /// </summary>
        public LetterCaseResult GetContentWithLetterCase(string letter)
        {
            EnsureContentIsLoaded();
            var letterData = contentDataById.Select(pair => pair.Value)
                .FirstOrDefault(letterData => letterData.Lowercase == letter || letterData.Uppercase == letter);

            if (letterData == null)
                return null;
            
            return new LetterCaseResult(letterData, letterData.Lowercase == letter);
        }
        
        protected override Dictionary<string, LetterData> CreateContentDictionary()
        {
            var allFilePaths = contentService.GetAllFileFullPaths("content", "letters", "*.json");

            return allFilePaths
                .Select(path =>
                {
                    var content = contentService.LoadJson<LetterDto>(path);
                    return LetterDtoToData(content);

                })
                .ToDictionary(letter => letter.LetterId);
        }
        
        private LetterData LetterDtoToData(LetterDto dto)
        {
            var letterData = new LetterData()
            {
                LetterId = dto.LetterId,
                KeyboardPosition = dto.KeyboardPosition,
                Lowercase = dto.Lowercase,
                NameAudio = dto.NameAudio,
                SoundAudio = dto.SoundAudio,
            };
            
            return letterData;
        }
    }
}
