/*
 * Internal snap-scroll contract: set or read the current page, toggle lerping, or start a screen
 * change.
 */
using UnityEngine;


namespace UnityEngine.UI.Extensions
{
    internal interface IScrollSnap
    {
        void ChangePage(int page);

        void SetLerp(bool value);

        int CurrentPage();

        void StartScreenChange();
    }
}
