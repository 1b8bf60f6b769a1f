/*
 * Carries the launch options handed to an interaction launcher: first-interaction flag, bonus
 * lives count and assessment flag.
 */
using System;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch {
    [Serializable]
    public class InteractionLaunchArgs {
        public bool IsFirstInteraction { get; set; }
        public int BonusLives { get; set; }
        public bool IsAssessment { get; set; }
    }
}
