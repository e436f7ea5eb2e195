namespace Nokia.Omsi.Module.v20
{
    using System;
    using System.Runtime.CompilerServices;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Internal.Messaging;

    /// <summary>
    /// Use this class to retrieve phone recovery update information.
    /// <example>
    /// <code lang="cs">
    /// using Nokia.Omsi;
    /// // ...
    ///     // Get RecoveryUpdateInformation object
    ///     Connection connection;
    ///     OmsiFramework framework = new OmsiFramework();
    ///     OmsiModule module = framework.GetModule();
    ///     
    ///     // Get all connections.
    ///     ConnectionCollection connColl = module.GetConnections();
    ///             
    ///     if (connColl.Count == 0)
    ///     {
    ///         // User has no phone connected.
    ///         return;
    ///     }
    ///     else if (connColl.Count == 1)
    ///     {
    ///         // There is only one phone connected.
    ///         connection = connColl.GetFirst();
    ///     }
    ///     else
    ///     {
    ///         // There are more that one phones connected.
    ///         // Get selected phone, e.g. the first one.
    ///         connection = connColl.GetFirst();
    ///     }
    ///     RecoveryUpdateInformation recoveryUpdateInformation =
    ///         module.GetPhoneRecovery(connection);
    /// </code>
    /// </example>
    /// </summary>
    public class RecoveryUpdateInformation : FeatureBase
    {
        /// <summary>
        /// The user interaction event.
        /// </summary>
        private EventHandler<UserInteractionEventArgs> userInteractionEvent;

        /// <summary>
        /// The progress event.
        /// </summary>
        private EventHandler<ProgressEventArgs> progressEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecoveryUpdateInformation"/> class.
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public RecoveryUpdateInformation(OmsiModule module, Connection connection) : base(module, connection)
        {
        }

        /// <summary>
        /// Reads the update information from the phone connected to the USB port from which the
        /// connection was fetched. Connections are retrieved through OmsiModule.GetConnections method.
        /// </summary>
        /// <returns>
        /// Returns the update information for recovery.
        /// </returns>
        public UpdateInformation Read()
        {
            // This blocks until the result arrives. With no model name, string.Empty is sent,
            // exactly as BeginRead(callback, state) does.
            IAsyncResult ar = this.BeginRead(null, null);
            return this.EndRead(ar);
        }

        /// <summary>
        /// Reads the update information from the phone connected to the USB port from which the
        /// connection was fetched. Connections are retrieved through OmsiModule.GetConnections method.
        /// </summary>
        /// <param name="modelName">Phone model name.</param>
        /// <returns>
        /// Returns the update information for recovery.
        /// </returns>
        public UpdateInformation Read(string modelName)
        {
            // modelName is passed through without checks, so null is not rejected here.
            IAsyncResult ar = this.BeginRead(modelName, null, null);
            return this.EndRead(ar);
        }

        /// <summary>
        /// Asynchronously reads the update information from the phone connected to the USB port from which
        /// the connection was fetched. Connections are retrieved through 
        /// OmsiModule.GetConnections method. EndRead should be called to wait for the async operation to 
        /// finish, and to access the operation results.
        /// </summary>
        /// <param name="callback">
        /// Callback method that is called when operation is finished.
        /// </param>
        /// <param name="state">
        /// Optional object for operation.
        /// </param>
        /// <returns>
        /// IAsyncResult to be used to track the operation state and results.
        /// </returns>
        public IAsyncResult BeginRead(AsyncCallback callback, object state)
        {
            // string.Empty, not null, is sent as the model name from this overload.
            return this.BeginRead(string.Empty, callback, state);
        }

        /// <summary>
        /// Asynchronously reads the update information from the phone connected to the USB port from which
        /// the connection was fetched. Connections are retrieved through 
        /// OmsiModule.GetConnections method. EndRead should be called to wait for the async operation to 
        /// finish, and to access the operation results.
        /// </summary>
        /// <param name="modelName">Phone model name.</param>
        /// <param name="callback">
        /// Callback method that is called when operation is finished.
        /// </param>
        /// <param name="state">
        /// Optional object for operation.
        /// </param>
        /// <returns>
        /// IAsyncResult to be used to track the operation state and results.
        /// </returns>
        public IAsyncResult BeginRead(string modelName, AsyncCallback callback, object state)
        {
            try
            {
                // A fresh action id ties this request to its result. EndRead waits on the router
                // by this id, so the IAsyncResult only carries the id and the callback and state.
                Guid actionId = Guid.NewGuid();
                AsyncResult<UpdateInformation> result = new AsyncResult<UpdateInformation>(callback, state, actionId);

                // The handler fields are read now, and delegates are immutable, so handlers added
                // or removed after BeginRead do not reach this operation.
                var parameters = new MessageRoutingParameters<UpdateInformation>(
                    actionId,
                    this.ProgressCallback,
                    progressEvent,
                    result,
                    this.UserInteractionCallback,
                    userInteractionEvent);

                // modelName goes to the router as given, including null or an empty string. Any
                // exception from the router is traced and rethrown unchanged.
                this.ModuleMessageRouter.GetRecoveryUpdateInformation(
                    parameters,
                    modelName,
                    this.Connection);

                return result;
            }
            catch (Exception e)
            {
                this.Tracer.TraceException(e);
                throw;
            }
        }

        /// <summary>
        /// Wait until async read (fetch) operation is finished.
        /// </summary>
        /// <param name="asyncResult">
        /// Async result returned by BeginRead method.
        /// </param>
        /// <returns>
        /// Update information object.
        /// </returns>
        public UpdateInformation EndRead(IAsyncResult asyncResult)
        {
            try
            {
                // A null asyncResult throws ArgumentNullException, which is traced like any other
                // failure before it leaves.
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // asyncResult must come from a BeginRead that produced UpdateInformation. An
                // IAsyncResult from PhoneInfo or any other source throws InvalidCastException.
                var asyncResultInternal = (AsyncResult<UpdateInformation>)asyncResult;
                // This blocks until the router has the result for this action id. Unlike
                // PhoneInfo.EndRead, the returned update information is not checked for content
                // here.
                return this.ModuleMessageRouter.WaitGetRecoveryUpdateInformationResult(asyncResultInternal.ActionId);
            }
            catch (Exception e)
            {
                this.Tracer.TraceException(e);
                throw;
            }
        }

        /// <summary>
        /// Gets or sets UserInteractionEvent.
        /// </summary>
        public event EventHandler<UserInteractionEventArgs> UserInteractionEvent
        {
            // Synchronized locks on this instance, so add and remove on both events are serialized
            // with each other and with any other lock taken on the object.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.userInteractionEvent += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.userInteractionEvent -= value;
            }
        }

        /// <summary>
        /// Gets or sets ProgressEvent.
        /// </summary>
        public override event EventHandler<ProgressEventArgs> ProgressEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.progressEvent += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.progressEvent -= value;
            }
        }
    }
}
