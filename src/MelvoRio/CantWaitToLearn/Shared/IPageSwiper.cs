/*
 * Declares a swipeable page strip. It exposes the current page and UniRx subjects for swipe start,
 * page change and active switch, and moves to an index, instantly if asked.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Shared
{
    public interface IPageSwiper
    {
        int CurrentPage { get; }
        ISubject<bool> OnSwipeStartRX { get; }
        ISubject<int> OnSwipeRX { get; }
        ISubject<bool> OnSwitchActiveRX { get; }

        UniTask MovePanelToIndex(int dotIndex, bool instant = false);
        void Initialize();
        void SetInteractivity(bool interactive);
    }
}
