/*
 * Sets up dependency injection for the plain hotspot scene. After the shared interaction bindings,
 * it creates the controller on a new GameObject and takes the view from the scene. Both are single
 * instances and are created eagerly.
 */
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Controller;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.View;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.Installer
{
  public class HotspotInstaller : BaseInteractionInstaller<HotspotData>
  {
    public override void InstallBindings()
    {
      base.InstallBindings();

      Container.Bind<HotspotController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
      // Passing true lets the search also find the view on an inactive object.
      Container.Bind<HotspotView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
    }
  }
}
