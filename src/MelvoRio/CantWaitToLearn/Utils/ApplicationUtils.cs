/*
 * Exposes a constant flag that is always false, whatever the platform.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class ApplicationUtils
    {
        public static bool IsEditorOrSimulator => false;
    }
}
