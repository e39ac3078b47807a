// Stand-in for the Unity engine (not Unity's code): Transform (hierarchy, local and world position, rotation and scale).
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component
    {
        private readonly List<Transform> mChildren = new List<Transform>();
        private Transform mParent;
        private Vector3 mLocalPosition = Vector3.zero;
        private Quaternion mLocalRotation = Quaternion.identity;
        private Vector3 mLocalScale = Vector3.one;

        internal Transform()
        {
        }

        // Setting the parent keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public int childCount => mChildren.Count;

        public Transform GetChild(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException from the list here, unlike
            // Unity, which throws a UnityException saying the transform child is out of bounds.
            return mChildren[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        // A child is in its root's scene; a child taken out of a hierarchy stays in that scene.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, mParent))
            {
                return;
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;

            if (mParent != null)
            {
                int sceneHandle = gameObject.scene.mHandle;
                mParent.mChildren.Remove(this);
                mParent = null;
                gameObject.mSceneHandle = sceneHandle;
            }
            else
            {
                SceneManager.StandInRemoveRoot(gameObject);
            }

            mParent = parent;
            if (parent != null)
            {
                parent.mChildren.Add(this);
            }
            else
            {
                SceneManager.StandInAddRoot(gameObject);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = parent != null ? parent.lossyScale : Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            gameObject.StandInRefresh();
        }

        internal void StandInRemoveChild(Transform child)
        {
            mChildren.Remove(child);
            child.mParent = null;
        }

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; }
        }

        public Vector3 position
        {
            get { return mParent != null ? mParent.TransformPoint(mLocalPosition) : mLocalPosition; }
            set { mLocalPosition = mParent != null ? mParent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return mParent != null ? mParent.rotation * mLocalRotation : mLocalRotation; }
            set { mLocalRotation = mParent != null ? Quaternion.Inverse(mParent.rotation) * value : value; }
        }

        // The world scale as the product of the scales up the hierarchy.
        public Vector3 lossyScale => mParent != null ? Vector3.Scale(mParent.lossyScale, mLocalScale) : mLocalScale;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 right => rotation * Vector3.right;

        // Local space to world space: scale, then rotate, then translate, up the hierarchy.
        public Vector3 TransformPoint(Vector3 position)
        {
            var point = mLocalRotation * Vector3.Scale(mLocalScale, position) + mLocalPosition;
            return mParent != null ? mParent.TransformPoint(point) : point;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var point = mParent != null ? mParent.InverseTransformPoint(position) : position;
            point = Quaternion.Inverse(mLocalRotation) * (point - mLocalPosition);
            return new Vector3(point.x / mLocalScale.x, point.y / mLocalScale.y, point.z / mLocalScale.z);
        }
    }
}
