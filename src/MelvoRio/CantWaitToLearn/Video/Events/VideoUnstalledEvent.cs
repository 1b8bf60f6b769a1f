/*
 * Data-free event dispatched when stalled video playback resumes and detection is enabled.
 */
using UnityEngine;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Video.Events
{
    public class VideoUnstalledEvent : AbstractEvent
    {

    }

}
