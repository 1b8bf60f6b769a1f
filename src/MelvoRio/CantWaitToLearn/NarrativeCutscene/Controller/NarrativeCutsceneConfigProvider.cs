/*
 * Loads cutscene definitions from JSON files in the "cutscenes" folder of the content service and
 * caches each one by id. Character sprite and audio lookups are passed on to the injected asset
 * config after the pose or clip id is trimmed.
 */
using DG.Tweening;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.View;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenject;
using System;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller
{
    public class NarrativeCutsceneConfigProvider
    {
        [Inject] protected NarrativeCustsceneAssetConfig assetConfig;

        [Inject] protected PersistentContentService contentService;
        
        /// <summary>
        /// Only successful loads are added, so an id whose file is missing is read from disk again
        /// on every request.
        /// </summary>
        protected Dictionary<string, NarrativeCutsceneData> cutsceneConfigs = new Dictionary<string, NarrativeCutsceneData>();

        public List<string> GetAllCutsceneIds()
        {
            // Ids are file names without the extension, so an id returned here maps back to
            // "cutscenes/<id>.json" in GetConfig.
            return contentService.GetAllFileNamesWithoutExtension("content", "cutscenes", "*.json");
        }
        
        public NarrativeCutsceneData GetConfig(string cutsceneId)
        {
            NarrativeCutsceneData config;
            if(cutsceneConfigs.TryGetValue(cutsceneId, out config))
            {
                return config;
            }

            config = contentService.LoadJson<NarrativeCutsceneData>("content", "cutscenes/" + cutsceneId + ".json");

            // A failed load logs an error and returns null without caching anything. The
            // controller treats null as a skipped cutscene.
            if(config == null)
            {
                Debug.LogError($"[{GetType().Name}] No cutscene found with id '{cutsceneId}'" );
                return null;
            }

            cutsceneConfigs.Add(cutsceneId, config);

            return config;
        }

        public Sprite GetCharacterSprite(string characterId, string pose = null)
        {
            // A null pose stays null. Other poses lose surrounding whitespace, so " happy " and
            // "happy" look up the same sprite.
            return assetConfig.GetCharacterSprite(characterId, pose?.Trim());
        }

        public AudioClip GetCharacterAudioClip(string characterId, string audioClipId)
        {
            return assetConfig.GetCharacterAudioClip(characterId, audioClipId?.Trim());
        }
    }
}
