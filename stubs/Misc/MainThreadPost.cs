// Stand-in helper shared by the other-libs stand-ins (BestHTTP, Davinci): hands callbacks back to the engine's main loop.
using System;
using System.Threading;
using UnityEngine;

namespace StandIns.OtherLibs
{
    internal static class MainThreadPost
    {
        public static SynchronizationContext Capture()
        {
            return SynchronizationContext.Current ?? EngineLoop.Context;
        }

        public static void Post(SynchronizationContext context, Action action)
        {
            if (context == null)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }
    }
}
