// Stand-in for the Unity engine: the Transform hierarchy (every object gets a RectTransform).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A parent-linked transform tree whose world position and scale come from the parents' offsets
    /// and scales alone; unlike Unity, no parent's rotation is ever applied, and rotation is only
    /// the local rotation.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return m_parent == null ? this : m_parent.root; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, localPosition); }
            set { localPosition = m_parent == null ? value : Vector3.Scale(value - m_parent.position, Inverse(m_parent.lossyScale)); }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); }
        }

        public Quaternion rotation
        {
            get { return localRotation; }
            set { localRotation = value; }
        }

        public Vector3 eulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Vector3 TransformPoint(Vector3 localPoint)
        {
            return position + Vector3.Scale(lossyScale, localPoint);
        }

        public Vector3 InverseTransformPoint(Vector3 worldPoint)
        {
            return Vector3.Scale(worldPoint - position, Inverse(lossyScale));
        }

        public Matrix4x4 worldToLocalMatrix
        {
            // Like position, this matrix holds only scale and offset, while Unity's also holds the
            // rotation.
            get { return new Matrix4x4(Inverse(lossyScale), Vector3.Scale(-position, Inverse(lossyScale))); }
        }

        private static Vector3 Inverse(Vector3 v)
        {
            return new Vector3(v.x == 0 ? 0 : 1 / v.x, v.y == 0 ? 0 : 1 / v.y, v.z == 0 ? 0 : 1 / v.z);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (m_parent == newParent)
            {
                return;
            }
            for (Transform ancestor = newParent; ancestor != null; ancestor = ancestor.m_parent)
            {
                if (ancestor == this)
                {
                    Debug.LogWarning("'" + name + "' cannot become a child of its own child '" + newParent.name + "'.");
                    return;
                }
            }
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            m_parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
            if (was != gameObject.activeInHierarchy)
            {
                Player.Activate(gameObject, !was);
            }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t?.m_children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == other)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            return m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
                m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
            }
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void DetachChildren()
        {
            foreach (Transform child in m_children.ToArray())
            {
                child.SetParent(null);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            // Built from sizeDelta and pivot alone; in Unity the size also grows by the parent's
            // size times the anchor spread whenever anchorMin and anchorMax differ.
            get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
        }

        /// <summary>The rect's corners in world space: bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            corners[1] = TransformPoint(new Vector3(r.x, (r.y + r.height), 0f));
            corners[2] = TransformPoint(new Vector3((r.x + r.width), (r.y + r.height), 0f));
            corners[3] = TransformPoint(new Vector3((r.x + r.width), r.y, 0f));
        }
    }
}
