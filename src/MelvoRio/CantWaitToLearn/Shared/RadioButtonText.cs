/*
 * Makes a clickable labelled option. A click toggles its selection, and pressing and releasing
 * scale its RadioButton up and back. SetSelected recolours the label and background and updates
 * the RadioButton. Selecting raises OnSelected with this instance, which a container can use to
 * unselect the others. AddTo ties each subscription to the object's lifetime.
 */
using DG.Tweening;
using Polyglot;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Shared
{
    public class RadioButtonText : MonoBehaviour
    {
        public ISubject<RadioButtonText> OnSelected = new Subject<RadioButtonText>();

        /// <summary>
        /// When false, clicking an option that is already selected does nothing, so the user cannot
        /// clear it.
        /// </summary>
        public bool CanUnselectElement = true;

        [SerializeField]
        public RadioButton radioButton;

        [SerializeField]
        public LocalizedTextMeshProUGUI text;
        
        [SerializeField]
        public Image backgroundImage;

        [SerializeField]
        protected Color colorUnselected = new Color(17, 156, 188, 255);

        [SerializeField]
        protected Color colorSelected = new Color(0, 158, 73, 255);

        [SerializeField]
        protected Color backgroundColorUnselected = new Color(255, 255, 255, 0);

        [SerializeField]
        protected Color backgroundColorSelected = new Color(255, 255, 255, 255);
        
        private bool selected;
        
        public bool Selected => selected;
        /// <summary>
        /// Reads the text the localized label currently shows.
        /// </summary>
        public string Text => text.Text.text;
        
        private void Start()
        {
            var button = GetComponent<Button>();
            
            button.OnClickAsObservable()
                .Subscribe(x =>
                {
                    if (selected && !CanUnselectElement)
                    {
                        return;
                    }
                    
                    SetSelected(!selected);
                })
                .AddTo(this);

            button.OnPointerDownAsObservable()
                .Subscribe(x =>
                {
                    // On press the mark pops to 1.2 over 0.2 s with OutBack overshoot 2; on
                    // release it returns to 1 in 0.18 s.
                    radioButton.gameObject.transform.DOScale(1.2f, 0.2f)
                        .SetEase(Ease.OutBack)
                        .easeOvershootOrAmplitude = 2f;
                })
                .AddTo(this);
            
            button.OnPointerUpAsObservable()
                .Subscribe(x =>
                {
                    radioButton.gameObject.transform.DOScale(1f, 0.18f)
                        .SetEase(Ease.OutBack)
                        .easeOvershootOrAmplitude = 2f;
                })
                .AddTo(this);
        }

        public virtual void SetSelected(bool selected, bool broadcast = true)
        {
            this.selected = selected;
            this.radioButton.SetSelected(selected);
            this.text.Text.color = selected ? colorSelected : colorUnselected;
            this.backgroundImage.color = selected ? backgroundColorSelected : backgroundColorUnselected;

            // Unselecting never broadcasts, and passing broadcast false lets a container clear
            // siblings without each of them raising OnSelected again.
            if (selected & broadcast)
            {
                OnSelected.OnNext(this);
            }
        }
    }
}
