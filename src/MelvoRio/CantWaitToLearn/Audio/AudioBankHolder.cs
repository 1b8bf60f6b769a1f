/*
 * Ties one audio bank to a GameObject's lifetime: its clips are registered with the shared
 * AudioController on Start and removed on OnDestroy.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Audio
{
	public class AudioBankHolder : MonoBehaviour
	{
		[Inject]
		private AudioController audioController;

        [Inject]
        private AudioBankConfig audioBankConfig;

        protected void Start()
        {
            audioController.RegisterAudio(audioBankConfig);
        }

        protected void OnDestroy()
        {
            audioController.UnregisterAudio(audioBankConfig);
        }
	}
}
