using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    /// <summary>
    /// Generic injection class that maintains the injection of the
    /// interaction data for the provided data type of the Interaction
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public abstract class BaseInteractionInstaller<TData> : 
        MonoInstaller where TData : BaseInteractionData
    {
        [Inject]
        protected BaseInteractionData baseData;

        public override void InstallBindings()
        {
            // The data is cast to the concrete type. If the bound data is a different type, the
            // cast yields null and null is bound.
            Container.BindInstance(baseData as TData).AsSingle();
        }
    }
}
