/*
 * Base view that plays positive or negative feedback on the last clicked button, with optional
 * particles for the positive case, and does nothing while no button is recorded.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction {
  public class BaseInteractionView: MonoBehaviour {
    protected ButtonPosNegFeedback lastClickedButton;
    public virtual void ShowFeedback(bool isCorrect, bool showParticles = true) {
      if (lastClickedButton != null) {
        if (isCorrect)
          lastClickedButton.PositiveFeedback(showParticles);
        else
          lastClickedButton.NegativeFeedback();
      }
        
    }
  }
}
