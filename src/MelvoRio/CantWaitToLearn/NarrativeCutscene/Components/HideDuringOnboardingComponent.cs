/*
 * Hides its game object while an onboarding cutscene runs and shows it again once onboarding
 * completes, listening for OnboardingEvent on the injected dispatcher from Awake until OnDestroy.
 */
using Syvovo.Events;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Events;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Components
{
    public class HideDuringOnboardingComponent : MonoBehaviour
    {
        [Inject] protected IEventDispatcher eventDispatcher;

        void Awake()
        {
            eventDispatcher.AddEventListener<OnboardingEvent>(OnOnboardingEvent);
        }

        void OnDestroy()
        {
            eventDispatcher.RemoveEventListener<OnboardingEvent>(OnOnboardingEvent);
        }

        void OnOnboardingEvent(OnboardingEvent e)
        {
            // Started deactivates and Completed activates. Registration lives in Awake and
            // OnDestroy rather than in enable or disable handlers, so a hidden object still hears
            // Completed and can turn itself back on.
            gameObject.SetActive(e.State == OnboardingEventState.Completed);
        }
    }
}
