/*
 * Resizes the Image on each page to fill its parent rect while keeping the texture's aspect ratio.
 * It runs when BookHeightAdjuster reports new dimensions, and FitImages can also be called
 * directly. Start subscribes to that event and OnDestroy unsubscribes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FitImageToParent : MonoBehaviour
{
    [SerializeField]private RectTransform[] pages;

    [SerializeField] private  BookHeightAdjuster bookHeightAdjuster;

    public void Start()
    {
        if (bookHeightAdjuster != null)
        {
            bookHeightAdjuster.OnDimensionsUpdated.AddListener(FitImages);
        }
    }

    public void FitImages()
    {
        foreach (RectTransform page in pages)
            FitImage(page);
    }


    private void OnDestroy()
    {
        if (bookHeightAdjuster != null)
        {
            bookHeightAdjuster.OnDimensionsUpdated.RemoveListener(FitImages);
        }
    }

    public void FitImage(RectTransform page)
    {
        var image = page.GetComponent<Image>();
        // Pages with no Image, or an Image with no texture, keep their size.
        if (image == null) return;

        if (image.mainTexture == null) return;

        var originalWidth = image.mainTexture.width;
        var originalHeight = image.mainTexture.height;

        var shortestSideSize = Mathf.Min(originalWidth, originalHeight);

        var ratio = (float)originalWidth / (float)originalHeight;

        var pageParent = page.transform.parent.GetComponent<RectTransform>();

        float width, height;
        // Textures that are portrait or square fill the parent's width; landscape ones fill its
        // height. For example, an 800×1200 texture has ratio 0.667, so a parent width of 300 gives
        // a size of 300×450.
        if (shortestSideSize == originalWidth)
        {
            width = pageParent.rect.width;
            height = width / ratio;

            Debug.Log("Width fitted: " + page.gameObject.name + ", " + width + ", " + height + ", Parent width: " + pageParent.rect.width);
        }
        else
        {
            height = pageParent.rect.height;
            width = height * ratio;
        }

        page.sizeDelta = new Vector2(width, height);
    }
}
