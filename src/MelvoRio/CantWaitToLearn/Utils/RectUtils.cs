/*
 * Tests whether two RectTransforms overlap. It builds an axis-aligned world-space Rect from each
 * one's corner 0 (bottom-left) and corner 2 (top-right), then calls Rect.Overlaps. One four-slot
 * corner array is reused for both lookups.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class RectUtils
    {
        public static bool OverlapsInWorldCoordinates(this RectTransform rectTransform1, RectTransform rectTransform2)
        {
            Vector3[] corners = new Vector3[4];

            rectTransform1.GetWorldCorners(corners);
            float xMin1 = corners[0].x;
            float xMax1 = corners[2].x;
            float yMin1 = corners[0].y;
            float yMax1 = corners[2].y;

            Rect currentRect = new Rect(xMin1, yMin1, xMax1 - xMin1, yMax1 - yMin1);

            rectTransform2.GetWorldCorners(corners);
            float xMin2 = corners[0].x;
            float xMax2 = corners[2].x;
            float yMin2 = corners[0].y;
            float yMax2 = corners[2].y;

            Rect compareRect = new Rect(xMin2, yMin2, xMax2 - xMin2, yMax2 - yMin2);

            return currentRect.Overlaps(compareRect);
        }
    }
}
