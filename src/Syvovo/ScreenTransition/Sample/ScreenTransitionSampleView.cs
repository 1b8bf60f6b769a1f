/*
 * Paints the referenced Image a random, fully opaque color, with hue, saturation and value each
 * drawn from 0 to 1 and alpha fixed at 1.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Syvovo.ScreenTransition.Sample
{
    public class ScreenTransitionSampleView : MonoBehaviour
    {
        #region Protected Variables
        [SerializeField] protected Image colorImage;
        #endregion

        #region Public Methods
        public void AssignRandomColor()
        {
            Color randomColor = Random.ColorHSV(0, 1, 0, 1, 0, 1, 1, 1);

            colorImage.color = randomColor;
        }
        #endregion
    }
}
