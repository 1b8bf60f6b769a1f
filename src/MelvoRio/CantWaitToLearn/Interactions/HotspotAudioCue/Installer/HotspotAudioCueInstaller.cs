/*
 * Sets up dependency injection for the audio-cue hotspot scene. After the shared bindings for
 * HotspotAudioCueData, it creates the controller on a new GameObject and takes the view from the
 * scene. Both are eager single instances.
 */
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Controller;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Model;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.View;

namespace MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Installer
{
  public class HotspotAudioCueInstaller : BaseInteractionInstaller<HotspotAudioCueData>
  {
    public override void InstallBindings()
    {
      base.InstallBindings();

      Container.Bind<HotspotAudioCueController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
      // The true argument lets the search also find the view on an inactive object.
      Container.Bind<HotspotAudioCueView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
    }
  }
}
