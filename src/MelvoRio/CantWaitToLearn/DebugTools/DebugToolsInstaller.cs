/*
 * Zenject installer that sets up the debug tools only when DemoMode.IsDemo is true and binds
 * nothing otherwise. In demo mode it initializes SRDebugger, creates the DebugMenuManager from its
 * prefab and binds a panel factory. It adds the savegame desync checker when the feature flag is
 * set, then instantiates every prefab in debugMenuPrefabs. Each panel then registers itself with
 * the manager in its own Start.
 */
using System.Collections.Generic;
using Syvovo.DebugMenu;
using Syvovo.Demo;
using UnityEngine;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.DebugTools.PlayerData;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class DebugToolsInstaller : MonoInstaller
    {
        [Header("Manager prefab")]
        [SerializeField]
        protected DebugMenuManager debugMenuManagerPrefab;

        [Header("Menu prefabs")]
        [SerializeField]
        protected List<AbstractDebugMenuPanel> debugMenuPrefabs;

        [Inject]
        protected DemoMode demoMode;

        [Inject]
        private readonly FeatureFlags featureFlags;

        public override void InstallBindings()
        {
            if (!this.demoMode.IsDemo)
            {
                return;
            }

            SRDebug.Init();

            this.Container
                .Bind<DebugMenuManager>()
                .FromComponentInNewPrefab(this.debugMenuManagerPrefab)
                .AsSingle()
                .NonLazy();

            this.Container
                .BindFactory<Object, AbstractDebugMenuPanel, AbstractDebugMenuPanel.Factory>()
                .FromFactory<PrefabFactory<AbstractDebugMenuPanel>>();

            if (featureFlags.CheckForSavegameDesyncs)
            {
                this.Container
                    .BindInterfacesAndSelfTo<SaveGameIsPersistedAfterMutationChecker>()
                    .AsSingle()
                    .NonLazy();   
            }

            // T is inferred as AbstractDebugMenuPanel here, so each prefab is bound under that
            // type and its interfaces, not under its concrete class. AsCached with NonLazy creates
            // one instance per prefab during install.
            foreach (var dmPrefab in debugMenuPrefabs)
            {
                BindMenu(dmPrefab);
            }
        }

        protected void BindMenu<T>(T prefab) where T : Component
        {
            this.Container
                .BindInterfacesAndSelfTo<T>()
                .FromComponentInNewPrefab(prefab)
                .AsCached()
                .NonLazy();
        }
    }
}
