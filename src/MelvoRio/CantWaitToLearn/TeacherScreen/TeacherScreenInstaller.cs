/*
 * Registers the teacher screen with Zenject: the controller is created eagerly on its own new
 * GameObject, and the view is taken from the scene hierarchy, inactive objects included.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class TeacherScreenInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<TeacherScreenController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.Bind<TeacherScreenView>()
                .FromComponentInHierarchy(true)
                .AsSingle();
        }
    }
}
