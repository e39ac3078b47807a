// Stand-in for the Unity engine (not Unity's code): MonoBehaviour, its message methods (called by reflection) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Every script not yet destroyed, in the order they were added.
        internal static readonly List<MonoBehaviour> sAll = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> sMessages = new Dictionary<(Type, string), MethodInfo>();

        // Set while a script's constructor runs, when Unity forbids engine calls (Screen.width).
        [ThreadStatic] internal static bool sStandInConstructing;

        private bool mAwoken;
        private bool mStarted;
        // OnEnable was called and OnDisable is still owed.
        private bool mOnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.StandInStart(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutine.StandInStop(this, c => c.mRoutine == routine);
        }

        // Awake the first time the object is active; OnEnable/OnDisable as the script becomes
        // enabled on an active object or stops being so; coroutines stop when the object goes
        // inactive.
        internal static void StandInRefresh(MonoBehaviour behaviour)
        {
            if (behaviour.mDestroyed)
            {
                return;
            }
            bool live = behaviour.gameObject.activeInHierarchy;
            if (live && !behaviour.mAwoken)
            {
                behaviour.mAwoken = true;
                Send(behaviour, "Awake");
                live = !behaviour.mDestroyed && behaviour.gameObject.activeInHierarchy;
            }
            bool enable = live && behaviour.mEnabled;
            if (enable && !behaviour.mOnEnableCalled)
            {
                behaviour.mOnEnableCalled = true;
                Send(behaviour, "OnEnable");
            }
            else if (!enable && behaviour.mOnEnableCalled)
            {
                behaviour.mOnEnableCalled = false;
                Send(behaviour, "OnDisable");
            }
            if (!live)
            {
                Coroutine.StandInStop(behaviour, c => true);
            }
        }

        internal override void StandInDestroy()
        {
            if (mOnEnableCalled)
            {
                mOnEnableCalled = false;
                Send(this, "OnDisable");
            }
            Coroutine.StandInStop(this, c => true);
            if (mAwoken)
            {
                Send(this, "OnDestroy");
            }
            sAll.Remove(this);
            base.StandInDestroy();
        }

        // --- Frame loop ---

        private bool Runs => !mDestroyed && mOnEnableCalled;

        // Start (once) for every enabled script of an active object, then Update.
        internal static void StandInRunStartAndUpdate()
        {
            var behaviours = sAll.ToArray();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.Runs && !behaviour.mStarted)
                {
                    behaviour.mStarted = true;
                    Send(behaviour, "Start");
                }
            }
            StandInSendToStarted("Update");
        }

        internal static void StandInSendToStarted(string message)
        {
            foreach (var behaviour in sAll.ToArray())
            {
                if (behaviour.Runs && behaviour.mStarted)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void StandInRunOnGUI()
        {
            StandInSendToStarted("OnGUI");
        }

        // Calls the parameterless method of that name, whatever its access, as Unity does;
        // exceptions are logged and the frame goes on.
        private static void Send(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!sMessages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                sMessages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
