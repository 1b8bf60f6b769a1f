/*
 * Instantiates one tile per sprite from the avatar image provider into a container, keyed by
 * avatar id, and keeps at most one tile marked as selected. Tile clicks are only forwarded to
 * AvatarButtonClicked, so the controller decides what to select. Confirm raises
 * ConfirmButtonClicked with the guid from SetAccountToEdit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Gameworld;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class AvatarSelectionView : MonoBehaviour
    {
        public Action<string> AvatarButtonClicked;
        public Action<Guid> ConfirmButtonClicked;
        
        [SerializeField]
        private AvatarSelectionItemView avatarSelectionPrefab;
        [SerializeField] 
        private Transform avatarContainer;
        [SerializeField]
        private Generic.ButtonView confirmButton;

        [Inject] 
        private AvatarImageProvider avatarImageProvider;
        
        private Dictionary<string, AvatarSelectionItemView> avatarCollection = new Dictionary<string, AvatarSelectionItemView>();
        private AvatarSelectionItemView currentSelected;

        /// <summary>
        /// Stays Guid.Empty until SetAccountToEdit is called, which happens only when a profile
        /// exists.
        /// </summary>
        private Guid accountToEdit;
        
        #region PROPERTIES
        
        public Dictionary<string, AvatarSelectionItemView> AvatarImageCollection => avatarCollection;
        
        #endregion

        #region UNITY METHODS
        
        private void Awake()
        {
            confirmButton.Button.onClick.AddListener(HandleConfirmationButton);
        }

        #endregion
        
        public void SetAccountToEdit(Guid guid)
        {
            accountToEdit = guid;
        }
        
        /// <summary>
        /// Combining with AvatarButtonClicked captures its handlers at this moment, so they must be
        /// attached before Populate, as the controller does in Start. Calling Populate twice throws
        /// on Add for the repeated ids.
        /// </summary>
        public void Populate()
        {
            foreach ((string id, Sprite sprite) in avatarImageProvider.AvatarSpritesById)
            {
                var obj = Instantiate(avatarSelectionPrefab.gameObject, avatarContainer);
                var selectionItem = obj.GetComponent<AvatarSelectionItemView>();
                selectionItem.Populate(id, sprite);
                selectionItem.OnItemClicked += AvatarButtonClicked;
                avatarCollection.Add(id, selectionItem);
            }
        }

        public string GetSelectedAvatarId()
        {
            // Unity's object-to-bool check treats an unset or destroyed tile as no selection,
            // which yields an empty string.
            return currentSelected ? currentSelected.Id : string.Empty;
        }
        
        public void SelectDefaultAvatar()
        {
            // Picks whichever entry the dictionary enumerates first.
            SelectAvatarById(avatarCollection.FirstOrDefault().Key);
        }
        
        /// <summary>
        /// Unknown ids leave the current selection untouched; the old tile is cleared before the
        /// new one is marked, so at most one checkmark shows.
        /// </summary>
        public void SelectAvatarById(string id)
        {
            if (avatarCollection.ContainsKey(id))
            {
                currentSelected?.UpdateSelectionState(false);
                currentSelected = avatarCollection[id];
                currentSelected.UpdateSelectionState(true);
            }
        }

        private void HandleConfirmationButton()
        {
            ConfirmButtonClicked?.Invoke(accountToEdit);
        }

        private void OnDestroy()
        {
            confirmButton.Button.onClick.RemoveListener(HandleConfirmationButton);
        }
    }
}
