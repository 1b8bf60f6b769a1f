/*
 * Adds press feedback to a Button or Toggle: a press scales it up with a bounce and a release
 * scales it back. A release counts as a tap only if the press began on an interactable control,
 * the pointer is still on it and it was not a drag. While pressed, raycasts on every other
 * ButtonFeedback image are turned off and this image's hit area grows by 80 on each side. Leaving
 * acts as a release without a tap, and re-entering while held presses again. Presses and taps are
 * published on OnPointerDownRX and OnPointerUpRX.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.View
{
    public class ButtonFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
    {
        public ISubject<ButtonFeedback> OnPointerUpRX = new Subject<ButtonFeedback>();
        public ISubject<ButtonFeedback> OnPointerDownRX = new Subject<ButtonFeedback>();
        public static float scaleMultiplierDef = 1.2f;
        [SerializeField] public float scaleMultiplier = scaleMultiplierDef;
        [SerializeField] public bool isBouncy = true;
        [SerializeField] public bool inFrontOnInteract;
        [SerializeField] public bool playSoundOnTap;
        [SerializeField] public bool SetStartScaleOnPress;

        /// <summary>
        /// The scale the button returns to on release and the base for the press scale. Start
        /// resets it to 1; SetStartScaleOnPress or SetStartScaleAtCurrent can capture the current
        /// scale instead.
        /// </summary>
        protected float startScale = 1f;
        private Image img;
        protected Selectable button;
        private bool foundStartScale = false;
        private bool hoveredOut = false;
        private bool buttonDown = false;
        /// <summary>
        /// Set when a press began on a non-interactable control, so the matching release is
        /// ignored.
        /// </summary>
        private bool ignorePointerUp = false;
        
        [Inject, HideInInspector] public AudioController audioController;

        protected virtual void Start()
        {
            startScale = 1f;
            img = GetComponent<Image>();
            button = GetComponent<Button>();
            // Falls back to a Toggle when there is no Button. With neither, IsButtonInteractable
            // is false and every press is refused.
            if(button == null)
                button = GetComponent<Toggle>();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnPointerDownCustom(eventData);
        }
     
        public void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpCustom(eventData);

            // A drag that never left the button keeps buttonDown and the enlarged hit area; any
            // other release clears both.
            if (!eventData.dragging || hoveredOut)
            {
                SetRaycastPadding(0);
                buttonDown = false;
            }
        }
        public virtual bool OnPointerDownCustom(PointerEventData eventData = null)
        {
            if (!IsButtonInteractable())
            {
                ignorePointerUp = true;
                return false;
            }
            ignorePointerUp = false;
            hoveredOut = false;
            // special case used with character btn (pink teacher), save the preview scale
            if (SetStartScaleOnPress && foundStartScale == false)
            {
                // Only the first press captures the scale, so later presses reuse it even if the
                // transform was rescaled in between.
                startScale = this.transform.localScale.x;
                foundStartScale = true;
            }

            // If an earlier tween left the button smaller, it snaps up to startScale first, so the
            // press grows from at least the base size.
            if (this.transform.localScale.x < startScale || this.transform.localScale.y < startScale)
            {
                this.transform.localScale = new Vector3(startScale, startScale, startScale);
            }

            // Killing the running tweens lets the press animation replace a release animation that
            // is still playing.
            this.transform.DOKill();

            // do the bounce
            if (isBouncy)
            {
                // One randomly chosen axis overshoots in 0.3 s while the other wobbles elastically
                // over 1 s. With startScale 1 and a multiplier of 1.2, both axes end at 1.2.
                if (UnityEngine.Random.value > .5f)
                {
                    this.transform.DOScaleX(startScale * scaleMultiplier, 0.3f).SetEase(Ease.OutBack);
                    this.transform.DOScaleY(startScale * scaleMultiplier, 1f).SetEase(Ease.OutElastic).easeOvershootOrAmplitude = 1.5f;
                }
                else
                {
                    this.transform.DOScaleY(startScale * scaleMultiplier, 0.3f).SetEase(Ease.OutBack);
                    this.transform.DOScaleX(startScale * scaleMultiplier, 1f).SetEase(Ease.OutElastic).easeOvershootOrAmplitude = 1.5f; ;
                }
            }
            else
            {
                this.transform.DOScale(startScale * scaleMultiplier, 0.3f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 3f;
            }

            // Other buttons' images stop catching pointer events while this one is held;
            // OnPointerUpCustom turns them back on.
            SetRayCastAllButtonFeedbacks(false);

            CheckIfBringInFront();

            // Calls without eventData, such as the re-press from OnPointerEnter, animate the
            // button but don't widen the hit area, set buttonDown or publish.
            if (eventData != null)
            {
                SetRaycastPadding(80);

                buttonDown = true;

                OnPointerDownRX.OnNext(this);
            }

            return true;
        }

        public virtual bool OnPointerUpCustom(PointerEventData eventData = null)
        {
            // Even when the release is refused, raycasts on the other buttons are restored if this
            // button had registered a press.
            if (ignorePointerUp||!IsButtonInteractable())
            {
                if (buttonDown)
                    SetRayCastAllButtonFeedbacks(true);
                return false;
            }

            // With no press registered, or after the pointer has left, there is nothing to
            // release.
            if (!buttonDown)
            {
                return false;
            }
            if (hoveredOut)
            {
                return false;
            }

            this.transform.DOKill();

            // bounce back to original scale
            if (isBouncy)
            {
                this.transform.DOScale(startScale, 1.3f).SetEase(Ease.OutElastic).easeOvershootOrAmplitude = 1.1f; 
            }
            else
            {
                this.transform.DOScale(startScale, 0.3f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 3f;
            }

            SetRayCastAllButtonFeedbacks(true);

            if (eventData != null)
            {
                // A drag release still shrinks the button back and restores raycasts, but it is
                // not a tap and publishes nothing.
                if (eventData.dragging)
                {
                    return false;
                }

                SetRaycastPadding(0);
                if (playSoundOnTap)
                    audioController?.PlayOneShot(AudioIds.Click, 1f);
                OnPointerUpRX.OnNext(this);

                return true;
            }

            // Calls without eventData, as from OnPointerExit, only animate the button back and
            // never count as a tap.
            return false;
        }

        public bool IsButtonInteractable()
        {
            if(button == null) return false;
            // Both the component's enabled flag and its interactable state must be true.
            return (button.enabled && button.interactable);
        }
        
        public void CheckIfBringInFront()
        {
            if (inFrontOnInteract)
            {
               
                //first check if there is any layout group that will flip our layout after bringing to front
                LayoutGroup[] layoutGroups = GetComponentsInParent<LayoutGroup>();
                
                foreach (LayoutGroup lg in layoutGroups)
                {
                    lg.enabled = false;
                }

                // if there is still parent, put it in front
                if (layoutGroups.Length > 1)
                {
                    layoutGroups[0].gameObject.transform.SetAsLastSibling();
                }
                this.transform.SetAsLastSibling();

            }
        }

        void SetRayCastAllButtonFeedbacks(bool raycastTarget)
        {
            //disable all raycasts when pressed this button
            var all = GameObject.FindObjectsOfType<ButtonFeedback>();
            foreach (ButtonFeedback bf in all)
            {
                // except for highest in thiz
                if (bf != this)
                {
                    var image = bf.transform.GetComponent<Image>();
                    if (image)
                        image.raycastTarget = raycastTarget;
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Entering matters only while a press is held on this button and the pointer had left
            // it.
            if (!buttonDown)
            {
                return;
            }
            if (hoveredOut)
            {
                // Re-pressing without eventData scales the button up and turns raycasts off again;
                // buttonDown is still true from the original press.
                OnPointerDownCustom();
                
                hoveredOut = false;
            }
        }

        // mouse was not clicked, but the pointer moved out of the button
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!buttonDown)
            {
                return;
            }

            // hoveredOut is set only after this call, otherwise OnPointerUpCustom would return
            // before animating back; buttonDown stays set so re-entering can re-press.
            OnPointerUpCustom();
            hoveredOut = true;

        }

        // adjusts the radius in which when you release your finger on it, the button will be pressed (ui raycast padidng)
        void SetRaycastPadding(int padding)
        {
            if (img)
            {
                // Unity treats negative raycast padding as enlarging the hit area, so 80 widens
                // each side by 80 and 0 restores the image bounds.
                img.raycastPadding = Vector4.one * -padding;
            }
            else
            {
                Debug.Log("Warning: couldn't adjust raycast since there's no image component");
            }
        }

        public void SetStartScaleAtCurrent()
        {
            // Only x is read; the press and release tweens then apply that value to every axis.
            startScale = transform.localScale.x;
        }
    }
}
