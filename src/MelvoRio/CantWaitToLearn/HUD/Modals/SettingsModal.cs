/*
 * Settings panel that mirrors mute state in its SFX and music icons and shows the player's mail.
 * It also shows account buttons that depend on registration, and swaps its main view for the
 * delete-account confirmation. Show and Hide only toggle the Canvas, so the component stays alive
 * and its subscriptions keep running while hidden.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.HUD.Modals
{
    public class SettingsModal : MonoBehaviour
    {
        [SerializeField]
        protected Canvas canvas;
        [SerializeField]
        protected GameObject mainSubview;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private DeleteAccountModal deleteAccountModal;

        [SerializeField]
        private TMP_Text userMail;

        [Header("SFX")]
        [SerializeField] private Button sfxButton;
        [SerializeField] private Image sfxButtonImage;
        [SerializeField] private Sprite sfxOn;
        [SerializeField] private Sprite sfxOff;
        [Header("Music")]
        [SerializeField] private Button musicButton;
        [SerializeField] private Image musicButtonImage;
        [SerializeField] private Sprite musicOn;
        [SerializeField] private Sprite musicOff;

        [Header("Account Action Buttons")]
        [SerializeField]
        private Button registerButton;
        [SerializeField]
        private Button changeRegistrationButton;
        [SerializeField]
        private Button deleteAccountButton;

        [Inject] protected AudioController audioController;
        [Inject] protected IUserService userService;

        public Button CloseButton => closeButton;

        public Button RegisterButton => registerButton;
        public Button ChangeRegistrationButton => changeRegistrationButton;
        public Button DeleteAccountButton => deleteAccountButton;

        public Button SfxButton => sfxButton;
        public Button MusicButton => musicButton;

        void Start()
        {
            // Each mute state the property emits swaps the icon sprite. TakeUntilDestroy ends both
            // subscriptions when this component is destroyed.
            audioController.SfxVolume.IsMuted.TakeUntilDestroy(this).Subscribe(isMuted =>
            {
                sfxButtonImage.sprite = isMuted ? sfxOff : sfxOn;
            });

            audioController.BackgroundMusicVolume.IsMuted.TakeUntilDestroy(this).Subscribe(isMuted =>
            {
                musicButtonImage.sprite = isMuted ? musicOff : musicOn;
            });
        }

        /// <summary>
        /// Refreshes the account buttons and mail on every open and resets to the main view,
        /// closing any confirmation left open from an earlier visit.
        /// </summary>
        public virtual void Show()
        {
            UpdateAccountButtons();
            userMail.text = userService.Profile.PlayerMail.Value;
            mainSubview.SetActive(true);
            deleteAccountModal.Hide();
            canvas.enabled = true;
        }

        public virtual void Hide()
        {
            canvas.enabled = false;
        }

        /// <summary>
        /// Hides the main view while the confirmation is up. Show on the modal replaces any earlier
        /// callback.
        /// </summary>
        public void ShowAccountDeletion(Action<bool> onAccountDeletion)
        {
            mainSubview.SetActive(false);
            
            deleteAccountModal.Hide();
            deleteAccountModal.Show(onAccountDeletion);
        }

        /// <summary>
        /// A registered user sees the change-registration and delete buttons; an unregistered user
        /// sees only the register button.
        /// </summary>
        void UpdateAccountButtons()
        {
            var registered = userService.IsUserRegistered();
            registerButton.gameObject.SetActive(!registered);
            changeRegistrationButton.gameObject.SetActive(registered);
            deleteAccountButton.gameObject.SetActive(registered);
        }
    }
}
