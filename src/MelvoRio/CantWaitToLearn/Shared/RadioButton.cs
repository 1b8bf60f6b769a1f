/*
 * Shows a single radio mark: selecting it sets the image to one of two colours and turns the mark
 * 180 degrees about Z.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Shared
{
    public class RadioButton : MonoBehaviour
    {
        [SerializeField]
        private Image img;
        
        [SerializeField]
        private Color colorUnselected = new Color(17, 156, 188, 255);

        [SerializeField]
        private Color colorSelected = new Color(0, 158, 73, 255);

        private bool selected;

        public bool Selected => selected;

        private void Awake()
        {
            // Falls back to the Image on the same object, then applies the initial unselected
            // state.
            if (img == null)
            {
                img = GetComponent<Image>();
            }

            SetSelected(selected);
        }
        
        public void SetSelected(bool selected)
        {
            this.selected = selected;
            this.img.color = selected ? colorSelected : colorUnselected;

            var rotation = selected ? 180 : 0 ;
            // Keeps the existing x and y angles.
            this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y, rotation);
        }
    }
}
