/*
 * Registers the feedback view and the controller as single instances, both created eagerly when
 * the container starts. The view is found in the scene hierarchy, inactive objects included, and
 * the controller is added to a new GameObject.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    public class FeedbackSystemInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<FeedbackSystemView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<FeedbackSystemController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}
