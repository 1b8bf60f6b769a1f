using System;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;

namespace MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Model
{
  // Hotspot with an optional sound cue. It shows a scene and asks the player to click on one of the answers.
  [Serializable]
  public class HotspotAudioCueData : HotspotData
  {
    /// <summary>
    /// Null means no sound cue for this hotspot.
    /// </summary>
    public HotspotAudioCue AudioCue;

    [Serializable]
    public class HotspotAudioCue
    {
      public AudioReference Audio;
      public Vector2? Position;
    }
  }
}
