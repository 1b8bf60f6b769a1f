using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.UserSelection
{
    public class UserSelectionView : MonoBehaviour, IUserSelectionView
    {
        [SerializeField] private UserSelectCard accountPrefab;
        [SerializeField] private Transform parent;
        [SerializeField] private Button newAccountButton;
        [SerializeField] private Button backButton;
        [Inject] private DiContainer container;
        [Inject] private FeatureFlags featureFlags;
        private UserSelectCard buttonPressed;
        public Button BackButton => backButton;
        [Inject] private AvatarImageProvider avatarImageProvider;

        public Action<Guid> OnAccount { get; set; }
        public Action OnNewAccount { get; set; }

        /// <summary>
        /// Creates one card per profile under the grid parent through the DI container, so the
        /// cards get their injections, then wires the new-account button and sets the grid pivot;
        /// calling it again adds duplicate cards and listeners.
        /// </summary>
        public void Initialize(Dictionary<Guid, UserProfileData> profiles)
        {
            foreach (Guid guid in profiles.Keys)
            {
                UserSelectCard userButton =
                    container.InstantiatePrefab(accountPrefab, parent).GetComponent<UserSelectCard>();
                
                // The card receives the Guid stored inside the profile, not the dictionary key,
                // and that is the value later passed to OnAccount.
                userButton.Initialize(profiles[guid].PlayerName.Value, profiles[guid].PlayerGuid.Value);

                string avatarId = profiles[guid].PlayerAvatarId.Value;
                Sprite sprite = avatarImageProvider.GetAvatarSpriteById(avatarId);
                // A card keeps its prefab image when no sprite is found for the avatar id.
                if (sprite != null)
                {
                    userButton.UpdatePicture(sprite);
                }
                
                // Each closure captures its own card, so buttonPressed records which card was
                // clicked before OnAccountSelected plays that card's feedback.
                userButton.OnUserSelected += guid1 =>
                {
                    buttonPressed = userButton;
                    OnAccountSelected(guid1);
                };
            }

            newAccountButton.onClick.AddListener(OnNewAccountSelected);
            SetPivot();
        }

        private void SetPivot()
        {
            // If 6 or more children - left align, otherwise center 
            RectTransform grid = parent.GetComponent<RectTransform>();
            // childCount counts every child of the grid parent. With 6 cards the count exceeds 5
            // and pivot x becomes 0; with 3 cards it stays centred at 0.5; y is always kept.
            if (parent.childCount > 5)
            {
                grid.pivot = new Vector2(0f, grid.pivot.y);
            }
            else
            {
                grid.pivot = new Vector2(.5f, grid.pivot.y);
            }
        }

        /// <summary>
        /// Relies on buttonPressed having been set by the card's click handler just before this
        /// call.
        /// </summary>
        private void OnAccountSelected(Guid guid)
        {
            buttonPressed.GetComponent<ButtonPosNegFeedback>().PositiveFeedback();
            OnAccount?.Invoke(guid);
        }


        private void OnNewAccountSelected()
        {
            newAccountButton.GetComponent<ButtonPosNegFeedback>().PositiveFeedback();
            OnNewAccount?.Invoke();
        }
    }
}
