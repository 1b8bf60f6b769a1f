/*
 * Maps minor-upgrade ids to sprites. The JSON list is loaded lazily from the content service, and
 * each sprite is fetched once through the ImageProvider base and cached on its entry. Reset
 * destroys the sprites that were loaded, drops the list and clears unmanaged textures, so the next
 * lookup reloads everything.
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
    public class MinorUpgradesImageProvider : ImageProvider , IProgrammeResettableProvider
    {
        protected List<MinorUpgradeItemEntry> minorEntryItemCollection;

        protected string Path
        {
            get
            {
                return "imagecollection/minorupgradescollection.json";
            }
        }

        /// <summary>
        /// Reading this while the backing list is null calls LoadEntryCollection, which subclasses
        /// can override to change the source.
        /// </summary>
        public List<MinorUpgradeItemEntry> MinorEntryItemCollection
        {
            get
            {
                if (minorEntryItemCollection == null)
                {
                    LoadEntryCollection();
                }
                return minorEntryItemCollection;
            }
            protected set
            {
                minorEntryItemCollection = value;
            }
        }

        public virtual void LoadEntryCollection()
        {
            minorEntryItemCollection = contentService.LoadJson<List<MinorUpgradeItemEntry>>("content", Path);
        }

        /// <summary>
        /// Returns null for an id not in the list. Otherwise it returns the first matching entry's
        /// sprite, fetched under a prefixed key on the first request and cached on the entry.
        /// </summary>
        public async UniTask<Sprite> GetItemImage(string itemId)
        {
            MinorUpgradeItemEntry itemEntry = MinorEntryItemCollection.Find(x => x.MinorUpgradeId == itemId);
            if(itemEntry == null)
            {
                return null;
            }
            if(itemEntry.Sprite == null)
            {
                itemEntry.Sprite = await GetSprite(itemEntry.ImageReference, "MiUImageProvider_texture_" + itemId);
            }
            return itemEntry.Sprite;
        }

        /// <summary>
        /// Entries whose sprite was never requested are skipped before Destroy. Because the check
        /// reads the lazy getter, a reset before any lookup loads the JSON first.
        /// </summary>
        public UniTask Reset()
        {
            if (MinorEntryItemCollection != null)
            {
                foreach (var entry in MinorEntryItemCollection)
                {
                    if (entry.Sprite != null)
                    {
                        UnityEngine.Object.Destroy(entry.Sprite);
                    }
                }
                MinorEntryItemCollection.Clear();
                MinorEntryItemCollection = null;
            }

            ClearUnmanagedTextures();
            return UniTask.CompletedTask;
        }

    }

    [Serializable]
    public class MinorUpgradeItemEntry
    {
        public string MinorUpgradeId { get; set; }

        public ImageReference ImageReference { get; set; }

        public Sprite Sprite { get; set; }
    }
}
