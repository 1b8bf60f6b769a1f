/*
 * A clickable user card that shows a name and an avatar and, when clicked, reports the Guid it was
 * given through OnUserSelected.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.UserSelection
{
    public class UserSelectCard : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI usernameText;
        [SerializeField] private Image userProfilePic;
        private Guid guid;
        private Button button;
        public Action<Guid> OnUserSelected { get; set; }

        /// <summary>
        /// Must run before clicks reach the card, since it finds the sibling Button and registers
        /// the listener here; each further call adds another listener.
        /// </summary>
        public void Initialize(string username, Guid guid)
        {
            button = GetComponent<Button>();
            this.guid = guid;
            usernameText.text = username;
            button.onClick.AddListener(OnAccountSelected);
        }

        public void UpdatePicture(Sprite avatarSprite)
        {
            userProfilePic.sprite = avatarSprite;
        }

        private void OnAccountSelected()
        {
            // Nothing happens when no handler is attached.
            OnUserSelected?.Invoke(guid);
        }
    }
}
