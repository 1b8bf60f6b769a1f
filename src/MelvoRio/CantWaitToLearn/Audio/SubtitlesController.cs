/*
 * Shows subtitle text while audio entries play and clears it when they stop. It subscribes to
 * AudioEntryPlayer's two events on Initialize and removes the handlers on Dispose. Text is shown
 * only when DemoMode reports a demo; otherwise plays are just logged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Syvovo.Demo;
using TMPro;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions;
using DG.Tweening;

namespace MelvoRio.CantWaitToLearn.Audio
{
    public class SubtitlesController : MonoBehaviour, IInitializable, IDisposable
    {
        [Inject]
        private AudioEntryPlayer audioEntryPlayer;

        [Inject]
        private SubtitlesView subtitlesView;

        [Inject]
        protected DemoMode demoMode;

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            audioEntryPlayer.audioBeingPlayed += OnAudioBeingPlayed;
            audioEntryPlayer.audioStopped += OnAudioStopped;
        }

        private void OnAudioStopped()
        {
            Debug.Log("[Subtitles] Audio Stopped");
            subtitlesView.Subtitles.text = "";
        }

        /// <summary>
        /// The log needs at least one entry, but in demo mode the subtitles are still shown, and an
        /// empty list clears the text.
        /// </summary>
        private void OnAudioBeingPlayed(List<IPlayableEntry> entries)
        {
            if (entries?.Count > 0)
                Debug.Log("[Subtitles] Audio being played " + entries[0].Subtitles);

            if (demoMode.IsDemo)
            {
                ShowSubtitles(entries);
                return;
            }
        }

        private void ShowSubtitles(List<IPlayableEntry> entries)
        {
            // Puts each entry's subtitles on its own line, in list order.
            subtitlesView.Subtitles.text = string.Join('\n', entries.Select(e => e.Subtitles));
        }

        public void Dispose()
        {
            audioEntryPlayer.audioBeingPlayed -= OnAudioBeingPlayed;
            audioEntryPlayer.audioStopped -= OnAudioStopped;
        }
    }
}
