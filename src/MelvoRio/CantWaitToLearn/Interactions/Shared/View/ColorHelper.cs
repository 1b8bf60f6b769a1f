/*
 * Maps a place-value magnitude (single, tens, hundreds or thousands) to a fixed RGB color with
 * alpha left at 1.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.View
{
    public static class ColorHelper
    {
        public enum NumericalQuantity
        {
            Single,
            Tens,
            Hundreds,
            Thousands
        }

        public static Color GetColorByNumericalQuantity(NumericalQuantity quantity)
        {
            switch (quantity)
            {
                case NumericalQuantity.Thousands:
                    return new Color(0.588f, 0.439f, 0.667f);
                case NumericalQuantity.Hundreds:
                    return new Color(0.353f, 0.706f, 0.329f);
                case NumericalQuantity.Tens:
                    return new Color(0.953f, 0.573f, 0.533f);
                case NumericalQuantity.Single:
                // Single and any value outside the enum fall through to the same color.
                default:
                    return new Color(0.337f, 0.518f, 0.737f);
            }
        }
    }
}
