// Stand-in for the Unity engine (not Unity's code): Component and Behaviour.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject => mGameObject;

        public Transform transform => mGameObject.transform;

        public bool CompareTag(string tag)
        {
            return mGameObject.CompareTag(tag);
        }

        // A component is named as its GameObject.
        internal override string StandInGetName()
        {
            return mGameObject != null ? mGameObject.name : base.StandInGetName();
        }

        internal override void StandInSetName(string value)
        {
            if (mGameObject != null)
            {
                mGameObject.name = value;
            }
            else
            {
                base.StandInSetName(value);
            }
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            mGameObject.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return mGameObject.GetComponentInParent<T>(includeInactive);
        }

        // Leaves its GameObject.
        internal override void StandInDestroy()
        {
            mGameObject?.StandInRemoveComponent(this);
            base.StandInDestroy();
        }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        // Scripts get OnEnable/OnDisable when this changes on an active object.
        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    MonoBehaviour.StandInRefresh(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled => mEnabled && mGameObject != null && mGameObject.activeInHierarchy;
    }
}
