// Stand-in for the engine's UI auto layout (UnityEngine.UI layout groups, LayoutElement, fitters, LayoutRebuilder, LayoutUtility, CanvasScaler): sizes and positions child rects headlessly.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }

    public interface ILayoutSelfController : ILayoutController { }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        public bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
        /// <summary>
        /// These sizes are read-only here, while Unity also has setters that mark the layout dirty.
        /// They keep their serialized values, by default -1, which LayoutUtility skips.
        /// </summary>
        public float minWidth => m_MinWidth;
        public float minHeight => m_MinHeight;
        public float preferredWidth => m_PreferredWidth;
        public float preferredHeight => m_PreferredHeight;
        public float flexibleWidth => m_FlexibleWidth;
        public float flexibleHeight => m_FlexibleHeight;
        public int layoutPriority => m_LayoutPriority;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        protected override void OnEnable() => SetDirty();
        protected override void OnDisable() => SetDirty();

        private void SetDirty()
        {
            if (transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The active children that take part in the layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform child in transform)
                {
                    if (!(child is RectTransform rt) || !child.gameObject.activeInHierarchy) continue;
                    var ignorer = child.GetComponents<Component>().OfType<ILayoutIgnorer>()
                        .FirstOrDefault(c => !(c is Behaviour b) || b.isActiveAndEnabled);
                    if (ignorer != null && ignorer.ignoreLayout) continue;
                    list.Add(rt);
                }
                return list;
            }
        }

        /// <summary>
        /// The minimum is always 0 and the flexible size always -1 here, while Unity totals them
        /// from the children and padding. A group inside another group is therefore never shrunk
        /// below its preferred size by its minimum, and it never claims flexible space.
        /// </summary>
        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public abstract float preferredWidth { get; }
        public abstract float preferredHeight { get; }
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected override void OnEnable() => SetDirty();
        protected override void OnDisable() => SetDirty();
        protected virtual void OnTransformChildrenChanged() => SetDirty();

        protected void SetDirty()
        {
            if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            var index = (int)m_ChildAlignment;
            return axis == 0 ? (index % 3) * 0.5f : (index / 3) * 0.5f;
        }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            var required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            var available = Size(rectTransform, axis);
            var surplus = available - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        internal static float Size(RectTransform rt, int axis) => axis == 0 ? rt.rect.width : rt.rect.height;

        internal static float Of(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        internal static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);

        /// <summary>Places a child at pos from the parent's top-left edge on one axis, with the given size (anchors go to the top-left).</summary>
        protected static void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
        {
            if (child == null) return;
            var anchor = new Vector2(0f, 1f);
            if (child.anchorMin != anchor) child.anchorMin = anchor;
            if (child.anchorMax != anchor) child.anchorMax = anchor;
            child.sizeDelta = With(child.sizeDelta, axis, size);
            child.anchoredPosition = With(child.anchoredPosition, axis, axis == 0 ? pos + size * child.pivot.x : -pos - size * (1f - child.pivot.y));
        }

        protected static void SetChildAlongAxis(RectTransform child, int axis, float pos)
        {
            if (child == null) return;
            SetChildAlongAxis(child, axis, pos, Size(child, axis));
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        /// <summary>
        /// No public property sets these two flags, unlike Unity's childControlWidth and
        /// childControlHeight, so they change only through serialized data or a subclass.
        /// </summary>
        [SerializeField] protected bool m_ChildControlWidth;
        [SerializeField] protected bool m_ChildControlHeight;

        public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set { m_ChildForceExpandWidth = value; SetDirty(); } }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set { m_ChildForceExpandHeight = value; SetDirty(); } }

        private bool Controls(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
        private bool Expands(int axis) => axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

        private float ChildPreferred(RectTransform child, int axis) =>
            Controls(axis) ? LayoutUtility.GetPreferredSize(child, axis) : Size(child, axis);

        protected float TotalPreferred(int axis, bool isVertical)
        {
            var children = rectChildren;
            var pad = axis == 0 ? padding.horizontal : padding.vertical;
            var alongMain = (axis == 1) == isVertical;
            if (alongMain)
                return pad + children.Sum(c => ChildPreferred(c, axis)) + spacing * Math.Max(0, children.Count - 1);
            return pad + (children.Count == 0 ? 0f : children.Max(c => ChildPreferred(c, axis)));
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var children = rectChildren;
            var size = Size(rectTransform, axis);
            var inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
            var alongMain = (axis == 1) == isVertical;
            if (!alongMain)
            {
                foreach (var child in children)
                {
                    var childSize = Controls(axis) ? (Expands(axis) ? inner : Math.Min(inner, ChildPreferred(child, axis))) : Size(child, axis);
                    if (Controls(axis) && Expands(axis)) childSize = Math.Max(childSize, ChildPreferred(child, axis));
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, childSize), childSize);
                }
                return;
            }

            // Only preferred sizes count on the main axis: min and flexible sizes are ignored and
            // any surplus is split equally among all children. With inner 300, two children
            // preferring 100 and spacing 10, each gets 45 extra. When space is short, children
            // keep their preferred size and overflow, where Unity shrinks them toward their
            // minimum.
            var preferred = children.Select(c => ChildPreferred(c, axis)).ToList();
            var used = preferred.Sum() + spacing * Math.Max(0, children.Count - 1);
            var extra = 0f;
            if (Expands(axis) && children.Count > 0 && inner > used) extra = (inner - used) / children.Count;
            var pos = Expands(axis) && extra > 0f ? (axis == 0 ? padding.left : padding.top) : GetStartOffset(axis, used);
            for (var i = 0; i < children.Count; i++)
            {
                var childSize = preferred[i];
                if (Controls(axis))
                {
                    childSize += extra;
                    SetChildAlongAxis(children[i], axis, pos, childSize);
                }
                else
                {
                    // An uncontrolled child always sits at the middle of its widened slot,
                    // whatever childAlignment is. Unity offsets it within the slot by the group's
                    // alignment on this axis.
                    SetChildAlongAxis(children[i], axis, pos + extra * 0.5f);
                    childSize += extra;
                }
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth => TotalPreferred(0, false);
        public override float preferredHeight => TotalPreferred(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth => TotalPreferred(0, true);
        public override float preferredHeight => TotalPreferred(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public Constraint constraint { get => m_Constraint; set { m_Constraint = value; SetDirty(); } }
        public int constraintCount { get => m_ConstraintCount; set { m_ConstraintCount = Math.Max(1, value); SetDirty(); } }

        private int Columns(int count, float width)
        {
            if (count == 0) return 1;
            switch (m_Constraint)
            {
                case Constraint.FixedColumnCount:
                    return m_ConstraintCount;
                case Constraint.FixedRowCount:
                    return Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
                default:
                    var fit = Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x));
                    return Mathf.Clamp(fit, 1, count);
            }
        }

        private int Rows(int count, int columns) => m_Constraint == Constraint.FixedRowCount ? m_ConstraintCount : Mathf.CeilToInt(count / (float)columns - 0.001f);

        public override float preferredWidth
        {
            get
            {
                var count = rectChildren.Count;
                var columns = m_Constraint == Constraint.Flexible ? Mathf.CeilToInt(Mathf.Sqrt(count)) : Columns(count, float.MaxValue);
                return padding.horizontal + (cellSize.x + spacing.x) * columns - spacing.x;
            }
        }

        public override float preferredHeight
        {
            get
            {
                var count = rectChildren.Count;
                var rows = Rows(count, Columns(count, rectTransform.rect.width));
                return padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            }
        }

        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        private void SetCells(int axis)
        {
            var children = rectChildren;
            var count = children.Count;
            if (count == 0) return;
            var columns = Columns(count, rectTransform.rect.width);
            var rows = Rows(count, columns);
            var usedColumns = Math.Min(columns, count);
            var usedRows = Math.Min(rows, Mathf.CeilToInt(count / (float)columns - 0.001f));
            var required = new Vector2(usedColumns * cellSize.x + (usedColumns - 1) * spacing.x, usedRows * cellSize.y + (usedRows - 1) * spacing.y);
            var start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            // Cells fill rows from the upper left.
            for (var i = 0; i < count; i++)
            {
                var x = i % columns;
                var y = i / columns;
                if (axis == 0) SetChildAlongAxis(children[i], 0, start.x + (cellSize.x + spacing.x) * x, cellSize.x);
                else SetChildAlongAxis(children[i], 1, start.y + (cellSize.y + spacing.y) * y, cellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set { m_HorizontalFit = value; SetDirty(); } }
        public FitMode verticalFit { get => m_VerticalFit; set { m_VerticalFit = value; SetDirty(); } }

        protected override void OnEnable() => SetDirty();

        private void SetDirty()
        {
            if (transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt);
        }

        public virtual void SetLayoutHorizontal() => Fit(0, m_HorizontalFit);
        public virtual void SetLayoutVertical() => Fit(1, m_VerticalFit);

        private void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained || !(transform is RectTransform rt)) return;
            var size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            LayoutRebuilder.SetSize(rt, axis, size);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; Apply(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; Apply(); } }

        protected override void OnEnable() => Apply();

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        /// <summary>Resizes the rect to the aspect ratio (the engine does this whenever a value or the rect changes).</summary>
        private void Apply()
        {
            if (!IsActive() || !(transform is RectTransform rt) || m_AspectRatio <= 0f) return;
            var parent = rt.parent as RectTransform;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    LayoutRebuilder.SetSize(rt, 1, rt.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    LayoutRebuilder.SetSize(rt, 0, rt.rect.height * m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (parent == null) break;
                    var pw = parent.rect.width;
                    var ph = parent.rect.height;
                    var byWidth = (pw / m_AspectRatio <= ph) == (m_AspectMode == AspectMode.FitInParent);
                    var w = byWidth ? pw : ph * m_AspectRatio;
                    var h = byWidth ? pw / m_AspectRatio : ph;
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = new Vector2(w - pw, h - ph);
                    break;
            }
        }
    }

    public static class LayoutUtility
    {
        private static float Get(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            var result = defaultValue;
            var priority = int.MinValue;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement element)) continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled) continue;
                var elementPriority = element is LayoutElement le ? le.layoutPriority : 0;
                var value = property(element);
                if (value < 0f) continue;
                if (elementPriority > priority)
                {
                    result = value;
                    priority = elementPriority;
                }
                else if (elementPriority == priority && value > result)
                {
                    result = value;
                }
            }
            return result;
        }

        public static float GetMinWidth(RectTransform rect) => Get(rect, e => e.minWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => Get(rect, e => e.minHeight, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth, 0f));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight, 0f));
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
    }

    /// <summary>Runs layout: for the root and everything below it, widths first (fitters, then groups placing children), then heights.</summary>
    public static class LayoutRebuilder
    {
        private static readonly List<RectTransform> pending = new List<RectTransform>();
        private static bool hooked;

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            SetLayout(layoutRoot, 0);
            SetLayout(layoutRoot, 1);
        }

        /// <summary>Queues a rebuild from the topmost enclosing layout group; it runs late in the frame.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            var parent = rect.parent as RectTransform;
            while (parent != null && parent.GetComponents<Component>().Any(c => c is ILayoutGroup && c is Behaviour b && b.isActiveAndEnabled))
            {
                root = parent;
                parent = parent.parent as RectTransform;
            }
            if (!pending.Contains(root)) pending.Add(root);
            if (!hooked)
            {
                hooked = true;
                EngineLoop.LateUpdate += RebuildPending;
                EngineLoop.Resetting += () => pending.Clear();
            }
        }

        internal static void RebuildPending()
        {
            var roots = pending.ToList();
            pending.Clear();
            foreach (var root in roots)
            {
                if (root != null && root.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(root);
            }
        }

        private static void SetLayout(RectTransform rect, int axis)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            // Only the Set calls run. Unlike Unity's rebuilder, nothing calls
            // CalculateLayoutInputHorizontal or CalculateLayoutInputVertical first, so an
            // element's sizes must already be correct when they are read.
            var controllers = rect.GetComponents<Component>().OfType<ILayoutController>()
                .Where(c => !(c is Behaviour b) || b.isActiveAndEnabled)
                .OrderBy(c => c is ILayoutSelfController ? 0 : 1)
                .ToList();
            foreach (var controller in controllers)
            {
                if (axis == 0) controller.SetLayoutHorizontal();
                else controller.SetLayoutVertical();
            }
            foreach (Transform child in rect)
            {
                SetLayout(child as RectTransform, axis);
            }
        }

        /// <summary>Sets a rect's size on one axis, keeping its anchors.</summary>
        internal static void SetSize(RectTransform rt, int axis, float size)
        {
            var parent = rt.parent as RectTransform;
            var parentSize = parent != null ? LayoutGroup.Size(parent, axis) : 0f;
            var stretch = LayoutGroup.Of(rt.anchorMax, axis) - LayoutGroup.Of(rt.anchorMin, axis);
            rt.sizeDelta = LayoutGroup.With(rt.sizeDelta, axis, size - parentSize * stretch);
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        /// <summary>
        /// Only the reference resolution is stored; nothing here scales the canvas, as Unity's
        /// scaler does.
        /// </summary>
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }
}
