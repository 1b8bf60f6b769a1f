/*
 * Tests whether the object's layer bit is set in the mask; layer 3 checks the bit with value 8.
 */
using UnityEngine;

namespace Syvovo.Utils
{
    public static class LayerUtils
    {
        public static bool IsInLayerMask(GameObject go, LayerMask mask)
        {
            return ((mask.value & (1 << go.layer)) > 0);
        }
    }
}
