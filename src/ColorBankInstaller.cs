/*
 * Zenject installer that binds the colour bank config eagerly and a RuntimeColorProvider as
 * container-wide singletons.
 */
using MelvoRio.CantWaitToLearn.Colors;
using Zenject;

public class ColorBankInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<ColorBankConfig>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<RuntimeColorProvider>().AsSingle();
    }
}
