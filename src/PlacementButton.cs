/*
 * Extends a selectable text button into a placement option that shows a grade, a level and a list
 * of localized lesson descriptions. Init fills in the grade and level parameters, creates one
 * description item per key under descriptionParent and subscribes to clicks on placementButton. On
 * each click, if the descriptions are taller than their parent, they slide up or back down by the
 * overflow.
 */
using DG.Tweening;
using Polyglot;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlacementButton : SelectableButtonWithText 
{
    [Header("Placment Button")]
    [SerializeField]
    private LocalizedTextMeshProUGUI gradeText;
    [SerializeField]
    private LocalizedTextMeshProUGUI levelText;

    [SerializeField]
    private RectTransform descriptionParent;

    [SerializeField]
    private Button placementButton;
    
    [SerializeField] 
    private LocalizedTextMeshProUGUI descriptionPrefab;

    /// <summary>
    /// Tracks which way the next click scrolls: false moves the content up, true moves it back.
    /// </summary>
    private bool isMovedUp;
    
    public void Init(int grade, int buildingIndex, List<string> lessonLocalisationKeys)
    {
        gradeText.SetParameters(grade);
        levelText.SetParameters(buildingIndex);

        for (int i = 0; i < lessonLocalisationKeys.Count; i++)
        {
            var lessonitem = Instantiate(descriptionPrefab, descriptionParent);
            lessonitem.Key = lessonLocalisationKeys[i];
            // Records each new item's text in the inherited texts list.
            texts.Add(lessonitem.Text);
        }

        placementButton.OnPointerClickAsObservable().Subscribe(x => ScrollButtonContent()).AddTo(this);
    }

    private void ScrollButtonContent()
    {
        RectTransform parentRect = descriptionParent.parent as RectTransform;
        // If the content fits inside its parent, it never moves and isMovedUp stays unchanged.
        if (descriptionParent.rect.height > parentRect.rect.height)
        {
            // Example: content 300 tall in a 200-tall parent gives 100, so the first click raises
            // it by 100 and the second click lowers it back.
            float diffYPos = descriptionParent.rect.height - parentRect.rect.height;
            Vector2 newPositon = Vector2.zero;
            if (isMovedUp)
                newPositon = descriptionParent.anchoredPosition - new Vector2(0, diffYPos);
            else
                newPositon = descriptionParent.anchoredPosition + new Vector2(0, diffYPos);

            descriptionParent.DOAnchorPos(newPositon, 1).SetEase(Ease.InOutCubic);

            isMovedUp = !isMovedUp;
        }
    }
}
