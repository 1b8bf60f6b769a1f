/*
 * Data-free event dispatched when the user asks to close the video.
 */
using UnityEngine;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Video.Events
{
    public class VideoCloseRequestedEvent : AbstractEvent
    {

    }

}
