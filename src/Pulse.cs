/*
 * Loops the object's scale forever between punchScale and one, each leg taking punchDuration with
 * InOutSine easing, starting from Start. SetLink kills the sequence when this GameObject is
 * destroyed, and each call adds one more sequence.
 */
using UnityEngine;
using DG.Tweening;


public class Pulse : MonoBehaviour
{
 
    
    [SerializeField] private Vector3 punchScale;
    [SerializeField] private float punchDuration;
    [SerializeField] private int punchVibrato;
    [SerializeField] private float punchElasticity;
    

    private void Start()
    {
        
        PunchScaleAnimation();
    }

    public void PunchScaleAnimation()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(punchScale, punchDuration).SetEase(Ease.InOutSine));
        sequence.Append(transform.DOScale(Vector3.one, punchDuration).SetEase(Ease.InOutSine));
        sequence.SetLoops(-1, LoopType.Restart);
        sequence.SetLink(this.gameObject);
        
        
        sequence.Play();
    }
}
