/*
 * Reacts to 2D physics contacts on this object. A Ground contact, accepted at most once per half
 * second, marks the linked view grounded, squashes it, resets its shadow and reports the landing.
 * An OutOfBounds contact snaps the RectTransform's anchored y to 0 and keeps its x.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.DownloadableContent;

public class CollisionDetection : MonoBehaviour
{
    [SerializeField] DownloadableContentView downloadableContentView;
    [SerializeField] private Rigidbody2D myRigidbody;

    [SerializeField] private Collider2D shadowCollider;
    [SerializeField] private Collider2D SheepCollider;

    private float cooldownTime = 0.5f;
    /// <summary>
    /// Starts at negative infinity so the first Ground contact always passes the cooldown check.
    /// </summary>
    private float lastCollisionTime = float.NegativeInfinity;

    private void Start()
    {
        // Stops the sheep and shadow colliders from pushing each other.
        Physics2D.IgnoreCollision(SheepCollider, shadowCollider, true);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Ground") && Time.time > lastCollisionTime + cooldownTime)
        {
            downloadableContentView.SetGroundedStatus(true);
            downloadableContentView.Squash();
            downloadableContentView.ResetShadowSize();
            lastCollisionTime = Time.time;
            downloadableContentView.TouchedTheGround();
        }
        if (collision.collider.CompareTag("OutOfBounds"))
        {
            RectTransform currentRectTransform = gameObject.GetComponent<RectTransform>();
            currentRectTransform.anchoredPosition = new Vector2(currentRectTransform.anchoredPosition.x, 0f);
        }
    }
}
