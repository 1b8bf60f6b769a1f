/*
 * On touching a collider tagged OutOfBounds, moves this object's RectTransform to anchored y 0 and
 * keeps its x.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CollisionDetectionShadow : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("OutOfBounds"))
        {
            RectTransform currentRectTransform = gameObject.GetComponent<RectTransform>();
            currentRectTransform.anchoredPosition = new Vector2(currentRectTransform.anchoredPosition.x, 0f);
        }
    }
}
