namespace Nokia.Omsi.Internal.Messaging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Internal.Utils;

    /// <summary>
    /// Hands a changed connection to the module.
    /// </summary>
    internal delegate void PhoneConnectedDelegate(Connection connection);

    /// <summary>
    /// The checks that every router makes before it sends a message.
    /// </summary>
    internal abstract class RouterBase
    {
        /// <summary>
        /// Throws when no session has been established.
        /// </summary>
        internal static void VerifySessionId(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new InvalidOperationException("Not logged in. Login first.");
            }
        }

        /// <summary>
        /// Throws when no session has been established or the connection is missing.
        /// </summary>
        internal static void VerifySessionAndConnectionId(string sessionId, Connection connection)
        {
            VerifySessionId(sessionId);
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrEmpty(connection.Id))
            {
                throw new ArgumentException("The connection has no id.", "connection");
            }
        }
    }

    /// <summary>
    /// The base of a router that talks to a module and receives its callbacks.
    /// </summary>
    internal abstract class ModuleRouterBase : RouterBase, IDisposable
    {
        private readonly OperationManager operations = new OperationManager();

        protected ModuleRouterBase(ThreadSafeTracer tracer)
        {
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer");
            }

            this.Tracer = tracer;
        }

        internal ThreadSafeTracer Tracer { get; private set; }

        internal OperationManager Operations
        {
            get { return this.operations; }
        }

        public abstract string SessionId { get; }

        public abstract void ProgressReport(Guid actionId, int activityCode, string activityName, int activityProgress, int totalActionProgress);

        public abstract void ActionFailed(Guid actionId, int resultCode, string description);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Finds the router that a callback from a module belongs to.
    /// </summary>
    internal static class SessionTracker
    {
        private static readonly List<ModuleRouterBase> Routers = new List<ModuleRouterBase>();

        internal static void RegisterModuleRouter(ModuleRouterBase router)
        {
            lock (Routers)
            {
                Routers.Add(router);
            }
        }

        internal static void RemoveModuleRouter(ModuleRouterBase router)
        {
            lock (Routers)
            {
                Routers.Remove(router);
            }
        }

        /// <summary>
        /// Gets the router that holds the action, or null.
        /// </summary>
        internal static ModuleRouterBase GetModuleRouter(Guid actionId)
        {
            lock (Routers)
            {
                return Routers.FirstOrDefault(router => router.Operations.Contains(actionId));
            }
        }

        /// <summary>
        /// Gets the router of the session, or null.
        /// </summary>
        internal static ModuleRouterBase GetModuleRouter(string sessionId)
        {
            lock (Routers)
            {
                return Routers.FirstOrDefault(router => router.SessionId == sessionId);
            }
        }
    }
}
