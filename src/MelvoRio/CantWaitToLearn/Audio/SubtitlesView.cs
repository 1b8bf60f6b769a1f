/*
 * Exposes the serialized text element that SubtitlesController writes subtitles into.
 */
using TMPro;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Audio
{
    public class SubtitlesView : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text subtitles;

        public TMP_Text Subtitles => subtitles;

    }
}
