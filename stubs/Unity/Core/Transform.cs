// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): local values are stored, world values
// are computed through the parent chain; RectTransform lays out plainly from anchors, pivot and sizeDelta.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        public bool hasChanged { get; set; } = true;

        public Vector3 localPosition { get => GetLocalPos(); set { SetLocalPos(value); hasChanged = true; } }
        internal virtual Vector3 GetLocalPos() => localPos;
        internal virtual void SetLocalPos(Vector3 v) => localPos = v;
        public Quaternion localRotation { get => localRot; set { localRot = value; hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRot * Vector3.Scale(localScl, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRot) * (p - localPosition);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            var pos = position; var rot = rotation; var scl = lossyScale;
            var oldScene = gameObject.scene.handle;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (p == null) gameObject.sceneHandle = oldScene;
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                localScale = p == null ? scl : Vector3.Scale(scl, new Vector3(1f / NonZero(p.lossyScale.x), 1f / NonZero(p.lossyScale.y), 1f / NonZero(p.lossyScale.z)));
            }
            hasChanged = true;
            Lifecycle.Refresh(gameObject);
        }
        static float NonZero(float f) => f == 0f ? 1f : f;

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if ((t = next) == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        List<Transform> Siblings => parentT?.children;
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            // A root transform keeps its place in this stub, whereas Unity reorders root objects
            // within their scene.
            if (s == null) return;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        internal void CopyLocal(Transform from) { localPosition = from.localPosition; localRot = from.localRot; localScl = from.localScl; }

        internal RectTransform ReplaceWithRect()
        {
            var r = new RectTransform();
            r.go = go;
            go.components[0] = r;
            r.parentT = parentT;
            r.CopyLocal(this);
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = r;
            foreach (var c in children) { c.parentT = r; r.children.Add(c); }
            children.Clear();
            destroyed = true;
            return r;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f), anchored;
        float z;

        public Vector2 anchorMin { get => min; set { min = value; hasChanged = true; } }
        public Vector2 anchorMax { get => max; set { max = value; hasChanged = true; } }
        public Vector2 pivot { get => piv; set { piv = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => size; set { size = value; hasChanged = true; } }
        internal override Vector3 GetLocalPos() { var r = AnchorReference; return new Vector3(anchored.x + r.x, anchored.y + r.y, z); }
        internal override void SetLocalPos(Vector3 v) { var r = AnchorReference; anchored = new Vector2(v.x - r.x, v.y - r.y); z = v.z; }

        Vector2 ParentSize => parentT is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 AnchorReference
        {
            get
            {
                if (!(parentT is RectTransform p)) return Vector2.zero;
                var pr = p.rect;
                var a = new Vector2(Mathf.Lerp(min.x, max.x, piv.x), Mathf.Lerp(min.y, max.y, piv.y));
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }
        public Vector2 anchoredPosition { get => anchored; set { anchored = value; hasChanged = true; } }
        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var w = ps.x * (max.x - min.x) + size.x;
                var h = ps.y * (max.y - min.y) + size.y;
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(size, piv);
            set { var d = value - offsetMin; sizeDelta = size - d; anchoredPosition += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(size, Vector2.one - piv);
            set { var d = value - offsetMax; sizeDelta = size + d; anchoredPosition += Vector2.Scale(d, piv); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            int i = (int)axis;
            var s = size;
            s[i] = value - ParentSize[i] * (max[i] - min[i]);
            sizeDelta = s;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point on the rect's plane, in the rect's local space (cam null: screen-space overlay canvas).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = screenPoint;
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var n = rect.forward;
                var denom = Vector3.Dot(ray.direction, n);
                if (Mathf.Approximately(denom, 0f)) { localPoint = Vector2.zero; return false; }
                world = ray.origin + ray.direction * (Vector3.Dot(rect.position - ray.origin, n) / denom);
            }
            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
