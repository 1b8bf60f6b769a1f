/*
 * Binds the scene's existing sample controller as a single, eagerly resolved instance so that its
 * injected fields are filled.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Samples.ContentChunkSample
{
    public class ContentChunksSampleInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container
                .Bind<ContentChunkSampleController>()
                .FromComponentInHierarchy()
                .AsSingle().NonLazy();
        }
    }
}
