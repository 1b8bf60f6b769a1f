namespace UnityEngine.UI.Extensions.EasingCore {
    /// <summary>
    /// List of predefined easing functions you can use.
    /// </summary>
    public enum Ease
    {
        /// <summary>
        /// Linear easing, no ease.
        /// </summary>
        Linear,

        /// <summary>
        /// Easing equation function for a back (overshooting cubic easing: (s+1)*t^3 - s*t^2) ease-in.
        /// </summary>
        InBack,

        /// <summary>
        /// Easing equation function for a bounce (exponentially decaying parabolic bounce) ease-in.
        /// </summary>
        InBounce,

        /// <summary>
        /// Easing equation function for a circular (sqrt(1-t^2)) ease-in.
        /// </summary>
        InCirc,

        /// <summary>
        /// Easing equation function for a cubic (t^3) ease-in.
        /// </summary>
        InCubic,

        /// <summary>
        /// Easing equation function for an elastic (exponentially decaying sine wave) ease-in.
        /// </summary>
        InElastic,

        /// <summary>
        /// Easing equation function for an exponential (2^t) ease-in.
        /// </summary>
        InExpo,

        /// <summary>
        /// Easing equation function for a quadratic (t^2) ease-in.
        /// </summary>
        InQuad,

        /// <summary>
        /// Easing equation function for a quartic (t^4) ease-in.
        /// </summary>
        InQuart,

        /// <summary>
        /// Easing equation function for a quintic (t^5) ease-in.
        /// </summary>
        InQuint,

        /// <summary>
        /// Easing equation function for a sinusoidal (sin(t)) ease-in.
        /// </summary>
        InSine,

        /// <summary>
        /// Easing equation function for a back (overshooting cubic easing: (s+1)*t^3 - s*t^2) ease-out.
        /// </summary>
        OutBack,

        /// <summary>
        /// Easing equation function for a bounce (exponentially decaying parabolic bounce) ease-out.
        /// </summary>
        OutBounce,

        /// <summary>
        /// Easing equation function for a circular (sqrt(1-t^2)) ease-out.
        /// </summary>
        OutCirc,

        /// <summary>
        /// Easing equation function for a cubic (t^3) ease-out.
        /// </summary>
        OutCubic,

        /// <summary>
        /// Easing equation function for an elastic (exponentially decaying sine wave) ease-out.
        /// </summary>
        OutElastic,

        /// <summary>
        /// Easing equation function for an exponential (2^t) ease-out.
        /// </summary>
        OutExpo,

        /// <summary>
        /// Easing equation function for a quadratic (t^2) ease-out.
        /// </summary>
        OutQuad,

        /// <summary>
        /// Easing equation function for a quartic (t^4) ease-out.
        /// </summary>
        OutQuart,

        /// <summary>
        /// Easing equation function for a quintic (t^5) ease-out.
        /// </summary>
        OutQuint,

        /// <summary>
        /// Easing equation function for a sinusoidal (sin(t)) ease-out.
        /// </summary>
        OutSine,

        /// <summary>
        /// Easing equation function for a back (overshooting cubic easing: (s+1)*t^3 - s*t^2) ease-in/out.
        /// </summary>
        InOutBack,

        /// <summary>
        /// Easing equation function for a bounce (exponentially decaying parabolic bounce) ease-in/out.
        /// </summary>
        InOutBounce,

        /// <summary>
        /// Easing equation function for a circular (sqrt(1-t^2)) ease-in/out.
        /// </summary>
        InOutCirc,

        /// <summary>
        /// Easing equation function for a cubic (t^3) ease-in/out.
        /// </summary>
        InOutCubic,

        /// <summary>
        /// Easing equation function for an elastic (exponentially decaying sine wave) ease-in/out.
        /// </summary>
        InOutElastic,

        /// <summary>
        /// Easing equation function for an exponential (2^t) ease-in/out.
        /// </summary>
        InOutExpo,

        /// <summary>
        /// Easing equation function for a quadratic (t^2) ease-in/out.
        /// </summary>
        InOutQuad,

        /// <summary>
        /// Easing equation function for a quartic (t^4) ease-in/out.
        /// </summary>
        InOutQuart,

        /// <summary>
        /// Easing equation function for a quintic (t^5) ease-in/out.
        /// </summary>
        InOutQuint,

        /// <summary>
        /// Easing equation function for a sinusoidal (sin(t)) ease-in/out.
        /// </summary>
        InOutSine,
    }

    /// <summary>
    /// Easing function delegate.
    /// </summary>
    /// <param name="t">
    /// Current time in seconds.
    /// </param>
    public delegate float EasingFunction(float t);
}
