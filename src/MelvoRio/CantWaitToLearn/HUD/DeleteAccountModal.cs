/*
 * Shows a yes/no confirmation for account deletion. Show stores a callback and activates the
 * object. Each button then passes its choice to that callback, plays a click sound and deactivates
 * the object again.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.HUD
{
    public class DeleteAccountModal : MonoBehaviour
    {
        [SerializeField]
        private Button yesButton;

        [SerializeField]
        private Button noButton;

        [Inject]
        private AudioController audioController;
        [Inject]
        private IUserService userService;

        /// <summary>
        /// Replaced on every Show call. If Show was never called, the buttons only play the sound
        /// and hide.
        /// </summary>
        private Action<bool> onAccountDeletion;

        private void Start()
        {
            Subscribe();
        }

        /// <summary>
        /// Will trigger an action when the user confirms/cancels account deletion.
        /// The argument will be true will the player confirms the action.
        /// </summary>
        public void Show(Action<bool> onAccountDeletion)
        {
            this.onAccountDeletion = onAccountDeletion;
            gameObject.SetActive(true);
        }

        private void Subscribe()
        {
            // AddTo ties these subscriptions to this component, so they are disposed when it is
            // destroyed. Start runs on first activation, so the buttons respond only once the
            // object has been active.
            yesButton.OnClickAsObservable().Subscribe(x =>
            {
                audioController.PlayOneShot(AudioIds.Click);
                onAccountDeletion?.Invoke(true);
                Hide();
            }).AddTo(this);

            noButton.OnClickAsObservable().Subscribe(x =>
            {
                onAccountDeletion?.Invoke(false);
                audioController.PlayOneShot(AudioIds.Click);
                Hide();
            }).AddTo(this);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
