/*
 * Connects the audio-cue hotspot to the interaction launcher. It names the interaction type and
 * scene, loads the round's HotspotAudioCueData by interaction id, and binds the generic
 * instruction provider. The controller's Init looks for that provider type when it passes on the
 * narrator instruction ids.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Installer;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Controller
{
  public class HotspotAudioCueLauncher : MinigameInteractionLauncher
  {
    public override string InteractionType => "HotspotWithAudioCue";
    public override string InteractionScene => "HotspotAudioCue";

    public override BaseInteractionData GetData(string interactionId)
    {
      return configProvider.GetInteractionConfig<HotspotAudioCueData>(interactionId);
    }

    protected override void BindInstructionProvider(DiContainer container)
    {
      // The controller hands instruction ids only to this provider type, so binding another type
      // would leave the narrator instructions unset.
      container.Bind<BaseInstructionProvider>().To<GenericInteractionInstructionProvider>().AsSingle().NonLazy();
    }
  }
}
