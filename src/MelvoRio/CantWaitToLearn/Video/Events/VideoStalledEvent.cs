/*
 * Data-free event dispatched when video playback stalls and detection is enabled.
 */
using UnityEngine;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Video.Events
{
    public class VideoStalledEvent : AbstractEvent
    {

    }

}
