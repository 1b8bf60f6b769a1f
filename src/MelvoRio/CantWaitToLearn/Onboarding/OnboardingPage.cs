/*
 * Base for onboarding pages: subclasses call OnSubmitClicked to push the page itself onto
 * SubmitPageRX, so one listener can tell pages apart by PageName.
 */
using UnityEngine;
using UniRx;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class OnboardingPage : MonoBehaviour
    {
        [SerializeField]
        private string pageName;

        public ISubject<OnboardingPage> SubmitPageRX = new Subject<OnboardingPage>();
        public string PageName
        {
            get
            {
                return pageName;
            }
        }

        protected void OnSubmitClicked()
        {
            SubmitPageRX.OnNext(this);
        }
    }
}
