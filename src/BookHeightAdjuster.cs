/*
 * Waits one frame, forces the spread's layout to rebuild, and copies the spread's resulting height
 * onto the cover. It then raises OnDimensionsUpdated so that listeners such as FitImageToParent
 * can resize against the new size.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BookHeightAdjuster : MonoBehaviour
{
    [SerializeField] private RectTransform bookSpreadRect;
    [SerializeField] private RectTransform bookCoverRect;
    [SerializeField] private CanvasGroup spreadCanvasGroup;

    public UnityEvent OnDimensionsUpdated;

    private void Start()
    {
        StartCoroutine(UpdateBookCoverHeightAfterFrame()); 
    }

    private IEnumerator UpdateBookCoverHeightAfterFrame()
    {
        // Yielding null puts off the measurement by one frame, so other objects' Start methods run
        // before the spread is rebuilt and read.
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(bookSpreadRect); 
        SetHeight(bookCoverRect, bookSpreadRect.rect.height);
        OnDimensionsUpdated?.Invoke();
    }

    private void SetHeight(RectTransform rect, float height)
    {
        Vector2 baseRectSize = rect.sizeDelta;
        baseRectSize.y = height;
        rect.sizeDelta = baseRectSize;
    }
}
