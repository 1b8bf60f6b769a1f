/*
 * A ScriptableObject asset that holds the content of one audio-cue hotspot round. It exposes that
 * content and its id through the base config type, and it can be created from the editor's asset
 * menu.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Model;

namespace MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Config
{
  [CreateAssetMenu(fileName = "HotspotAudioCueConfig", menuName = "Streetwise/Create Hotspot Audio Cue Content Config")]
  public class HotspotAudioCueContentConfig : BaseInteractionContentConfig
  {
    public HotspotAudioCueData Data;

    /// <summary>
    /// Read from the embedded data, so Data has to be set for the id to resolve.
    /// </summary>
    public override string Id => Data.Id;
    public override BaseInteractionData InteractionData => Data;
  }
}
