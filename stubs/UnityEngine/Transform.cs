// Stand-in for the Unity engine: Transform (local placement under a parent, world placement derived
// from it); written for this project, not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => mParent == null ? localPosition : mParent.TransformPoint(localPosition);
            set => localPosition = mParent == null ? value : mParent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => mParent == null ? localRotation : mParent.rotation * localRotation;
            set => localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
        }

        // World scale, ignoring the skew that rotated non-uniform parents give.
        internal Vector3 lossyScale => mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set
            {
                // A zero vector leaves the rotation as it was, whereas Unity's setter passes it to
                // LookRotation and ends up with the identity rotation.
                if (value != Vector3.zero)
                    rotation = Quaternion.LookRotation(value);
            }
        }

        // Keeps the world position, rotation and scale, as Unity's setter does; null makes it a scene root.
        public Transform parent
        {
            get => mParent;
            set
            {
                if (value == mParent)
                    return;
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                if (mParent != null)
                    mParent.mChildren.Remove(this);
                else
                    EngineHost.RemoveRoot(gameObject);
                mParent = value;
                if (value != null)
                    value.mChildren.Add(this);
                else
                    EngineHost.AddRoot(gameObject);
                localScale = value != null ? Vector3.Unscale(worldScale, value.lossyScale) : worldScale;
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public int childCount => mChildren.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here, whereas Unity
        /// throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) => mChildren[index];

        // A direct child by name.
        public Transform FindChild(string childName) => mChildren.Find(c => c.name == childName);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return mParent == null ? p : mParent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = mParent == null ? point : mParent.InverseTransformPoint(point);
            return Vector3.Unscale(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }
    }
}
