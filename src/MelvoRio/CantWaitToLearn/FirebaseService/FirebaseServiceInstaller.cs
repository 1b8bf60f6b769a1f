/*
 * Zenject installer whose InstallBindings registers no bindings.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.FirebaseService
{
    public class FirebaseServiceInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {

        }
    }
}
