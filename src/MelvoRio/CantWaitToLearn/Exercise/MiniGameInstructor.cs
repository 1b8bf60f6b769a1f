/*
 * Plays spoken instructions for a mini-game through AudioEntryPlayer and signals on
 * InstructionFinishedRX when they finish. PlayInstructions first silences all speech and
 * AudioSources, then remembers the list it played so HandleTeacherClicked can replay it, and it
 * can refuse to repeat the same list. AddInstructionsToQueue adds entries behind the current audio
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions;
using Zenject;
using UniRx;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class MiniGameInstructor : MonoBehaviour
    {
        [Inject]
        protected AudioController audioController;
        [Inject]
        protected InteractionAudioHelper audioHelper;
        [Inject]
        protected AudioEntryPlayer audioEntryPlayer;
        [Inject]
        protected EntryDataProvider entryProvider;

        [HideInInspector]
        public bool FirstTime = true;
        /// <summary>
        /// Emits true when AudioEntryPlayer reports the entries finished, or when
        /// AfterInstructionStart finds no speech playing.
        /// </summary>
        public ISubject<bool> InstructionFinishedRX = new Subject<bool>();

        protected int minigameNumber;
        private List<IPlayableEntry> previousPlayableEntries;
        /// <summary>
        /// Set by OnApplicationQuit so that OnDestroy skips StopInstructions when teardown comes
        /// from quitting.
        /// </summary>
        private bool hasQuitGame;
        void OnApplicationQuit()
        {
            hasQuitGame = true;
        }
        void OnDestroy()
        {
            if (!hasQuitGame)
            {
                StopInstructions();
            }
        }

        public virtual List<IPlayableEntry> GetInstructionsFromIds(List<string> ids)
        {
            var entries = new List<IPlayableEntry>();
            foreach (var item in ids)
            {
                // An entry that is not an InstructionEntry becomes null through the as cast and is
                // still added.
                entries.Add(entryProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, item) as InstructionEntry);
            }
            return entries;
        }


        public virtual void StopInstructions()
        {
            audioController.StopSpeech(0);
        }
        public virtual bool PlayInstructions(List<IPlayableEntry> playableEntries = null, bool allowRepeat = true, bool storeAsPreviousPlayedEntry = true)
        {
            BeforeInstructionStart();

            // Audio is stopped before this check, so a refused repeat still silences whatever was
            // playing.
            if (CheckIfRepeat(previousPlayableEntries, playableEntries) && !allowRepeat)
            {
                return false;
            }
            // A null list is stored too, which clears what HandleTeacherClicked would replay.
            if (storeAsPreviousPlayedEntry)
            {
                previousPlayableEntries = playableEntries;
            }
            if (playableEntries == null)
            {
                return false;
            }
            audioEntryPlayer.PlayEntries(playableEntries, OnInstructionFinish);
            return true;
        }
        public virtual async void AddInstructionsToQueue(List<IPlayableEntry> playableEntries)
        {
            // Playback starts only after AddToQueue completes. Because the method is async void,
            // callers return at once and cannot await it.
            await audioEntryPlayer.AddToQueue(playableEntries);
            audioEntryPlayer.PlayQueuedAudio();
        }

        /// <summary>
        /// Compares element by element using reference inequality. Two different list instances
        /// that hold the same objects in the same order count as a repeat.
        /// </summary>
        private bool CheckIfRepeat(List<IPlayableEntry> oldEntries, List<IPlayableEntry> newEntries)
        {
            if (oldEntries == null || newEntries == null)
            {
                return false;
            }
            if (newEntries.Count != oldEntries.Count)
            {
                return false;
            }
            for (int i = 0; i < oldEntries.Count; i++)
            {
                if (oldEntries[i] != newEntries[i])
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void HandleTeacherClicked()
        {
            // Resets FirstTime before replaying the last stored list. Because allowRepeat defaults
            // to true, this replay is never refused.
            FirstTime = true;
            PlayInstructions(previousPlayableEntries);
        }

        protected void BeforeInstructionStart()
        {
            audioController.StopSpeech(0);
            StopAudio();
            var allAudioSources = FindObjectsOfType<AudioSource>();
            foreach (var source in allAudioSources)
            {
                source.Stop();
            }
        }
        private void StopAudio()
        {
            var allAudioSources = FindObjectsOfType<AudioSource>();
            foreach (var source in allAudioSources)
            {
                source.Stop();
            }
        }
        /// <summary>
        /// Waits one frame so speech started by playback can register. If no speech is playing by
        /// then, the finish is reported at once.
        /// </summary>
        protected System.Collections.IEnumerator AfterInstructionStart()
        {
            yield return null;
            if (!audioController.IsSpeechPlaying())
            {
                OnInstructionFinish();
            }
            FirstTime = false;
        }

        protected void OnInstructionFinish()
        {
            InstructionFinishedRX.OnNext(true);
        }
    }
}
