// Stand-in for Unity's Transform and RectTransform: the hierarchy, local and world position (from the parents'
// positions and scales), scale, local rotation; RectTransform's sizeDelta, rect and anchoredPosition.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentValue;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        internal void CopyTransform(Transform old)
        {
            parentValue = old.parentValue;
            children = old.children;
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            if (parentValue != null)
                parentValue.children[parentValue.children.IndexOf(old)] = this;
            foreach (Transform c in children)
                c.parentValue = this;
        }

        public virtual Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentValue == null ? m_LocalScale : Vector3.Scale(parentValue.lossyScale, m_LocalScale); }
        }

        // World position from the parents' positions and scales (rotation is not applied to positions).
        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPosition); }
            set
            {
                if (parentValue == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 s = parentValue.lossyScale;
                Vector3 d = value - parentValue.position;
                localPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentValue == null ? this : parentValue.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Enumerates a copy of the child list, so children can be reparented inside a foreach
        /// without entries being skipped. Unity enumerates the live list, where moving children
        /// during a foreach can skip some.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            AttachTo(p, -1);
            // Only world position and scale are kept here. Unity's SetParent with
            // worldPositionStays also keeps the world rotation, while this stub leaves the local
            // rotation as it was.
            if (worldPositionStays)
            {
                position = pos;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Runtime.ActiveChanged(gameObject, was);
        }

        internal void AttachTo(Transform p, int index)
        {
            if (parentValue != null)
                parentValue.children.Remove(this);
            parentValue = p;
            if (p != null)
            {
                if (index < 0)
                    p.children.Add(this);
                else
                    p.children.Insert(index, this);
            }
        }

        // Path of child names separated by '/', inactive children included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.gameObject.name == part)
                    {
                        next = c;
                        break;
                    }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_SizeDelta;

        internal RectTransform() { }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        // Equal to localPosition's x and y.
        public Vector2 anchoredPosition
        {
            get { Vector3 p = localPosition; return new Vector2(p.x, p.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        // Centred on the pivot (the middle), sized by sizeDelta.
        public Rect rect { get { return new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y); } }
    }
}
