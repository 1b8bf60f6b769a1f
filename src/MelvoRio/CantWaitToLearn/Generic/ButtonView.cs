/*
 * Wraps a UI button with a label, an optional icon and an optional "new" badge. It keeps the
 * button's sprite and icon colour in step with its interactable flag, and pops the badge in with a
 * scale tween.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MelvoRio.CantWaitToLearn.Generic
{
    public class ButtonView : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text text;
        [SerializeField] private Image icon;
        [SerializeField] private Color activeColor;
        
        [SerializeField] private GameObject newIcon = default;
        [SerializeField, Header("Animation Settings")] private float newIconPopDuration = 0.5f;
        [SerializeField] private Ease newIconPopEase = Ease.OutElastic;
        [SerializeField] private float newIconPopOvershoot = 1.0f;

        [SerializeField] private float newIconPopDelay = 1.0f;

        [SerializeField] private Sprite inactiveSprite;
        [SerializeField] private Sprite activeSprite;

        /// <summary>
        /// This is the label colour at 30% alpha, captured in Awake; without a label it stays the
        /// default all-zero colour, which is fully transparent.
        /// </summary>
        private Color inactiveColor;

        public Button Button
        {
            get { return button;}
        }

        private void Awake()
        {
            if (text == null) return;
            
            inactiveColor = new Color(
                text.color.r,
                text.color.g,
                text.color.b,
                0.3f);
        }
        
        private void Start()
        {
            // Re-applies the serialized interactable flag so the sprite and icon match it at
            // start.
            SetButtonInteractable(button.interactable);
        }

        public bool GetButtonInteractable()
        {
            return button.interactable;
        }
        
        public void SetButtonInteractable(bool interactable)
        {
            button.interactable = interactable;

            // Sprites swap only when both are assigned; if either is missing, the image keeps its
            // current sprite.
            if (activeSprite != null && inactiveSprite != null)
            {
                button.image.sprite = interactable ? activeSprite : inactiveSprite;
            }

            if (icon != null)
            {
                icon.color = interactable ? activeColor : inactiveColor;
            }
        }

        public void ShowNewIcon()
        {
            if (newIcon == null) return;
            newIcon.SetActive(true);
            // Killing running tweens first lets a repeat call restart the pop from zero scale
            // instead of stacking tweens.
            newIcon.transform.DOKill();
            newIcon.transform.localScale = Vector3.zero;
            newIcon.transform.DOScale(Vector3.one, newIconPopDuration).SetEase(newIconPopEase, newIconPopOvershoot).SetDelay(newIconPopDelay);
        }
    }
}
