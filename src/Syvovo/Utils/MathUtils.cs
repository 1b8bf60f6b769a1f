using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Syvovo.Utils
{
    public class MathUtils
    {
        /// <summary>
        /// Calculates the amount of degrees difference between two angles as if they were in a circle.
        /// </summary>
        /// <param name="r0">An angular degree</param>
        /// <param name="r1">An angular degree</param>
        /// <param name="clockwise">Direction to be considered as "gain of degrees"</param>
        /// <returns>Returns the difference between then r0 and r1</returns>
        public static float CalcDeltaRotation(float r0, float r1, bool clockwise = true)
        {
            // When r0 > r1 the result is shifted by 360, e.g. r0 30, r1 10 gives -20 + 360 = 340.
            float result = r1 - r0;
            // Check if need to add extra rotation to make the rotation always in the right direction
            if (r0 > r1)
                result += 360;

            // If the coordinates are counter-clockwise, we will need to negate the result
            if (!clockwise)
                result = 360 - result;

            // With clockwise false the result is 360 minus the clockwise value, e.g. 340 becomes
            // 20, so the result stays within one turn.
            return result;
        }

        /// <summary>
        /// Returns the shortest rotational distance between two angles.
        /// This value will always be in the interval [-180, 180].
        /// </summary>
        public static float CalcRotationalDistance(float r0, float r1)
        {
            float result = r1 - r0;

            // Clamp within [-180; 180] interval
            while (result < -180)
                result += 360;
            // Loops rather than taking a single modulus, so any finite difference is folded, e.g.
            // 350 becomes -10; exactly 180 and -180 stay as they are.
            while (result > 180)
                result -= 360;

            return result;
        }

        /// <summary>
        /// Works as a C's modulus operator "%" but put each result +b when the result is bellow zero, so it wont return a value bellow zero.
        /// </summary>
        public static int UnsignedMod(int a, int b)
        {
            // Adding b after the first % lifts negatives, e.g. a -1, b 5: (-1 + 5) % 5 = 4. A b of
            // 0 throws DivideByZeroException.
            return ((a % b) + b) % b;
        }

        public static int[] SplitFloat(float value)
        {
            // Invariant culture keeps '.' as the separator, e.g. 3.14159 gives [3, 14]. For -0.5
            // the text is "-0.50" and the parts are [0, 50], so the sign is lost.
            return value.ToString("0.00", CultureInfo.InvariantCulture).Split('.').Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Check if a float is nearly equal to another, Unity's result is wrong
        /// </summary>
        /// <param name="a">First value</param>
        /// <param name="b">Second value</param>
        /// <param name="epsilon">difference must be below epsilon to be considered equal</param>
        /// <returns>Returns true of false, whether both values are nearly equal</returns>
        public static bool NearlyEqual(float a, float b, float epsilon = float.Epsilon)
        {
            // From http://floating-point-gui.de/errors/comparison/

            float absA = Math.Abs(a);
            float absB = Math.Abs(b);
            float diff = Math.Abs(a - b);

            // Exact equality comes first so equal infinities, which would give NaN below, return
            // true.
            if (a == b)
            { // shortcut, handles infinities
                return true;
            }
            else if (a == 0 || b == 0 || diff < 1.17549435E-38f)
            {
                // a or b is zero or both are extremely close to it
                // relative error is less meaningful here
                return diff < (epsilon * 1.17549435E-38f);
            }
            else
            { // use relative error
                // Relative error: the difference is scaled by the sum of magnitudes, so the
                // tolerance grows with the size of the values.
                return diff / (absA + absB) < epsilon;
            }
        }
    }
}
