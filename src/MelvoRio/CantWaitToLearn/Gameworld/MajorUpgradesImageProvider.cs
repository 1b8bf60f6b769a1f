/*
 * Maps major-upgrade ids to sprites. The JSON list is loaded lazily from the content service on
 * first access, and each sprite is fetched once through the ImageProvider base and cached on its
 * entry. Reset destroys those sprites, drops the list and clears unmanaged textures, so the next
 * lookup starts from a fresh load.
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
    public class MajorUpgradesImageProvider : ImageProvider , IProgrammeResettableProvider
    {
        protected List<MajorUpgradeItemEntry> majorEntryItemCollection;

        protected string Path
        {
            get
            {
                return "imagecollection/majorupgradescollection.json";
            }
        }

        /// <summary>
        /// Setting this to null, as Reset does, makes the next read call LoadEntryCollection again.
        /// </summary>
        public List<MajorUpgradeItemEntry> MajorEntryItemCollection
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
            majorEntryItemCollection = contentService.LoadJson<List<MajorUpgradeItemEntry>>("content", Path);
        }

        /// <summary>
        /// Unknown ids give null, and duplicate ids resolve to the first match. The key passed to
        /// GetSprite is the id with a provider-specific prefix.
        /// </summary>
        public async UniTask<Sprite> GetItemImage(string itemId)
        {
            MajorUpgradeItemEntry itemEntry = MajorEntryItemCollection.Find(x => x.MajorUpgradeId == itemId);
            if(itemEntry == null)
            {
                return null;
            }
            if(itemEntry.Sprite == null)
            {
                itemEntry.Sprite = await GetSprite(itemEntry.ImageReference, "MAUImageProvider_texture_"+itemId);
            }
            return itemEntry.Sprite;
        }

        /// <summary>
        /// The null check goes through the lazy getter, so a reset before any lookup still loads
        /// the JSON first.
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
    public class MajorUpgradeItemEntry
    {
        public string MajorUpgradeId { get; set; }

        public ImageReference ImageReference { get; set; }

        public Sprite Sprite { get; set; }
    }
}
