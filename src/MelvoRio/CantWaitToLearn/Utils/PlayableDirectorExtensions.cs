/*
 * Extensions for Unity's PlayableDirector: restarting a timeline from its start, turning its
 * stopped event into an RSG promise, and binding an object to a timeline output found by stream
 * name.
 */
using System;
using System.Linq;
using RSG;
using UnityEngine.Playables;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class PlayableDirectorExtensions
    {
        public static void Play(this PlayableDirector director, int time)
        {
            // Rewinding to zero and evaluating before Play makes the first shown frame the
            // timeline's start state.
            director.time = 0;
            director.Evaluate();
            director.Play();
        }

        public static IPromise OnCompletePromise(this PlayableDirector director)
        {
            Promise promise = new Promise();

            Action<PlayableDirector> onStopped = _ => { promise.Resolve(); };
            director.stopped += onStopped;
            // The handler is unsubscribed once the promise resolves, so each call listens for
            // exactly one stop.
            return promise.Then(() => { director.stopped -= onStopped; });
        }

        public static void SetGenericBinding(this PlayableDirector director, string bindingStreamName, UnityEngine.Object value)
        {
            // First throws if no output of the playable asset has that stream name.
            PlayableBinding generalSoundBinding = director.playableAsset.outputs.First(o => o.streamName == bindingStreamName);
            director.SetGenericBinding(generalSoundBinding.sourceObject, value);
        }
    }
}
