/*
 * Stand-in for the Unity engine's Transform, RectTransform and RectTransformUtility, with plain 2D
 * math: every object carries a RectTransform; world space is screen space (a screen-space canvas),
 * rotations are only accumulated as angles.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children_ = new List<Transform>();
        private Transform parent_;
        private Vector3 localScale_ = Vector3.one;
        protected float z_;

        public Transform parent { get { return parent_; } set { SetParent(value); } }
        public Transform root { get { Transform t = this; while (t.parent_ != null) t = t.parent_; return t; } }
        public int childCount { get { return children_.Count; } }
        public Transform GetChild(int index) { return children_[index]; }
        public IEnumerator GetEnumerator() { return children_.ToArray().GetEnumerator(); }

        public virtual Vector3 localPosition { get; set; }
        public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }
        /// <summary>
        /// Here rotation and localRotation are two separate stored values that start at identity,
        /// and neither follows the other, the parent or localEulerAngles; in Unity they are all
        /// views of one rotation.
        /// </summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        /// <summary>Angles are only accumulated: nothing is drawn rotated.</summary>
        public Vector3 localEulerAngles { get; set; }
        public void Rotate(Vector3 axis, float angle) { localEulerAngles += axis * angle; }
        public Vector3 lossyScale { get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); } }

        public Vector3 position
        {
            get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
            set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Only position and lossyScale are applied, so rotation never affects the result, whereas
        /// Unity's TransformPoint also rotates the point. For example, position (100, 50),
        /// lossyScale (2, 2, 1) and point (10, 5) give (120, 60).
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) { return position + Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = p - position;
            return new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parent_) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 world = position;
            Vector3 worldScale = lossyScale;
            parent_?.children_.Remove(this);
            parent_ = p;
            p?.children_.Add(this);
            if (worldPositionStays)
            {
                position = world;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale_ = new Vector3(ps.x != 0 ? worldScale.x / ps.x : 1, ps.y != 0 ? worldScale.y / ps.y : 1, ps.z != 0 ? worldScale.z / ps.z : 1);
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Lifecycle.HierarchyChanged(gameObject, isActive);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children_.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>
        /// A root reports 0 here, and SetSiblingIndex on a root does nothing, whereas Unity orders
        /// root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() { return parent_ == null ? 0 : parent_.children_.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parent_ == null) return;
            parent_.children_.Remove(this);
            parent_.children_.Insert(Math.Max(0, Math.Min(index, parent_.children_.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void DetachChildren() { foreach (Transform c in children_.ToArray()) c.SetParent(null); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parent_) if (t == p) return true; return false; }
    }

    public partial class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        private Vector2 ParentSize { get { return parent is RectTransform p ? p.rect.size : Vector2.zero; } }

        /// <summary>The point in the parent that anchoredPosition counts from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                Vector2 a = new Vector2(anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y);
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 v = AnchorReference + anchoredPosition; return new Vector3(v.x, v.y, z_); }
            set { anchoredPosition = (Vector2)value - AnchorReference; z_ = value.z; }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, z_); }
            set { anchoredPosition = value; z_ = value.z; }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 s = sizeDelta;
            s[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 amin = anchorMin, amax = anchorMax, s = sizeDelta, p = anchoredPosition;
            amin[i] = amax[i] = end ? 1 : 0;
            s[i] = size;
            p[i] = end ? -inset - size * (1 - pivot[i]) : inset + size * pivot[i];
            anchorMin = amin;
            anchorMax = amax;
            sizeDelta = s;
            anchoredPosition = p;
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in local space.</summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal void CopyFrom(RectTransform o)
        {
            anchorMin = o.anchorMin;
            anchorMax = o.anchorMax;
            pivot = o.pivot;
            anchoredPosition = o.anchoredPosition;
            sizeDelta = o.sizeDelta;
            z_ = o.z_;
            localScale = o.localScale;
        }
    }

    public static partial class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the result is always true, whereas Unity projects the point
        /// through cam when it is not null and returns false when the ray misses the rectangle's
        /// plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        /// <summary>
        /// cam is ignored here as well, since world space is taken to be screen space.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect.rect.Contains((Vector2)rect.InverseTransformPoint(screenPoint));
        }

        /// <summary>Bounds of the RectTransforms under root (itself included) in root's space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root) { return CalculateRelativeRectTransformBounds(root, root); }

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3[] corners = new Vector3[4];
            Bounds b = new Bounds();
            bool first = true;
            foreach (RectTransform r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (Vector3 c in corners)
                {
                    Vector3 p = root.InverseTransformPoint(c);
                    if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                    else b.Encapsulate(p);
                }
            }
            return b;
        }
    }
}
