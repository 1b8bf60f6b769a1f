/*
 * Describes one cutscene as read from JSON: its type, id, optional transition-in audio and ordered
 * pages. Both enums are stored by name through StringEnumConverter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelvoRio.CantWaitToLearn.Audio;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Model
{
    [System.Serializable]
    public class NarrativeCutsceneData
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public NarrativeCutsceneType Type;
        public string CutsceneId;
        public bool PlayTransitionInAudio;
        [JsonConverter(typeof(StringEnumConverter))]
        public AudioIds TransitionInAudioId;
        /// <summary>
        /// Pages play in list order, and the controller reads Pages[0] at start.
        /// </summary>
        public List<NarrativePageData> Pages;
    }
}
