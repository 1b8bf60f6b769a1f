/*
 * Registers the five reading content providers as single shared instances under their own types
 * and all their interfaces. Injected fields, such as BookContentProvider's WordContentProvider,
 * therefore receive the same instance every other consumer uses.
 */
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class ReadingContentInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<LetterContentProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<PhonicContentProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<WordContentProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<BookContentProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<SentenceContentProvider>().AsSingle();
        }
    }
}
