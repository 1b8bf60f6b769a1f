/*
 * Moves a highlight rectangle onto one of a set of buttons inside a programme selection area.
 * HighlightButton first sizes and places SelectionBackground to match ProgrammeSelection. It then
 * resizes and moves Highlight to the chosen button, either tweened over half a second or at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ToggleHighlightView : MonoBehaviour
{
    private float duration = 0.5f;

    [SerializeField]
    private RectTransform SelectionBackground;
    [SerializeField]
    private RectTransform ProgrammeSelection;
    [SerializeField]
    private RectTransform Highlight;

    [SerializeField]
    private Button[] Buttons;

    public void ResizeAndPositionMatch() 
    {
        // Forces the parent's layout now so ProgrammeSelection's rect is current before it is
        // copied.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)SelectionBackground.parent);
        SelectionBackground.sizeDelta = ProgrammeSelection.rect.size;
        SelectionBackground.anchoredPosition = ProgrammeSelection.anchoredPosition;
    }

    public void HighlightButton(int buttonIndex, bool useAnimation = true)
    {
        ResizeAndPositionMatch();

        var buttonRect = Buttons[buttonIndex].GetComponent<RectTransform>();

        if (useAnimation)
        {
            // Both tweens share one duration and easing, so the size and position changes finish
            // together.
            Highlight.DOSizeDelta(buttonRect.rect.size, duration).SetEase(Ease.OutCubic);
            Highlight.DOAnchorPos(buttonRect.anchoredPosition, duration).SetEase(Ease.OutCubic);
        } 
        else
        {
            Highlight.sizeDelta = buttonRect.rect.size;
            Highlight.anchoredPosition = buttonRect.anchoredPosition;
        }
    }
}
