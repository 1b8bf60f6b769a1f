using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions.Tweens {
    //An object that can have a float value tween on it.
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        /// <summary>
        /// Read-only, so the implementer alone sets timing and time-scale behaviour.
        /// </summary>
        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();

        void Finished();
    }
}
