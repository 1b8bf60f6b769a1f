/*
 * One avatar tile. Populate stores its id and sprite and clears the checkmark,
 * UpdateSelectionState shows or hides the checkmark, and a button click forwards the stored id to
 * OnItemClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class AvatarSelectionItemView : MonoBehaviour
    {
        /// <summary>
        /// AvatarSelectionView attaches its handler here with +=; the null-conditional invoke makes
        /// a click on an unattached tile do nothing.
        /// </summary>
        public Action<string> OnItemClicked;
        
        [SerializeField] 
        private Button button;
        [SerializeField] 
        private GameObject checkmark;
        [SerializeField] 
        private Image image;

        #region PROPERTIES
        
        public string Id { get; set; }

        #endregion

        #region UNITY METHODS

        private void Start()
        {
            button.onClick.AddListener(OnSelect);
        }

        # endregion
        
        public void Populate(string id, Sprite avatar)
        {
            Id = id;
            image.sprite = avatar;
            UpdateSelectionState(false);
        }
        
        public void UpdateSelectionState(bool isSelected)
        {
            checkmark.gameObject.SetActive(isSelected);
        }
        
        private void OnSelect()
        {
            OnItemClicked?.Invoke(Id);
        }
    }
}
