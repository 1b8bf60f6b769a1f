/*
 * Button component that plays a click sound on pointer release when an audio controller has been
 * injected, and carries shape data in public fields.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding {
    [Serializable]
    public class ShapeButton : MonoBehaviour, IPointerUpHandler {
        [Inject]
        [HideInInspector]
        public AudioController audioController;

        public Button button;
        public int shapeType;
        public int shapeSize;
        public Shape shape;

        public ShapeButton(Button button, Shape shape)
        {
            this.button = button;
            this.shape = shape;
        }

        public void OnPointerUp(PointerEventData eventData) {
            // The null-conditional skips the sound when injection did not happen.
            audioController?.PlayOneShot(AudioIds.Click, 1f);
        }
    }
}
