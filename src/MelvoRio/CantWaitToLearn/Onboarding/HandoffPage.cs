/*
 * Onboarding page whose submit button, wired in Start, reports the page as submitted through the
 * base class's page stream.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Generic;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class HandoffPage : OnboardingPage
    {
        [SerializeField]
        private ButtonView submitButton;

        private void Start()
        {
            submitButton.Button.onClick.AddListener(OnSubmitClicked);
        }
    }
}
