/*
 * Drifts a UI element back and forth forever with a looping DOTween yoyo tween toward its start
 * position plus moveOffset. Each instance starts at a random point in the cycle and is killed on
 * disable.
 */
using DG.Tweening;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class CloudIdleBehaviour : MonoBehaviour
    {
        [SerializeField] protected AnimationCurve moveAnimationCurve;
        [SerializeField] protected Vector3 moveOffset = new Vector3(0.0f, 0.0f, 5.0f);
        [SerializeField] protected float moveDuration = 5.0f;
        
        protected Tween animationTween;
        
        protected void OnEnable()
        {
            float offset = Random.Range(0.0f, moveDuration);
            // Requires a RectTransform: on a plain Transform the cast gives null and the next line
            // throws.
            var rt = transform as RectTransform;
            animationTween = rt.DOLocalMove(rt.localPosition + moveOffset, moveDuration)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(moveAnimationCurve);
            
            // Advances the new tween by offset seconds: with moveDuration 5 and offset 3.2 it
            // starts 64% of the way to the target.
            animationTween.ManualUpdate(offset, offset);
        }
        
        protected void OnDisable()
        {
            animationTween.Kill(false);
        }
    }
}
