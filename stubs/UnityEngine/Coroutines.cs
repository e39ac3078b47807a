// Stand-in for the Unity engine (not Unity's code): coroutines, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        // Scaled time (Time.time).
        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Unity's CustomYieldInstruction also implements IEnumerator, with MoveNext returning
    /// keepWaiting and Current null. This one has only keepWaiting, so it cannot be iterated or
    /// handed on where an IEnumerator is expected.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        // Asked when yielded and then once a frame; the coroutine resumes once it is false.
        public abstract bool keepWaiting { get; }
    }

    // Unscaled time (Time.realtimeSinceStartup); one instance can be yielded again and again.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float mWaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (mWaitUntil < 0f)
                {
                    mWaitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < mWaitUntil;
                if (!wait)
                {
                    mWaitUntil = -1f;
                }
                return wait;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { NextFrame, Seconds, EndOfFrame, Custom, Operation, Child }

        private static readonly List<Coroutine> sRunning = new List<Coroutine>();
        // Counts the resume passes, so a coroutine never resumes in the pass it yielded in.
        private static int sPass;

        private readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        private Wait mWait;
        private object mYielded;
        private float mResumeTime;
        private int mYieldFrame;
        private int mYieldPass;
        private bool mDone;
        // The coroutine that yielded this one and resumes when it ends.
        private Coroutine mWaiter;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoutine = routine;
        }

        // Runs the routine at once up to its first yield.
        internal static Coroutine StandInStart(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            sRunning.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StandInStop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var coroutine in sRunning.FindAll(c => c.mOwner == (object)owner && match(c)))
            {
                coroutine.mDone = true;
                sRunning.Remove(coroutine);
            }
        }

        // Resumes the coroutines whose wait is over: after Update (endOfFrame false) or at the
        // end of the frame (WaitForEndOfFrame only).
        internal static void StandInResume(bool endOfFrame)
        {
            ++sPass;
            foreach (var coroutine in sRunning.ToArray())
            {
                if (!coroutine.mDone && coroutine.mYieldPass < sPass && coroutine.IsReady(endOfFrame))
                {
                    coroutine.Step();
                }
            }
        }

        internal static void StandInReset()
        {
            sRunning.Clear();
        }

        private bool IsReady(bool endOfFrame)
        {
            if (endOfFrame || mWait == Wait.EndOfFrame)
            {
                return endOfFrame && mWait == Wait.EndOfFrame;
            }
            if (mYieldFrame >= Time.frameCount)
            {
                return false;
            }
            switch (mWait)
            {
                case Wait.Seconds: return Time.time >= mResumeTime;
                case Wait.Custom: return !((CustomYieldInstruction)mYielded).keepWaiting;
                case Wait.Operation: return ((AsyncOperation)mYielded).isDone;
                case Wait.Child: return false;
                default: return true;
            }
        }

        private void Step()
        {
            while (!mDone)
            {
                bool more;
                try
                {
                    more = mRoutine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (mDone)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }
                if (!BeginWait(mRoutine.Current))
                {
                    return;
                }
            }
        }

        // Returns true when the routine can go on at once.
        private bool BeginWait(object yielded)
        {
            mYielded = yielded;
            mYieldFrame = Time.frameCount;
            mYieldPass = sPass;
            switch (yielded)
            {
                case WaitForSeconds seconds:
                    mWait = Wait.Seconds;
                    mResumeTime = Time.time + seconds.mSeconds;
                    return false;
                case WaitForEndOfFrame _:
                    mWait = Wait.EndOfFrame;
                    return false;
                case CustomYieldInstruction custom:
                    mWait = Wait.Custom;
                    return !custom.keepWaiting;
                case AsyncOperation _:
                    mWait = Wait.Operation;
                    return false;
                case Coroutine child:
                    return WaitFor(child);
                case IEnumerator nested:
                    return WaitFor(StandInStart(mOwner, nested));
                default:
                    mWait = Wait.NextFrame;
                    return false;
            }
        }

        private bool WaitFor(Coroutine child)
        {
            if (child.mDone)
            {
                return true;
            }
            mWait = Wait.Child;
            child.mWaiter = this;
            return false;
        }

        private void Finish()
        {
            mDone = true;
            sRunning.Remove(this);
            var waiter = mWaiter;
            mWaiter = null;
            if (waiter != null && !waiter.mDone)
            {
                waiter.Step();
            }
        }
    }

    // Completes in a later frame through the frame loop; completed is raised then, or at once
    // for a handler added after completion.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unlike Unity's AsyncOperation, this one has no progress, priority or
        /// allowSceneActivation members.
        /// </summary>
        private static readonly List<AsyncOperation> sPending = new List<AsyncOperation>();

        private readonly Action mWork;
        private readonly int mDueFrame;
        private Action<AsyncOperation> mCompleted;

        internal AsyncOperation(Action work)
        {
            mWork = work;
            mDueFrame = Time.frameCount + 1;
            sPending.Add(this);
        }

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    Invoke(value);
                }
                else
                {
                    mCompleted += value;
                }
            }
            remove { mCompleted -= value; }
        }

        // Does the work now if it is not done yet (a request's result read early waits for it).
        internal void StandInComplete()
        {
            if (isDone)
            {
                return;
            }
            sPending.Remove(this);
            try
            {
                mWork();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            isDone = true;
            var completedHandlers = mCompleted;
            mCompleted = null;
            Invoke(completedHandlers);
        }

        private void Invoke(Action<AsyncOperation> handler)
        {
            try
            {
                handler?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void StandInCompleteDue()
        {
            foreach (var operation in sPending.ToArray())
            {
                if (operation.mDueFrame <= Time.frameCount)
                {
                    operation.StandInComplete();
                }
            }
        }

        internal static void StandInReset()
        {
            sPending.Clear();
        }
    }
}
