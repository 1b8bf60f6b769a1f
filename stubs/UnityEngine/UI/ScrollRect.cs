// Stand-in for the engine's scroll view (UnityEngine.UI.ScrollRect): content and viewport, and onValueChanged whenever the content moves; no dragging or inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector3 lastContentPosition;
        private bool tracking;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>0..1 per axis: how far the view's lower-left edge is across the content's scrollable range.</summary>
        public Vector2 normalizedPosition => new Vector2(NormalizedPosition(0), NormalizedPosition(1));

        private float NormalizedPosition(int axis)
        {
            var view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            if (m_Content == null || view == null) return 0f;
            var local = view.InverseTransformPoint(m_Content.position);
            var contentRect = m_Content.rect;
            var viewRect = view.rect;
            var contentMin = axis == 0 ? local.x + contentRect.xMin : local.y + contentRect.yMin;
            var contentSize = axis == 0 ? contentRect.width : contentRect.height;
            var viewMin = axis == 0 ? viewRect.xMin : viewRect.yMin;
            var viewSize = axis == 0 ? viewRect.width : viewRect.height;
            if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        // The engine reports content movement once per frame, late in the frame.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            var position = m_Content.localPosition;
            if (tracking && position != lastContentPosition) m_OnValueChanged.Invoke(normalizedPosition);
            lastContentPosition = position;
            tracking = true;
        }
    }
}
