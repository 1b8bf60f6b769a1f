/*
 * Sets up the celebration scene. It eagerly binds the single CelebrationView found in the
 * hierarchy and gives it view data, preferring data passed in by the scene loader over the
 * inspector-set dummy.
 */
using Syvovo.Events;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Celebration.Context
{
    public class CelebrationSceneInstaller : MonoInstaller
    {
        [SerializeField] private CelebrationViewData dummyCelebrationViewData;
        /// <summary>
        /// Filled only when the loader's extra bindings supply it, as
        /// EndOfYearCelebrationCommand.Open does. It is null when the scene is opened another way.
        /// </summary>
        [Inject(Optional = true)] private CelebrationViewData celebrationViewData;
        
        public override void InstallBindings()
        {
            Container.Bind<CelebrationView>()
                .FromComponentInHierarchy()
                .AsSingle().NonLazy();
            
            if (celebrationViewData != null)
            {
                // Scoped to CelebrationView so the data reaches only the view.
                Container.BindInstance(celebrationViewData).WhenInjectedInto<CelebrationView>();
            }
            else
            {
                Container.BindInstance(dummyCelebrationViewData).WhenInjectedInto<CelebrationView>();
            }
        }
    }
}
