/*
 * Registers the math gameworld's dependencies with Zenject: both controllers come as new
 * components on new GameObjects, both views come from components already in the scene, and all
 * four are built eagerly at install time, while the card config provider and the image provider
 * are single instances.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;


namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    public class GameworldMathInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<GameworldMathController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<GameworldMathView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<MajorUpgradeMathController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MajorUpgradeMathView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<CardPolaroidConfigProvider>().AsSingle();
            // The image provider is also bound under every interface it implements.
            Container.BindInterfacesAndSelfTo<ImageProvider>().AsSingle();
        }
    }
}
