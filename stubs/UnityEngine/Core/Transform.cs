// Stand-in for UnityEngine.Transform and RectTransform: the object hierarchy with local/world position, rotation and scale, and UI rects.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionField = Vector3.zero;
        internal Quaternion localRotationField = Quaternion.identity;
        internal Vector3 localScaleField = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; } = true;

        public Transform parent
        {
            get => parentField;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentField != null) t = t.parentField;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Vector3 localPosition
        {
            get => localPositionField;
            set { localPositionField = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get => localRotationField;
            set { localRotationField = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get => localScaleField;
            set { localScaleField = value; hasChanged = true; }
        }

        public Vector3 position
        {
            get => parentField == null ? localPositionField : parentField.TransformPoint(localPositionField);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotationField : parentField.rotation * localRotationField;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotationField.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            // Parent and local scales are multiplied component by component and rotation is
            // ignored, whereas Unity's lossyScale takes rotated parents with non-uniform scale
            // into account.
            get => parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        /// <summary>
        /// The matrix is rebuilt from the combined position, rotation and lossyScale, so under a
        /// rotated parent with non-uniform scale it can differ from Unity, which multiplies the
        /// full parent and local matrices and can keep skew.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPositionField + localRotationField * Vector3.Scale(localScaleField, point);
            return parentField == null ? p : parentField.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = parentField == null ? point : parentField.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotationField) * (p - localPositionField), localScaleField);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        private static Vector3 Divide(Vector3 v, Vector3 s) =>
            new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationField * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == this) return;
            if (parent is not null && parent.isDestroyed) parent = null;
            if (parentField == parent) return;
            for (var p = parent; p != null; p = p.parentField)
                if (p == this) return;
            Vector3 wp = default, ws = default;
            Quaternion wr = default;
            if (worldPositionStays)
            {
                wp = position;
                wr = rotation;
                ws = lossyScale;
            }
            var scene = SceneManager.SceneOf(gameObject);
            var oldParent = parentField;
            if (parentField != null) parentField.children.Remove(this);
            else SceneManager.DetachRoot(gameObject);
            parentField = parent;
            if (parent != null) parent.children.Add(this);
            else SceneManager.AttachRoot(gameObject, scene);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = parent == null ? ws : Divide(ws, parent.lossyScale);
            }
            hasChanged = true;
            OnParentChanged();
            if (gameObject != null) World.RefreshHierarchy(gameObject);
            if (oldParent != null) World.NotifyChildrenChanged(oldParent.gameObject);
            if (parent != null) World.NotifyChildrenChanged(parent.gameObject);
        }

        internal virtual void OnParentChanged() { }

        public int GetSiblingIndex()
        {
            if (parentField != null) return parentField.children.IndexOf(this);
            return SceneManager.RootIndex(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentField == null)
            {
                SceneManager.SetRootIndex(gameObject, index);
                return;
            }
            var list = parentField.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n)
        {
            if (n == null) return null;
            var current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..")
                {
                    current = current.parentField;
                    if (current == null) return null;
                    continue;
                }
                Transform next = null;
                foreach (var c in current.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string n) => Find(n);

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentField)
                if (t == parent) return true;
            return false;
        }

        public void DetachChildren()
        {
            foreach (var c in children.ToArray()) c.SetParent(null, true);
        }

        public IEnumerator GetEnumerator()
        {
            for (var i = 0; i < children.Count; i++) yield return children[i];
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 anchorMinField = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);
        private Vector2 pivotField = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaField = new Vector2(100f, 100f);

        internal RectTransform() { }

        /// <summary>
        /// Nothing in this stub raises this event; Unity raises it when driven RectTransform
        /// properties need to be applied again.
        /// </summary>
        public static event Action<RectTransform> reapplyDrivenProperties;

        private Rect ParentRect => parentField is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        /// <summary>Local position of the point the anchors and pivot refer to, inside the parent rect.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var ax = Mathf.Lerp(anchorMinField.x, anchorMaxField.x, pivotField.x);
                var ay = Mathf.Lerp(anchorMinField.y, anchorMaxField.y, pivotField.y);
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                var r = AnchorReference;
                var lp = localPosition;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                var r = AnchorReference;
                localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                var a = anchoredPosition;
                return new Vector3(a.x, a.y, localPosition.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                var lp = localPosition;
                localPosition = new Vector3(lp.x, lp.y, value.z);
            }
        }

        public Vector2 anchorMin
        {
            get => anchorMinField;
            set => KeepPosition(() => anchorMinField = value);
        }

        public Vector2 anchorMax
        {
            get => anchorMaxField;
            set => KeepPosition(() => anchorMaxField = value);
        }

        public Vector2 pivot
        {
            get => pivotField;
            set => KeepPosition(() => pivotField = value);
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaField;
            set => sizeDeltaField = value;
        }

        private void KeepPosition(Action change)
        {
            var a = anchoredPosition;
            change();
            anchoredPosition = a;
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var w = pr.width * (anchorMaxField.x - anchorMinField.x) + sizeDeltaField.x;
                var h = pr.height * (anchorMaxField.y - anchorMinField.y) + sizeDeltaField.y;
                return new Rect(-pivotField.x * w, -pivotField.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDeltaField, pivotField);
            set
            {
                var d = value - offsetMin;
                sizeDeltaField -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivotField);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDeltaField, Vector2.one - pivotField);
            set
            {
                var d = value - offsetMax;
                sizeDeltaField += d;
                anchoredPosition += Vector2.Scale(d, pivotField);
            }
        }

        private static float Get(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        private static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var i = (int)axis;
            var pr = ParentRect;
            var parentSize = i == 0 ? pr.width : pr.height;
            sizeDeltaField = With(sizeDeltaField, i, size - parentSize * (Get(anchorMaxField, i) - Get(anchorMinField, i)));
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var axis = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            var end = edge == Edge.Top || edge == Edge.Right;
            var anchorValue = end ? 1f : 0f;
            anchorMinField = With(anchorMinField, axis, anchorValue);
            anchorMaxField = With(anchorMaxField, axis, anchorValue);
            sizeDeltaField = With(sizeDeltaField, axis, size);
            var p = Get(pivotField, axis);
            anchoredPosition = With(anchoredPosition, axis, end ? -inset - size * (1 - p) : inset + size * p);
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            GetLocalCorners(fourCornersArray);
            for (var i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        /// <summary>
        /// The body is empty in this stub; in Unity this forces the rect data to be recalculated,
        /// whereas here rect and the anchor-based values are already worked out on each read.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        internal void CopyRectFrom(RectTransform other)
        {
            anchorMinField = other.anchorMinField;
            anchorMaxField = other.anchorMaxField;
            pivotField = other.pivotField;
            sizeDeltaField = other.sizeDeltaField;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
