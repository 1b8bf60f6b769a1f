/*
 * Loads phonics from content/phonics in two passes so that a phonic can reference others
 * regardless of file order. The first pass creates every PhonicData with an empty Deconstruct list
 * and keys it by PhonicId. The second pass fills each Deconstruct with references to those shared
 * instances.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class PhonicContentProvider : BaseReadingContentProvider<PhonicData>
    {
        [Inject]
        private readonly PersistentContentService contentService;
        
        protected override Dictionary<string, PhonicData> CreateContentDictionary()
        {
            var allFilePaths = contentService.GetAllFileFullPaths("content", "phonics", "*.json");
            // The DTOs are materialised so that the files are read once and reused by both passes.
            var phonicDtos = allFilePaths
                .Select(path => contentService.LoadJson<PhonicDto>(path))
                .ToList();
            
            var phonicById = phonicDtos
                .Select(dto => PhonicDtoToDataExcludingDeconstruct(dto))
                .ToDictionary(phonic => phonic.PhonicId);

            // Only DTOs with a non-empty Deconstruct are revisited, and the rest keep the empty
            // list from the first pass.
            foreach (var dto in phonicDtos.Where(dto => dto.Deconstruct != null && dto.Deconstruct.Any()))
            {
                phonicById[dto.PhonicId].Deconstruct = dto.Deconstruct
                    .Select(phonicReference =>
                    {
                        // An unknown id yields a null entry that keeps its position, so
                        // Deconstruct [x, missing] becomes [phonic x, null].
                        phonicById.TryGetValue(phonicReference.PhonicId, out var foundPhonic);
                        return foundPhonic;
                    })
                    .ToList();
            }

            return phonicById;
        }

        private PhonicData PhonicDtoToDataExcludingDeconstruct(PhonicDto dto)
        {
            var phonicData = new PhonicData()
            {
                PhonicId = dto.PhonicId,
                Audio = dto.Audio,
                Color = dto.Color,
                PhoneticNotation = dto.PhoneticNotation,
                Deconstruct = new List<PhonicData>(), // Note: it will be assigned after all phonics are set
            };
            
            return phonicData;
        }
    }
}
