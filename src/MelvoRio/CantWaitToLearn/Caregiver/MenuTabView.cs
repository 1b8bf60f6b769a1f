/*
 * A single tab button in the caregiver menu. Clicking it publishes its PanelName on
 * TabButtonPushed. The menu view calls it to recolor on highlight and to shrink or widen it.
 * Shrinking hides the label only once the width tween completes, while widening shows the label
 * before its tween starts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class MenuTabView : MonoBehaviour
    {
        [SerializeField] protected float normalWidth = 620;
        [SerializeField] protected float minimizedWidth = 120;
        
        [SerializeField] private PanelName tabType;
        [SerializeField] private Color normalColor;
        [SerializeField] private Color highlightedColor;
        [SerializeField] private TextMeshProUGUI buttonLabel;

        private Button tabButton;
        private Image tabImage;

        Tweener foldTween;

        public ISubject<PanelName> TabButtonPushed = new Subject<PanelName>();
        public PanelName TabType => tabType;

        void Awake()
        {
            // Requires an Image and a Button on the same GameObject. The click listener is added
            // here, once.
            tabImage = GetComponent<Image>();
            tabButton = GetComponent<Button>();
            tabButton.onClick.AddListener(OnButtonPushed);
        }

        public void Minimize()
        {
            var newSize = GetComponent<RectTransform>().sizeDelta;
            newSize.x = minimizedWidth;
            // Killing the previous tween also drops its OnComplete. So a maximize that interrupts
            // a minimize leaves the label visible, and a minimize that interrupts a maximize hides
            // it only at its own end.
            foldTween.Kill();
            foldTween = GetComponent<RectTransform>().DOSizeDelta(newSize, 0.5f)
                .OnComplete(() => buttonLabel.gameObject.SetActive(false));
        }

        public void Maximize()
        {
            var newSize = GetComponent<RectTransform>().sizeDelta;
            newSize.x = normalWidth;
            // Shown before the tween starts, so the label is visible while the tab widens.
            buttonLabel.gameObject.SetActive(true);
            foldTween.Kill();
            foldTween = GetComponent<RectTransform>().DOSizeDelta(newSize, 0.5f);
        }
        
        public void ShowHighlightedColor()
        {
            tabImage.color = highlightedColor;
        }

        public void ShowNormalColor()
        {
            tabImage.color = normalColor;
        }

        void OnButtonPushed()
        {
            TabButtonPushed.OnNext(tabType);
        }
    }
}
