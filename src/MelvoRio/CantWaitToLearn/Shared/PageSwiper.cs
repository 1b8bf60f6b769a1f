/*
 * Drives a horizontally paged strip whose content follows the pointer while dragging, then snaps
 * to the next page, the previous page or back to where it was, using an elastic DOTween move.
 * OnDrag moves the content live, and OnEndDrag picks the target page from how far the pointer
 * travelled. MovePanel runs the tween, updates the page dots, may play a whoosh and reports page
 * changes on OnSwipeRX. panelLocationX, newLocationX, currentPage and changedPage carry state
 * between these steps. Initialize must run first, because it measures the page width and the page
 * count.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UniRx;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Shared
{
    public class PageSwiper : MonoBehaviour, IDragHandler, IEndDragHandler, IPageSwiper
    {
        #region fields
    
        /// <summary>
        /// Fraction of Screen.width that a release must travel from the press point to change page;
        /// 0.2 on a 1000-pixel screen means 200 pixels.
        /// </summary>
        public float percentThreshold = 0.2f;

        public float easing = 0.5f;
    
        private int totalPages = 10;

        /// <summary>
        /// panelLocationX is the resting x of the current page; newLocationX is the latest snap
        /// target.
        /// </summary>
        private float panelLocationX, newLocationX;

        /// <summary>
        /// Set once the pointer passes pixelsActivateThreshold; until then the content does not
        /// follow the drag.
        /// </summary>
        private bool dragActivated = false;

        private int currentPage = 0;

        private float panelWidth;

        [SerializeField]
        private Transform dotsContainer = null;
        
        [SerializeField]
        private RectTransform content;

        [SerializeField]
        public int pixelsActivateThreshold = 20;
        
        private float dragActivatedX;
        /// <summary>
        /// Swipe fraction from the last OnEndDrag, reused by Update when a release never activated
        /// a drag.
        /// </summary>
        private float lastPercentage;

        [SerializeField]
        private float panelLocationXOnPress;

        /// <summary>
        /// Set when the page index changes; MovePanel reads it to raise OnSwipeRX once, then clears
        /// it.
        /// </summary>
        private bool changedPage;
        public ISubject<bool> OnSwipeStartRX { get; } = new Subject<bool>();
        public ISubject<int> OnSwipeRX { get; } = new Subject<int>();
        public ISubject<bool> OnSwitchActiveRX { get; } = new Subject<bool>();

        [Inject]
        private AudioController audioController;
        
        #endregion
    
        public int CurrentPage => currentPage;

        public void Initialize()
        {
            // Getting the initial position of the Panel

            panelLocationX = content.anchoredPosition.x;

            dotsContainer.GetChild(currentPage).gameObject.SetActive(true);
            
            // Every page step uses the first child's width.
            panelWidth = content.GetChild(0).transform.GetComponent<RectTransform>().sizeDelta.x;
        
            // Stored as the last valid index, so currentPage ranges from 0 to childCount-1.
            totalPages = content.childCount-1;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Stops any running snap tween, so the drag starts from where the content is now;
                // that position becomes the drag base.
                content.DOKill();
                panelLocationXOnPress = content.anchoredPosition.x;
            }
            
            if (Input.GetMouseButtonUp(0))
            {
                // Only a release that never passed the pixel threshold is handled here. It snaps
                // to the last target if the previous swipe fraction reached percentThreshold, and
                // otherwise back to the current page.
                if(!dragActivated)
                {
                    if (Mathf.Abs(lastPercentage) >= percentThreshold)
                    {
                        MovePanel(content.anchoredPosition, newLocationX, false);
                    }
                    else
                    {
                        MovePanel(content.anchoredPosition, panelLocationX, false);
                    }
                }

                dragActivated = false;
            }
        
        }

        /// <summary>
        /// Used to know when dragging has started
        /// </summary>
        public void OnDrag(PointerEventData data)
        {
            if (!dragActivated)
            {
                if (Mathf.Abs(data.position.x - data.pressPosition.x) > pixelsActivateThreshold)
                {
                    dragActivated = true;
                    // The drag origin is the x at activation rather than the press x, so the
                    // content does not jump by the threshold distance when it starts following.
                    dragActivatedX = data.position.x;
                    OnSwipeStartRX.OnNext(true);
                }
            }
            
            if(dragActivated)
            {
                float dragDistance = data.position.x - dragActivatedX;
                content.anchoredPosition = new Vector2(panelLocationXOnPress + dragDistance, content.anchoredPosition.y);
            }
        }
    
        /// <summary>
        /// Used to know when dragging ends
        /// </summary>
        public void OnEndDrag(PointerEventData data)
        {
            // Positive when the pointer moved left, which means advance. Example: a press at 800
            // and a release at 500 on a 1000-pixel screen give 0.3, which passes the 0.2
            // threshold.
            float percentage = (data.pressPosition.x - data.position.x) / Screen.width;

            var currentPanelScreenOffset = panelWidth - Screen.width;
            if (Mathf.Abs(percentage) >= percentThreshold)
            {
                var original = currentPage;
                newLocationX = panelLocationX;
                // At the first or last page neither branch runs, so newLocationX stays at
                // panelLocationX and the content snaps back.
                if (percentage > 0 && currentPage < totalPages)
                {
                    currentPage++;
                    // Screen.width plus (panelWidth - Screen.width) is one panelWidth, so with a
                    // width of 1080 the target moves from 0 to -1080.
                    newLocationX -= Screen.width + currentPanelScreenOffset;
                }
                else if (percentage < 0 && currentPage > 0)
                {
                    currentPage--;
                    newLocationX += Screen.width + currentPanelScreenOffset;
                }

                changedPage = original != currentPage;

                MovePanel(content.anchoredPosition, newLocationX, false);
                // Saved after the tween starts, so the next drag measures from the new page.
                panelLocationX = newLocationX;
            }
            else
            {
                MovePanel(content.anchoredPosition, panelLocationX, false);
            }
        
            lastPercentage = percentage;
        }

        public async UniTask MovePanelToIndex(int index, bool instant = false)
        {
            if (currentPage == index)
            {
                await UniTask.CompletedTask;
            }
            
            changedPage = index != currentPage;
            
            // Page 0 sits at x 0, so index 3 with a width of 1080 gives -3240.
            newLocationX = panelWidth * index * -1;
            currentPage = index;
            panelLocationX = newLocationX;

            await MovePanel(content.anchoredPosition, newLocationX, instant);
        }

        
        public async UniTask MovePanel(Vector3 startpos, float endpos, bool instant = false)
        {
            if (content.localPosition.x == endpos) return;
            
            // An instant move still uses a zero-length tween, so awaiting it works the same way.
            var timing = 0.95f;
            if (instant)
            {
                timing = 0;
            }
            
            Tween tween = content.DOLocalMoveX(endpos, timing).SetEase(Ease.OutElastic);
            tween.easeOvershootOrAmplitude = 0.0f;
            tween.easePeriod = 3.45f;

            foreach (Transform t in dotsContainer)
            {
                var dot = t.GetComponent<DotView>();
                if (dot)
                {
                    if (currentPage == t.GetSiblingIndex())
                    {
                        dot.EnlargeDot(true);
                    }
                    else
                    {
                        dot.EnlargeDot(false);
                    }
                }
            }

            // Plays the whoosh only for animated moves longer than half a page, so short
            // snap-backs stay silent.
            if (!instant && Mathf.Abs(endpos - startpos.x) > panelWidth*0.5f)
            {
                audioController?.PlayOneShot(AudioIds.Woosh, 1.0f);
            }
            
            if (changedPage)
            {
                OnSwipeRX.OnNext(currentPage);
            }

            this.changedPage = false;

            await tween;
        }
        
        public void SetInteractivity(bool interactive)
        {
            // Disabling the component stops Update from handling presses and releases; listeners
            // on OnSwitchActiveRX learn the new state.
            enabled = interactive;
            OnSwitchActiveRX.OnNext(interactive);
        }
    }
}
