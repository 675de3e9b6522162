// Stand-in for Unity's Transform and RectTransform (engine not rebuilt): point maths use position and scale only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform mParent;
        internal readonly List<Transform> children = new();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// World rotation here is simply the local rotation, so parents' rotations are ignored; in
        /// Unity it combines every parent's rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Transform parent { get => mParent; set => SetParent(value, true); }
        public Transform root => (object)mParent == null ? this : mParent.root;
        public int childCount => children.Count;

        public Vector3 lossyScale => (object)mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);

        public Vector3 position
        {
            get => (object)mParent == null ? localPosition : mParent.TransformPoint(localPosition);
            set => localPosition = (object)mParent == null ? value : mParent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point) => position + Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 d = point - position, s = lossyScale;
            return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!p) p = null;
            if ((object)p == mParent) return;
            Vector3 pos = position, scale = lossyScale;
            mParent?.children.Remove(this);
            mParent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                position = pos;
            }
        }

        public int GetSiblingIndex() => (object)mParent == null ? 0 : mParent.children.IndexOf(this);


        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) == null) return null;
            return t;
        }

        internal virtual void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            localScale = t.localScale;
            localRotation = t.localRotation;
        }
    }

    public class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 sizeDelta { get; set; }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            sizeDelta = ((RectTransform)t).sizeDelta;
        }
    }
}
