// Stand-in for the Unity engine (UnityEngine): Transform, the position/rotation hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates a transform hierarchy holding only position and rotation: world values are composed
    /// through the parent chain, reparenting keeps the world pose, and Find walks children by a
    /// name path.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;

        internal Transform()
        {
        }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
            set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        /// <summary>
        /// This is read-only here, whereas Unity's eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Transform root => parentT == null ? this : parentT.root;

        /// <summary>Setting the parent keeps the world position and rotation (as Unity does).</summary>
        public Transform parent
        {
            get { return parentT; }
            set
            {
                if (ReferenceEquals(value, parentT))
                {
                    return;
                }
                for (Transform t = value; t != null; t = t.parentT)
                {
                    if (t == this)
                    {
                        throw new InvalidOperationException("A transform cannot be parented to itself or its child.");
                    }
                }
                Vector3 p = position;
                Quaternion r = rotation;
                Player.ChangeActivation(go, delegate
                {
                    if (parentT != null)
                    {
                        parentT.children.Remove(this);
                    }
                    parentT = value;
                    if (value != null)
                    {
                        value.children.Add(this);
                        if (value.go.prefab)
                        {
                            Player.MarkPrefab(go);
                        }
                    }
                });
                position = p;
                rotation = r;
            }
        }

        /// <summary>The child with that name, or the descendant at that path ("a/b/c"); null if none.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.Find(delegate(Transform c) { return !c.destroyed && c.go.name == part; });
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public Transform FindChild(string name) => Find(name);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        /// <summary>
        /// Scale plays no part here, whereas Unity's TransformPoint also applies the transform's
        /// scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + localRot * p;
            return parentT == null ? local : parentT.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            return Quaternion.Inverse(localRot) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - localPos);
        }

        /// <summary>Turns by Euler angles around the object's own axes.</summary>
        public void Rotate(float x, float y, float z) => localRot = localRot * Quaternion.Euler(x, y, z);
        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(d);
            }
        }

        internal override void CopyTo(Component copy, Func<object, object> remap)
        {
            Transform t = (Transform)copy;
            t.localPos = localPos;
            t.localRot = localRot;
        }
    }
}
