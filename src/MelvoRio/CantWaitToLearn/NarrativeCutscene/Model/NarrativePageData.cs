/*
 * One cutscene page: the character profile with pose and audio ids, screen side, optional
 * display-name override, and speech and action text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Serialization;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Model
{
    [System.Serializable]
    public class NarrativePageData
    {
        public string CharacterPose;
        public string CharacterAudio;
        public CharacterProfile Character;

        /// <summary>
        /// This is null when no Character is set.
        /// </summary>
        public string CharacterId => Character?.CharacterId;

        [JsonConverter(typeof(StringEnumConverter))]
        [FormerlySerializedAs("HeroPosition")]
        public NarrativeHeroScreenPosition CharacterPosition;

        public string CharacterName {
            get
            {
                // An override that is null, empty or whitespace falls back to the profile name, so
                // Character must be set in that case.
                if(string.IsNullOrWhiteSpace(CharacterOverrideName))
                {
                    return Character.CharacterName;
                }
                return CharacterOverrideName;
            }
        }

        public string CharacterOverrideName;

        [TextArea]
        public string SpeechText;

        [TextArea]
        public string ActionText;
    }
}
