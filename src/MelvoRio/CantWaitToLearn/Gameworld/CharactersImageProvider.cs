/*
 * Loads the character image catalogue from a JSON file on first use. Each character's sprite is
 * fetched only when requested and is then cached on its catalogue entry. Reset destroys those
 * sprites and drops the catalogue, so the next access reloads it. Loading, sprite fetching and
 * texture cleanup go through the inherited ImageProvider members.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Programme.Provider;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class CharactersImageProvider : ImageProvider, IProgrammeResettableProvider
    {
        protected List<CharacterItemEntry> EntryItemCollection;

        protected string Path => "imagecollection/characterscollection.json";

        public List<CharacterItemEntry> MajorEntryItemCollection
        {
            get
            {
                // The first read of the property fills the list.
                if (EntryItemCollection == null)
                {
                    LoadEntryCollection();
                }

                return EntryItemCollection;
            }
            protected set => EntryItemCollection = value;
        }

        public virtual void LoadEntryCollection()
        {
            EntryItemCollection = contentService.LoadJson<List<CharacterItemEntry>>("content", Path);
        }

        public async UniTask<Sprite> GetItemImage(string itemId)
        {
            var itemEntry = MajorEntryItemCollection.Find(i => i.CharacterId == itemId);
            if (itemEntry == null)
            {
                return null;
            }

            // Each entry's sprite is fetched once and reused on later calls.
            if (itemEntry.Sprite == null)
            {
                itemEntry.Sprite = await GetSprite(itemEntry.ImageReference, "Character_texture_" + itemId);
            }

            return itemEntry.Sprite;
        }

        public UniTask Reset()
        {
            // Reading the property here loads the catalogue first if it was not loaded yet.
            if (MajorEntryItemCollection != null)
            {
                foreach (var entry in MajorEntryItemCollection)
                {
                    UnityEngine.Object.Destroy(entry.Sprite);
                }

                MajorEntryItemCollection.Clear();
                // Setting null through the setter makes the next read reload the JSON.
                MajorEntryItemCollection = null;
            }

            ClearUnmanagedTextures();
            return UniTask.CompletedTask;
        }
    }
}
