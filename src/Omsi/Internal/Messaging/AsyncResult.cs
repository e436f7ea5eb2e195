/*
 * IAsyncResult for one action, identified by its Guid. Callers wait on the handle or poll
 * IsCompleted, and Complete finishes the action exactly once. Complete flips the completed flag
 * atomically, signals the event, and then invokes the callback.
 */
namespace Nokia.Omsi.Internal.Messaging
{
    using System;
    using System.Threading;

    /// <summary>
    /// The <see cref="IAsyncResult"/> of an action; the operation manager completes it.
    /// </summary>
    /// <typeparam name="T">The type of the action's result.</typeparam>
    internal sealed class AsyncResult<T> : IAsyncResult
    {
        private readonly AsyncCallback callback;
        /// <summary>
        /// A ManualResetEvent stays signalled, so a wait that starts after completion returns at
        /// once.
        /// </summary>
        private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
        /// <summary>
        /// This is an int rather than a bool so that Interlocked.Exchange can flip it atomically.
        /// </summary>
        private int completed;

        internal AsyncResult(AsyncCallback callback, object state, Guid actionId)
            : this(callback, state, actionId, null)
        {
        }

        internal AsyncResult(AsyncCallback callback, object state, Guid actionId, object userData)
        {
            this.callback = callback;
            this.AsyncState = state;
            this.ActionId = actionId;
            this.UserData = userData;
        }

        internal Guid ActionId { get; private set; }

        internal object UserData { get; private set; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return this.completedEvent; }
        }

        public bool CompletedSynchronously
        {
            // This is always false, because completion only comes through Complete.
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return this.completed != 0; }
        }

        /// <summary>
        /// Marks the action as completed and calls the user callback, once.
        /// </summary>
        internal void Complete()
        {
            // Only the first caller sees 0. Duplicate or concurrent calls return here, so the
            // callback runs at most once.
            if (Interlocked.Exchange(ref this.completed, 1) != 0)
            {
                return;
            }

            // The flag is already set and the event signalled before the callback runs, so the
            // callback sees IsCompleted as true. The callback runs on whichever thread calls
            // Complete.
            this.completedEvent.Set();
            if (this.callback != null)
            {
                this.callback(this);
            }
        }
    }
}
