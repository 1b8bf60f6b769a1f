/*
 * Registers the scene's user-selection pieces with Zenject. A UserSelectionController is created
 * on a new GameObject, and the UserSelectionView components already in the hierarchy are bound as
 * themselves and as their interfaces. The BackButton is found in the hierarchy even when inactive,
 * and NonLazy makes each binding resolve at install time.
 */
using UnityEngine;
using Syvovo.ScreenTransition;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.UserSelection;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Accounts
{
    public class AccountsInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<UserSelectionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<UserSelectionView>()
                .FromComponentsInHierarchy().AsSingle().NonLazy();
            Container.Bind<BackButton>()
                .FromComponentInHierarchy(true)
                .AsSingle().NonLazy();
        }

    }
}
