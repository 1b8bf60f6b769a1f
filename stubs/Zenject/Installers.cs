// Stand-in for Zenject's installers: MonoInstaller, Installer and ScriptableObjectInstaller, each with an injected Container.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour, IInstaller
    {
        [Inject] private DiContainer container;

        protected DiContainer Container => container;

        /// <summary>
        /// Not overriding this does nothing in this stub, unlike Zenject, where the base version
        /// throws NotImplementedException.
        /// </summary>
        public virtual void InstallBindings()
        {
        }
    }

    public abstract class Installer : IInstaller
    {
        [Inject] private DiContainer container;

        protected DiContainer Container => container;

        public virtual void InstallBindings()
        {
        }
    }

    public class ScriptableObjectInstaller : ScriptableObject, IInstaller
    {
        [Inject] private DiContainer container;

        protected DiContainer Container => container;

        public virtual void InstallBindings()
        {
        }
    }
}
