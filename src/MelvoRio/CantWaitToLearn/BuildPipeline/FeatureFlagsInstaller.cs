/*
 * Installs one FeatureFlags instance, loaded by a new provider during binding, into the Zenject
 * container.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.BuildPipeline
{
    public class FeatureFlagsInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<FeatureFlags>()
                .FromInstance(new FeatureFlagsProvider().Resolve());
        }
    }
}
