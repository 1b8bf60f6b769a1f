/*
 * Binds one shared GameContextController, created eagerly at install time rather than on first
 * injection.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ChooseContext.Controller
{
    public class GameContextInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<GameContextController>().AsSingle().NonLazy();
        }
    }
}
