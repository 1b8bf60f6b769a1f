/*
 * Adds the quiz bindings on top of the base interaction ones: the controller is created on a new
 * GameObject at install time, and the view is taken from the scene hierarchy.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Exercise {
  public class QuizInstaller : BaseInteractionInstaller<QuizData> {
    public override void InstallBindings() {
      base.InstallBindings();

      Container.Bind<QuizController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

      Container.Bind<QuizView>().FromComponentInHierarchy().AsSingle().NonLazy();
    }
  }
}
