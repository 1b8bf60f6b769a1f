/*
 * Binds the RMG40 scene's objects: the existing view found in the scene hierarchy, and a
 * controller created on a new GameObject. Both are non-lazy, so they are built at install time. It
 * also binds the media provider the view uses to load word images.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG40
{
    public class RMG40InteractionInstaller : BaseInteractionInstaller<WordImageMatchInteractionData>
    {
        public override void InstallBindings()
        {            
            base.InstallBindings();

            Container.Bind<RMG40InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<RMG40InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<WordsPhonicsLettersMediaProvider>().AsSingle();
        }
    }
}
