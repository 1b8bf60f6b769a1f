/*
 * Lazily loads the list of interaction items from a JSON file in the "content" library and turns
 * an item id into a sprite through the inherited GetSprite. Reset drops the list so the next
 * access reloads it, and clears the textures the base class tracks.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Helper
{
    public class InteractionItemProvider : ImageProvider, IProgrammeResettableProvider
    {
        protected List<InteractionItemEntry> itemEntryCollection;

        protected string Path => "imagecollection/imagecollection.json";

        public List<InteractionItemEntry> ItemEntryCollection
        {
            get
            {
                // If LoadJson returns null, every later access attempts the load again.
                if (itemEntryCollection == null)
                {
                    LoadEntryCollection();
                }
                return itemEntryCollection;
            }
            protected set
            {
                itemEntryCollection = value;
            }
        }


        public virtual void LoadEntryCollection()
        {
            itemEntryCollection = contentService.LoadJson<List<InteractionItemEntry>>("content", Path);
        }

        public async UniTask<Sprite> GetItemSprite(string itemId)
        {
            // Find returns the first entry with a matching id, so duplicate ids after the first
            // are never used.
            var itemEntry = ItemEntryCollection.Find(i => i.InteractionItemId == itemId);

            if (itemEntry == null)
                return null;

            // The texture name is derived from the id, e.g. item "apple" gives
            // "interaction_texture_apple".
            return await GetSprite(itemEntry.ImageReference, $"interaction_texture_{itemId}");
        }

        public UniTask Reset()
        {
            //Clear Preloaded data on reset
            ItemEntryCollection = null;
            ClearUnmanagedTextures();
            return UniTask.CompletedTask;
        }
    }
}
