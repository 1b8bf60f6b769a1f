/*
 * Serves sprites for image entries listed in a JSON file from the content service. The list is
 * read on first use, and each entry's sprite is loaded the first time it is asked for and then
 * kept on the entry. Reset drops the list and the textures, so the next request reloads both.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Programme.Provider;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class GamesPerBuildingImageProvider : ImageProvider, IProgrammeResettableProvider
    {
        protected List<GamesPerBuildingItemEntry> itemEntryCollection;
        
        protected string Path => "imagecollection/exercisescollection.json";
        
        public List<GamesPerBuildingItemEntry> ItemEntryCollection
        {
            // Null at first and again after Reset, so either case triggers a fresh load from the
            // JSON.
            get
            {
                if (itemEntryCollection == null)
                    LoadEntryCollection();
                return itemEntryCollection;
            }
            protected set => itemEntryCollection = value;

        }

        public virtual void LoadEntryCollection()
        {
            itemEntryCollection =
                contentService.LoadJson<List<GamesPerBuildingItemEntry>>("content", Path);
        }

        public async UniTask<Sprite> GetItemImage(string itemId)
        {
            GamesPerBuildingItemEntry itemEntry = ItemEntryCollection.Find(i => i.ImageItemId == itemId);
            // An id not in the list gives null rather than an exception.
            if (itemEntry == null) return null;
            // Later requests for the same id reuse the sprite stored on the entry.
            if (itemEntry.Sprite == null) 
                itemEntry.Sprite = await GetSprite(itemEntry.ImageReference,
                    "gamesperbuildingImage_texture_" + itemId);
            return itemEntry.Sprite;
        }

        public UniTask Reset()
        {
            ItemEntryCollection = null;
            ClearUnmanagedTextures();
            return UniTask.CompletedTask;
        }
    }
}
