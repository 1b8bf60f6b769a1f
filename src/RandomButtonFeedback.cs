/*
 * Gives a pressed button visual feedback. Pointer down snaps it back to the scale and position
 * recorded on first use. Pointer up springs it back to that scale and plays one animation picked
 * at random. The first touch caches startScale (the x of the local scale) and startPos, and Reset
 * clears the cache so the next touch records them again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class RandomButtonFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] public float scaleMultiplier = 1.08f;
    private float startScale = 1f;
    private Vector3 startPos = Vector3.zero;
    [SerializeField] public float a = 43f;
    [SerializeField] public float p = 1f;
    [SerializeField] public float t = 0.22f;
    [SerializeField] public float t2 = 0.61f;
    private void Start()
    {
        
    }
    private bool foundStartScale = false;
    public void Reset()
    {
        foundStartScale = false;
    }
    /// <summary>
    /// Records the resting scale and position only once. Every press then snaps the button back to
    /// them and clears rotation.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData=null)
    {
        if (!foundStartScale)
        {
            startScale = transform.localScale.x;
            startPos = transform.position;
            foundStartScale = true;
        }
        transform.rotation = Quaternion.Euler(Vector3.zero);
        transform.localScale = Vector3.one * startScale;
        transform.position = startPos;
        return;

    }
    public void OnPointerUp(PointerEventData eventData)
    { 
        transform.DOKill();
        // Rotate and Bounce leave this spring-back tween running. Default and FlipX kill it and
        // run their own.
        transform.DOScale(startScale, 0.55f).SetEase(DG.Tweening.Ease.OutBack).easeOvershootOrAmplitude = 1.4f;
        PlayRandomAnimation();
    }

    public void PlayRandomAnimation()
    {
        if (!foundStartScale)
        {
            startScale = transform.localScale.x;
            startPos = transform.position;
            foundStartScale = true;
        }
        // Rotate is listed twice, so with Range's exclusive upper bound it is picked 2 times in 5
        // (40%). Bounce, Default and FlipX get 20% each.
        System.Action[] animations = {Rotate, Rotate, Bounce,  Default, FlipX};
        int animationType = UnityEngine.Random.Range(0, animations.Length);
        animations[animationType]();
    }

    private void Default()
    {
        transform.DOKill();
        // Default grows to startScale*scaleMultiplier*1.1 in 0.15 s, for example 1*1.08*1.1 =
        // 1.188, then springs back over 0.55 s.
        transform.DOScale(startScale * scaleMultiplier * 1.1f, 0.15f).SetEase(DG.Tweening.Ease.OutQuad).OnComplete(() =>
        {
            transform.DOScale(startScale, 0.55f).SetEase(DG.Tweening.Ease.OutBack).easeOvershootOrAmplitude = 1.4f;
        });

    }
    private void FlipX()
    {
        float animationDuration = 0.33f;
        transform.DOKill();
        // FlipX squeezes x to 0 and back as 2 yoyo loops of 0.165 s each, 0.33 s in total, then
        // springs to startScale.
        transform.DOScaleX(0, animationDuration * 0.5f).SetEase(DG.Tweening.Ease.Linear).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
        {
            transform.DOScale(startScale, 0.55f).SetEase(DG.Tweening.Ease.OutBack).easeOvershootOrAmplitude = 1.4f;
        });
        return;
    }

    private void Elastic()
    {
        float overshoot = 2.55f;
        float period = 0.0f;
        float duration = 1f;
        transform.DOKill();
        transform.DOScale(startScale, duration).SetEase(DG.Tweening.Ease.OutElastic, overshoot, period);
    }
    private void ScaleUp()
    {
        float add = 1.3f;
        float t1 = 0.5f;
        float t2 = 0.5f;
        transform.DOScale(startScale * scaleMultiplier * 1.1f * add, t1).SetEase(DG.Tweening.Ease.OutQuad).OnComplete(() =>
        {
            transform.DOScale(startScale, t2).SetEase(DG.Tweening.Ease.OutBack).easeOvershootOrAmplitude = 1.4f;
        });

    }
    private void Bounce()
    {
        float t1 = 0.22f;
        float t2 = 0.61f;
        // Bounce lifts the world y by 60 units in 0.22 s, then drops back with OutBounce. It kills
        // no tweens, so it runs alongside the pointer-up scale tween.
        transform.DOMoveY(startPos.y + 60f, t1).SetEase(DG.Tweening.Ease.OutQuad).OnComplete(() =>
        {
            transform.DOMoveY(startPos.y, t2).SetEase(DG.Tweening.Ease.OutBounce).easeOvershootOrAmplitude = a;
        });

    }
    private void Rotate()
    {
        float angle = 130f;
        float duration = 0.32f;
        float duration2 = 1.6f;
        // After pointer down the rotation is identity, so its x, y and z components are 0 and this
        // sets a 0.1 degree tilt. The tween back to zero then uses OutElastic with amplitude 130
        // and period 0.32 over 1.6 s.
        transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, transform.rotation.z - 0.1f);
        transform.DORotate(Vector3.zero, duration2, RotateMode.Fast).SetEase(DG.Tweening.Ease.OutElastic, angle, duration);

    }
}
