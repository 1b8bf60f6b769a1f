/*
 * Makes an object appear by scaling it from zero to full size after a staggered delay, and can
 * shrink it back again. Start fills unset tween settings with defaults, collapses the scale to
 * zero and schedules PopUp. PopUp tweens to scale one with either an OutElastic ease or the
 * inspector curve. PopDown tweens to zero and then runs an optional callback. Both first kill
 * tweens running on the transform, so the two do not overlap.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using UniRx;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Shared;
using Syvovo.Demo;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Content;
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;

public class PopUpAnimation : MonoBehaviour
{

	public int initDelay = 360;
    private int minDelay = 100;
    private int maxDelay = 250;

    [SerializeField] public int AppearIndex = 1;
	/// <summary>
	/// A value of -1 means unset. Start replaces t2, overshoot2 and period2 with the defaults
	/// below.
	/// </summary>
	[SerializeField] private float t2 = -1f;
	[SerializeField] private float overshoot2 = -1f;
	[SerializeField] private float period2 =-1f;
    [HideInInspector] private float defaultOvershoot =0f;
	[HideInInspector] private float defaultT = 1.4f;
	[HideInInspector] private float defaultPeriod = 0.6f;

    [SerializeField] private AnimationCurve animCurve;

    
   
	private void Start()
    {
        if (t2 == -1f)
        {
            t2 = defaultT;
        }
        if(overshoot2 == -1f)
        {
            overshoot2 = defaultOvershoot;
        }
        if(period2 ==-1f)
        {
            period2 = defaultPeriod;
        }
        transform.localScale = Vector3.zero;
        // The delay in ms is (AppearIndex-1)*initDelay plus a random 100 to 249 (the int Range
        // excludes the max), divided by 1000. For example, AppearIndex 3 gives 720 plus jitter,
        // about 0.82 to 0.97 s. AddTo ties the timer to this object's lifetime.
        Observable.Timer(TimeSpan.FromSeconds((((AppearIndex - 1) * initDelay + UnityEngine.Random.Range(minDelay,maxDelay)) / 1000.0f)))
                  .Subscribe(x => PopUp())
                  .AddTo(this);
	}

    public async UniTaskVoid OnEnable()
    {
        
        
    }
    
	
	public void PopUp()
	{
		this.transform.DOKill();
        this.transform.localScale = Vector3.zero;
        // A curve with fewer than two keys falls back to the elastic ease. That ease gets its
        // amplitude and period after creation and starts 0.15 s late. The curve path has no delay.
        if (this.animCurve == null || this.animCurve.keys.Length <= 1)
        {
            Tween tween = this.transform.DOScale(Vector3.one, t2).SetEase(DG.Tweening.Ease.OutElastic, overshoot2);
            tween.easeOvershootOrAmplitude = overshoot2;
            tween.easePeriod = period2;
            tween.SetDelay(0.15f);
        }
        else
        {
            this.transform.DOScale(Vector3.one, t2).SetEase(this.animCurve);
        }
		
	}

    public void PopDown(float t=0.25f, TweenCallback callback = null)
    {
        this.transform.DOKill();
        this.transform.DOScale(Vector3.zero, t).SetEase(DG.Tweening.Ease.OutQuad).OnComplete(callback);
    }


}
