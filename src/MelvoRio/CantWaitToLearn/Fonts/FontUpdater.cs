/*
 * Sets this object's TextMeshPro font from the injected FontProvider. At Awake it looks the font
 * up by the name of the serialized FontWeight, and GetRandomFont sets a random one instead.
 */
using TMPro;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Fonts
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class FontUpdater : MonoBehaviour
    {
        [Inject] FontProvider fontController;
        [SerializeField] private FontWeight fontStyles;

        private void Awake()
        {
            // Without an injected provider, the text keeps its current font.
            if (fontController == null)
                return;

            var font = fontController.GetFontById(fontStyles.ToString());
            
            GetComponent<TextMeshProUGUI>().font = font;
        }

        public void GetRandomFont()
        {
            var font = fontController.GetRandomFont();
            
            GetComponent<TextMeshProUGUI>().font = font;
        }
    }
}
