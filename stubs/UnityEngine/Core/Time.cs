// Stand-in for UnityEngine.Time: frame time advanced by the headless loop (timeScale scales deltaTime).
using System;

namespace UnityEngine
{
    public class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths this value over recent frames; this stub returns the raw deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;
        public static float timeSinceLevelLoad { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedTime => time;
        public static float fixedUnscaledTime => unscaledTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        /// <summary>
        /// Advance ignores this; in Unity a nonzero value fixes each frame's step at
        /// 1/captureFramerate seconds.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get; internal set; }

        internal static void Advance(float dt)
        {
            if (dt < 0) dt = 0;
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * Math.Max(0f, timeScale);
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void LevelLoaded() => timeSinceLevelLoad = 0;

        internal static void ResetTime()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
