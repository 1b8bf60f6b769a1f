/*
 * Recolours a toggle from its isOn state when SetToggleColors is called: on gives white text on a
 * blue background, off gives blue text on white.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class ToggleView : MonoBehaviour
    {
        public Toggle toggle;

        [SerializeField]
        private Image backgroundImage;

        [SerializeField]
        private TMP_Text label;

        [SerializeField]
        private Color blue;

        public void SetToggleColors()
        {
            backgroundImage.color = toggle.isOn ? blue : Color.white;
            label.color = toggle.isOn ? Color.white : blue;
        }
    }
}
