/*
 * Binds every UIPanelController and AbstractUIPanel found in the scene hierarchy into the Zenject
 * container, cached and resolved eagerly at startup.
 */
using UnityEngine;
using Zenject;

namespace Syvovo.UIPanel.Sample
{
    public class SampleUIPanelsInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<Syvovo.UIPanel.UIPanelController>().FromComponentsInHierarchy().AsCached().NonLazy();
            Container.Bind<Syvovo.UIPanel.AbstractUIPanel>().FromComponentsInHierarchy().AsCached().NonLazy();
        }
    }
}
