/*
 * Binds one shared FontProvider, also under its interfaces, and creates it eagerly at install
 * time.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.Fonts
{
    public class FontsInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<FontProvider>().AsSingle().NonLazy();
        }
    }
}
