/*
 * Shows a two-button dialog and reports the choice through OnActionConfirmed: true for confirm,
 * false for cancel. Show activates the object and subscribes both buttons, Hide only deactivates
 * it, and callers read the answer from the subject.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ConfirmActionModal : MonoBehaviour
    {
        [SerializeField]
        protected Button confirmButton;
        [SerializeField]
        protected Button cancelButton;

        [Inject]
        protected AudioController audioController;

        public Subject<bool> OnActionConfirmed { get; private set; } = new Subject<bool>();

        public void Show()
        {
            // Both handlers share this flag, so the first click on either button sets it. After
            // that, TakeWhile ends both subscriptions at their next click, and that click emits
            // nothing.
            var didChooseButton = false;
            gameObject.SetActive(true);
            confirmButton.OnClickAsObservable().TakeUntilDestroy(this).TakeWhile(_ => !didChooseButton).Subscribe(_ =>
            {
                audioController.PlayOneShot(AudioIds.Click);
                didChooseButton = true;
                OnActionConfirmed.OnNext(true);
            });

            cancelButton.OnClickAsObservable().TakeUntilDestroy(this).TakeWhile(_ => !didChooseButton).Subscribe(_ =>
            {
                audioController.PlayOneShot(AudioIds.Click);
                didChooseButton = true;
                OnActionConfirmed.OnNext(false);
            });
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
