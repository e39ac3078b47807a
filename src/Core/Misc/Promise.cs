using System;
using System.Collections.Generic;

namespace Carbon.Core
{
    /// <summary>
    /// A value that arrives later. Resolve hands it to every Then continuation in the order they
    /// were added; a continuation added after the promise resolved runs at once. A promise settles
    /// once: a second Resolve, or a Resolve after a cancel, is ignored.
    /// </summary>
    public class Promise<T>
    {
        // --- Constants ---
        private const string kCancelledMessage = "Promise cancelled";

        // --- Types ---
        private enum State { Pending, Resolved, Cancelled }

        // --- Fields ---
        private State mState = State.Pending;
        private T mResult;
        private string mCancelMessage;
        private List<Action<T>> mContinuations = new List<Action<T>>();
        private List<Action<string>> mCatchHandlers = new List<Action<string>>();

        // --- Properties ---

        /// <summary>
        /// The resolved value, or default(T) while the promise has not resolved.
        /// </summary>
        public T InstantResult => mResult;

        // --- Methods ---
        public Promise<T> Then(Action continuation)
        {
            return Then(_ => continuation());
        }

        public Promise<T> Then(Action<T> continuation)
        {
            if (mState == State.Resolved)
            {
                continuation(mResult);
            }
            else if (mState == State.Pending)
            {
                mContinuations.Add(continuation);
            }

            return this;
        }

        /// <summary>
        /// A promise of what continuation returns for this promise's value; it is cancelled with
        /// the same message when this promise is cancelled.
        /// </summary>
        public Promise<TResult> Then<TResult>(Func<T, TResult> continuation)
        {
            var next = new Promise<TResult>();
            Then(value => next.Resolve(continuation(value)));
            Catch(next.Cancel);
            return next;
        }

        /// <summary>
        /// handler receives the reason when the promise is cancelled with Cancel; it runs at once
        /// when that has already happened.
        /// </summary>
        public Promise<T> Catch(Action<string> handler)
        {
            if (mState == State.Cancelled)
            {
                if (mCancelMessage != null)
                {
                    handler(mCancelMessage);
                }
            }
            else if (mState == State.Pending)
            {
                mCatchHandlers.Add(handler);
            }

            return this;
        }

        public void Resolve(T result)
        {
            if (mState != State.Pending)
            {
                return;
            }

            mState = State.Resolved;
            mResult = result;
            var continuations = mContinuations;
            mContinuations = null;
            mCatchHandlers = null;
            foreach (var continuation in continuations)
            {
                continuation(result);
            }
        }

        /// <summary>
        /// Cancels a pending promise: its Then continuations never run and its Catch handlers
        /// receive the reason.
        /// </summary>
        public void Cancel()
        {
            Cancel(kCancelledMessage);
        }

        /// <summary>
        /// Cancels a pending promise quietly: nothing that waits on it runs, neither Then nor
        /// Catch.
        /// </summary>
        public void CancelPendingResolve()
        {
            mCatchHandlers?.Clear();
            Cancel(null);
        }

        private void Cancel(string message)
        {
            if (mState != State.Pending)
            {
                return;
            }

            mState = State.Cancelled;
            mCancelMessage = message;
            var handlers = mCatchHandlers;
            mContinuations = null;
            mCatchHandlers = null;
            foreach (var handler in handlers)
            {
                handler(message);
            }
        }
    }
}
