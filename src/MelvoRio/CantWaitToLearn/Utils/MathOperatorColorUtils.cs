namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class MathOperatorColorUtils
    {
        public static string MathOperatorColor = "#7EC0C7";

        /// <summary>
        /// Display the math operator in the word as post fix with home brews 'math operator'-color.
        /// </summary>
        public static string ColorizeAsMathOperator(this string mathOperator)
        {
            // Wraps the text in a rich text color tag, e.g. "+" becomes <color=#7EC0C7>+</color>.
            return "<color=" + MathOperatorColor + ">" + mathOperator + "</color>";
        }
    }
}
