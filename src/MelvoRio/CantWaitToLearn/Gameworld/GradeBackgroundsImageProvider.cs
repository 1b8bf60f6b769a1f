/*
 * Maps grade-background ids to sprites, using a JSON list loaded lazily from the content service.
 * Each sprite is cached on its entry after the first load through the ImageProvider base. Reset
 * destroys those sprites, drops the list and clears unmanaged textures, so the next lookup reloads
 * the JSON. CharacterItemEntry has the same shape, keyed by a character id.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System;
using Sirenix.OdinInspector;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    [Serializable]
    public class CharacterItemEntry
    {
        public string CharacterId { get; set; }

        public ImageReference ImageReference { get; set; }

        public Sprite Sprite { get; set; }
    }

    public class GradeBackgroundsImageProvider : ImageProvider , IProgrammeResettableProvider
    {
        protected List<GradeBackgroundItemEntry> majorEntryItemCollection;

        protected string Path
        {
            get
            {
                return "imagecollection/gradebackgroundscollection.json";
            }
        }

        /// <summary>
        /// The getter checks the backing list on every read, so setting it to null makes the next
        /// access load the JSON again.
        /// </summary>
        public List<GradeBackgroundItemEntry> MajorEntryItemCollection
        {
            get
            {
                if (majorEntryItemCollection == null)
                {
                    LoadEntryCollection();
                }
                return majorEntryItemCollection;
            }
            protected set
            {
                majorEntryItemCollection = value;
            }
        }

        public virtual void LoadEntryCollection()
        {
            majorEntryItemCollection = contentService.LoadJson<List<GradeBackgroundItemEntry>>("content", Path);
        }

        /// <summary>
        /// Returns null for an unknown id, and with duplicate ids List.Find takes the first match.
        /// The bare item id is the key passed to GetSprite.
        /// </summary>
        public async UniTask<Sprite> GetItemImage(string itemId)
        {
            GradeBackgroundItemEntry itemEntry = MajorEntryItemCollection.Find(x => x.GradeBackgroundId == itemId);
            if(itemEntry == null)
            {
                return null;
            }
            if(itemEntry.Sprite == null)
            {
                itemEntry.Sprite = await GetSprite(itemEntry.ImageReference, itemId);
            }
            return itemEntry.Sprite;
        }

        /// <summary>
        /// The null check reads the lazy property, so a Reset on a provider that has never been
        /// used loads the list first and then destroys and clears it.
        /// </summary>
        public UniTask Reset()
        {
            if (MajorEntryItemCollection != null)
            {
                foreach (var entry in MajorEntryItemCollection)
                {
                    UnityEngine.Object.Destroy(entry.Sprite);
                }
                MajorEntryItemCollection.Clear();
                MajorEntryItemCollection = null;
            }

            ClearUnmanagedTextures();
            return UniTask.CompletedTask;
        }

    }

    [Serializable]
    public class GradeBackgroundItemEntry
    {
        public string GradeBackgroundId { get; set; }

        public ImageReference ImageReference { get; set; }

        public Sprite Sprite { get; set; }
    }
}
