/*
 * Shows one grade option as a toggle-like button. SetSelected swaps the image and label colours,
 * and the sprite, between a selected look and a plain look. SetDownloadIconVisible shows or hides
 * an icon. Both methods store their state so that Awake can reapply it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace MelvoRio.CantWaitToLearn.Grades
{
    public class GradeButton : UIBehaviour
    {
        [Header("References")]
        [SerializeField] private Image buttonImage = null;
        [SerializeField] private Sprite selectedSprite = null;
        [SerializeField] private Sprite deselectedSprite = null;
        [SerializeField] private TextMeshProUGUI buttonLabel = null;
        [SerializeField] private GameObject downloadIcon = null;

        [Header("Visual configuration")]
        [SerializeField] private Color buttonColor = Color.white;
        [SerializeField] private Color buttonColorSelected = new Color(0f, .671f, .31f, 1f);
        [SerializeField] private Color labelColor = new Color(.341f, .506f, .835f, 1f);
        [SerializeField] private Color labelColorSelected = Color.white;

        private bool downloadIconVisible;
        private bool isSelected = false;

        /// <summary>
        /// Both flags start false, so on load the icon is hidden and the plain look is applied
        /// before any caller sets a state.
        /// </summary>
        private void Awake()
        {
            // Ensure the UI represents the init state
            SetDownloadIconVisible(downloadIconVisible);
            SetSelected(isSelected);
        }

        public void SetDownloadIconVisible(bool visible)
        {
            downloadIconVisible = visible;
            downloadIcon.SetActive(downloadIconVisible);
        }

        public void SetSelected(bool selected)
        {
            isSelected = selected;

            if (isSelected)
            {
                buttonImage.color = buttonColorSelected;
                buttonLabel.color = labelColorSelected;

                // The sprite is changed only when a selected sprite is assigned. Without one, the
                // image keeps its sprite and only its colour marks the state.
                if (selectedSprite != null) buttonImage.sprite = selectedSprite;
            }
            else
            {
                buttonImage.color = buttonColor;
                buttonLabel.color = labelColor;

                if (selectedSprite != null) buttonImage.sprite = deselectedSprite;
            }

        }
    }
}
