/*
 * Turns texts or playable entries into speech clips queued on AudioController and can play that
 * queue. Texts are looked up through EntryDataProvider, and null entries are dropped before
 * audioBeingPlayed is raised with the remaining list. Play then runs without being awaited: it
 * queues each entry's clips in order and, when autoStart is set, plays the queue and raises
 * audioStopped once playback finishes. With autoStart off, the clips wait in the queue until
 * PlayQueuedAudio is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions;
using Zenject;

public class AudioEntryPlayer
{
    [Inject] private EntryDataProvider entryDataProvider;
    [Inject] private AudioController audioController;
    [Inject] private InteractionAudioHelper audioHelper;
    public Action<List<IPlayableEntry>> audioBeingPlayed { get; set; }
    public Action audioStopped { get; set; }

    public void PlayTexts(string[] texts, Action callback = null, bool autoStart = true)
    {
        // A text that matches no entry logs a warning and is left out.
        List<IPlayableEntry> entries = texts.Select(text => GetPlayableEntry(text))
            .Where(e => e != null).ToList();

        PlayEntries(entries, callback, autoStart);
    }

    public void PlayEntry(IPlayableEntry playable, Action callback = null, bool autoStart = true)
    {
        PlayEntries(new[] { playable }.ToList(), callback, autoStart);
    }

    public void PlayEntries(List<IPlayableEntry> playables, Action callback = null, bool autoStart = true)
    {
        //Remove null entries
        foreach (var playable in playables.ToList())
        {
            if (playable == null)
            {
                playables.Remove(playable);
            }
        }

        audioBeingPlayed?.Invoke(playables);
        Play(playables, callback, autoStart).Forget();
    }

    public async UniTask AddToQueue(List<IPlayableEntry> playables)
    {
        foreach (var playable in playables)
        {
            // Each entry's clips are awaited in turn, so the queue order follows the entry order.
            var clips = await audioHelper.GetAudioClipsForPlayableEntry(playable);
            foreach (var clip in clips)
            {
                audioController.QueueSpeech(clip);
            }
        }
    }

    public async UniTaskVoid Play(List<IPlayableEntry> playables, Action callback = null, bool autoStart = true)
    {
        await AddToQueue(playables);
        if (autoStart)
        {
            await audioController.PlaySpeechQueue(callback);
            audioStopped?.Invoke();
        }
    }

    public void PlayQueuedAudio(Action finishedCallback = null)
    {
        audioController.PlaySpeechQueue(finishedCallback).Forget();
    }

    public void PlayText(string text, Action callback = null)
    {
        PlayTexts(new[] { text }, callback);
    }

    private IPlayableEntry GetPlayableEntry(string text)
    {
        // Number entries are tried before instruction entries, so a text found in both resolves to
        // the number entry.
        var entry = entryDataProvider.GetEntry(EntryDataProvider.EntryType.NumberEntry, text);
        if (entry == null)
        {
            entry = entryDataProvider.GetEntry(EntryDataProvider.EntryType.InstructionEntry, text);
        }

        if (entry == null)
        {
            Debug.LogWarning("Missing minigame instruction: " + text);
        }
        return entry;
    }

    private string SimplifyString(string text)
    {
        // For example, "Tap the\nRed" becomes "tapthered".
        return text.Replace("\n", "").Replace("\t", "").Replace(" ", "").Replace("\u00A0", "").Trim().ToLower();
    }
}
