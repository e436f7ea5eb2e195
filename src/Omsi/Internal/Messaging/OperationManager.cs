namespace Nokia.Omsi.Internal.Messaging
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Extension;

    /// <summary>
    /// Keeps the actions that wait for the module, hands their progress reports and user interaction
    /// requests to the features, and their results or failures to the waiting callers.
    /// </summary>
    internal sealed class OperationManager
    {
        private readonly Dictionary<Guid, Operation> operations = new Dictionary<Guid, Operation>();

        /// <summary>
        /// Registers an action; call it before the message is sent to the module.
        /// </summary>
        internal void RegisterOperation<T>(MessageRoutingParameters<T> parameters)
        {
            Operation operation = new Operation();
            operation.ProgressDelegate = parameters.ProgressDelegate;
            operation.ProgressEvent = parameters.ProgressEvent;
            operation.UserInteractionDelegate = parameters.UserInteractionDelegate;
            operation.UserInteractionEvent = parameters.UserInteractionEvent;
            if (parameters.AsyncResult != null)
            {
                operation.Completed = parameters.AsyncResult.Complete;
            }

            lock (this.operations)
            {
                this.operations.Add(parameters.ActionId, operation);
            }
        }

        /// <summary>
        /// Tells whether the action is registered here.
        /// </summary>
        internal bool Contains(Guid actionId)
        {
            lock (this.operations)
            {
                return this.operations.ContainsKey(actionId);
            }
        }

        internal void SendProgressReport(Guid actionId, ProgressReport report)
        {
            Operation operation = this.GetOperation(actionId);
            if (operation.ProgressDelegate != null)
            {
                operation.ProgressDelegate(actionId, report, operation.ProgressEvent);
            }
        }

        internal void SendUserInteractionRequest(Guid actionId, UserInteraction userInteraction)
        {
            Operation operation = this.GetOperation(actionId);
            if (operation.UserInteractionDelegate != null)
            {
                operation.UserInteractionDelegate(actionId, userInteraction, operation.UserInteractionEvent);
            }
        }

        /// <summary>
        /// Records a user interaction that was not handed to the user; the action then ends in an exception.
        /// </summary>
        internal void SetUserInteractionDescription(Guid actionId, string description)
        {
            this.GetOperation(actionId).UserInteractionDescription = description;
        }

        /// <summary>
        /// Marks the pending user interaction of the action as answered by the user.
        /// </summary>
        internal void SetUserInteractionAsCompleted(Guid actionId)
        {
            this.GetOperation(actionId).UserInteractionDescription = null;
        }

        /// <summary>
        /// Completes the action with its result, or with an exception when <paramref name="checkUserInteraction"/>
        /// is set and a user interaction was recorded for it.
        /// </summary>
        internal void SetOperationAsComplete(Guid actionId, object result, bool checkUserInteraction)
        {
            Operation operation = this.GetOperation(actionId);
            if (checkUserInteraction && operation.UserInteractionDescription != null)
            {
                operation.Error = new InvalidOperationException("The action needed a user interaction: " + operation.UserInteractionDescription);
            }
            else
            {
                operation.Result = result;
            }

            operation.Finish();
        }

        internal void SetOperationAsFailed(Guid actionId, ActionFailed failure)
        {
            Operation operation = this.GetOperation(actionId);
            operation.Error = failure;
            operation.Finish();
        }

        internal T WaitOperationCompletion<T>(Guid actionId)
        {
            return this.WaitOperationCompletion<T>(actionId, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Blocks until the action has completed or failed, then forgets it and returns its result.
        /// </summary>
        /// <exception cref="TimeoutException">The action did not end within the timeout.</exception>
        internal T WaitOperationCompletion<T>(Guid actionId, TimeSpan timeout)
        {
            Operation operation = this.GetOperation(actionId);
            if (!operation.Done.WaitOne(timeout))
            {
                throw new TimeoutException("Action " + actionId + " did not end within " + timeout + ".");
            }

            lock (this.operations)
            {
                this.operations.Remove(actionId);
            }

            if (operation.Error != null)
            {
                throw operation.Error;
            }

            return (T)operation.Result;
        }

        private Operation GetOperation(Guid actionId)
        {
            lock (this.operations)
            {
                Operation operation;
                if (!this.operations.TryGetValue(actionId, out operation))
                {
                    throw new InvalidOperationException("Unknown action: " + actionId);
                }

                return operation;
            }
        }

        private sealed class Operation
        {
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal ProgressDelegate ProgressDelegate;
            internal EventHandler<ProgressEventArgs> ProgressEvent;
            internal UserInteractionDelegate UserInteractionDelegate;
            internal EventHandler<UserInteractionEventArgs> UserInteractionEvent;
            internal Action Completed;
            internal volatile string UserInteractionDescription;
            internal object Result;
            internal Exception Error;

            internal void Finish()
            {
                this.Done.Set();
                if (this.Completed != null)
                {
                    this.Completed();
                }
            }
        }
    }
}
