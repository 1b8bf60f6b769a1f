/*
 * Installs an AudioController and a ZZZSetAudioSessionCategory, each created eagerly on its own
 * new GameObject, plus the shared GeneralAudioConfig asset.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Audio
{
	public class AudioInstaller : MonoInstaller
	{
		[SerializeField]
		protected GeneralAudioConfig audioConfig;

		public override void InstallBindings()
		{
			Container.Bind<ZZZSetAudioSessionCategory>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

			Container.Bind<AudioController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

			Container.BindInstance(audioConfig).AsSingle();
		}
	}
}
