/*
 * Animates a pointing hand that pops in over a point or UI object and then repeats a tap motion
 * until it is hidden. Start builds one looping DOTween tap sequence. Show scales the hand up from
 * zero and then plays that sequence. Hide scales the hand down, deactivates the object and pauses
 * the loop. The tap dips the hand by offsetY and raises it by the same amount, so it comes back to
 * where Show placed it.
 */
using DG.Tweening;
using UnityEngine;

public class HandIcon : MonoBehaviour
{
    private Sequence sequenceTap;
    private float offsetY = 30f;
    
    private void Start()
    {
        sequenceTap = DOTween.Sequence();
        sequenceTap.Append(transform.DOScaleY(0.9f, 0.1f).SetEase(Ease.Linear))
            .Join(transform.DOScaleX(1.2f, 0.1f).SetEase(Ease.Linear)) // stretch down
            .Join(transform.DORotate(new(0, 0, 8), 0.15f).SetEase(Ease.OutQuad)) // also tilt a bit to make it look more interactive
            
            .Append(transform.DOScaleY(0.49f, 0.15f).SetEase(Ease.Linear))
            .Join(transform.DOScaleX(0.91f, 0.05f).SetEase(Ease.Linear)) // stretch UP
            .Join(transform.DOLocalMoveY(-offsetY, 0.05f).SetEase(Ease.Linear).SetRelative())
            
            .Append(transform.DOScale(1, 0.5f).SetEase(Ease.OutQuart))
            .Join(transform.DORotate(Vector3.zero, 0.2f).SetEase(Ease.InQuad))
            .Join(transform.DOLocalMoveY(offsetY, 0.2f).SetEase(Ease.Linear).SetRelative());
        
        sequenceTap.AppendInterval(0.7f);
        // -1 repeats the sequence without end, and SetLink kills it when this GameObject is
        // destroyed.
        sequenceTap.SetLoops(-1);
        sequenceTap.SetLink(gameObject);
    }

    public void Show(Vector2 point)
    {
        transform.localScale = Vector3.zero;
        // Places the hand offsetY above the target, so the downward part of the tap brings it onto
        // the point.
        transform.position = new Vector3(point.x, point.y + offsetY, transform.position.z);
        gameObject.SetActive(true);
        var sequenceShow = DOTween.Sequence();
        sequenceShow.Append(transform.DOScale(1, 0.3f).SetEase(Ease.OutQuad))
            .AppendCallback(() => { sequenceTap.Play(); });
    }
    
    public void Hide()
    {
        var sequenceHide = DOTween.Sequence();
        sequenceHide.Append(transform.DOScale(0, 0.14f).SetEase(Ease.InQuad))
            .AppendCallback(() =>
            {
                gameObject.SetActive(false);
                sequenceTap.Pause();
            });
    }

    public void ShowGameObject(GameObject gameObject)
    {
        // Inside this method the parameter hides this component's own gameObject. rect.center is
        // in the target's local space, and TransformPoint turns it into the world position Show
        // expects.
        var point = gameObject.GetComponent<RectTransform>().rect.center;
        var worldPoint = gameObject.transform.TransformPoint(new Vector3(point.x, point.y, 0));
        Show(worldPoint);
    }
    
    public bool IsActive()
    {
        return gameObject.activeSelf;
    }
}
