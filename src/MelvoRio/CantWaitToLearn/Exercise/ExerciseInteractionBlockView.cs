/*
 * Serves as a tap-catching overlay. While its object is active, clicks on its Button are forwarded
 * through OnBlockedTapRX, and every activation change is announced on OnSwitchActiveRX. Activate,
 * Deactivate and the delayed variant all go through SetActive.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseInteractionBlockView : MonoBehaviour
    {
        public Subject<PointerEventData> OnBlockedTapRX { get; } = new Subject<PointerEventData>();
        public Subject<bool> OnSwitchActiveRX { get; } = new Subject<bool>();

        void Start()
        {
            Subscribe();
        }

        void Subscribe()
        {
            // Requires a Button on the same object. AddTo ties the subscription to this
            // component's lifetime.
            var button = GetComponent<Button>();
            button
                .OnPointerClickAsObservable()
                .Subscribe(x =>
                {
                    OnBlockedTapRX.OnNext(x);
                }).AddTo(this);
        }

        public void Activate()
        {
            SetActive(true);
        }

        public void Deactivate()
        {
            SetActive(false);
        }

        public void DeactivateWithDelay(float time)
        {
            // The timer is disposed along with this component, so destroying it before the time
            // has passed skips the deactivation. Each call schedules its own timer.
            Observable.Timer(TimeSpan.FromSeconds(time)).Subscribe(x =>
            {
                Deactivate();
            }).AddTo(this);
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
            OnSwitchActiveRX.OnNext(active);
        }
    }
}
