namespace Nokia.Omsi.Module.v20
{
    using System;
    using System.Runtime.CompilerServices;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Internal.Messaging;

    /// <summary>
    /// PhoneInfo class is used to read phone information.
    /// <example>
    /// <code lang="cs">
    /// using Nokia.Omsi;
    /// // ...
    ///     // Get PhoneInfo object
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
    ///     PhoneInfo phoneInfo = connection.GetPhoneInfo();
    /// </code>
    /// </example>
    /// </summary>
    public class PhoneInfo : FeatureBase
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
        /// Initializes a new instance of the <see cref="PhoneInfo"/> class. 
        /// Creates and initializes PhoneInfo object.
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public PhoneInfo(OmsiModule module, Connection connection) : base(module, connection)
        {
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

        /// <summary>
        /// Reads the phone information in synchronous manner.
        /// </summary>
        /// <param name="includeUpdateInformation">
        /// Should software update information be included.
        /// </param>
        /// <returns>
        /// Returns PhoneInformationResult.
        /// </returns>
        public PhoneInformationResult Read(bool includeUpdateInformation)
        {
            // This blocks the calling thread until the result arrives. The same flag goes to both
            // halves, so EndRead checks for what BeginRead asked for.
            IAsyncResult ar = this.BeginRead(includeUpdateInformation, null, null);
            return this.EndRead(includeUpdateInformation, ar);
        }

        /// <summary>
        /// Begins reading the phone information in asynchronous manner.
        /// </summary>
        /// <param name="includeUpdateInformation">
        /// Should software update information be included.
        /// </param>
        /// <param name="callback">
        /// Optional AsyncCallback interface.
        /// </param>
        /// <param name="state">
        /// Optional object for state.
        /// </param>
        /// <returns>
        /// Returns IAsyncResult.
        /// </returns>
        public IAsyncResult BeginRead(bool includeUpdateInformation, AsyncCallback callback, object state)
        {
            try
            {
                // A fresh action id ties this request to its result. EndRead waits on the router
                // by this id, not by the IAsyncResult object.
                Guid actionId = Guid.NewGuid();
                AsyncResult<PhoneInformationResult> result = new AsyncResult<PhoneInformationResult>(callback, state, actionId);

                // The handler fields are read now, and delegates are immutable, so handlers added
                // or removed after BeginRead do not reach this operation.
                MessageRoutingParameters<PhoneInformationResult> parameters =
                    new MessageRoutingParameters<PhoneInformationResult>(
                        actionId,
                        this.ProgressCallback,
                        this.progressEvent,
                        result,
                        this.UserInteractionCallback,
                        this.userInteractionEvent);

                this.ModuleMessageRouter.GetPhoneInfo(parameters, this.Connection, includeUpdateInformation);
                return result;
            }
            catch (Exception exception)
            {
                this.Tracer.TraceException(exception);
                throw;
            }
        }

        /// <summary>
        /// Ends reading the phone information in asynchronous manner.
        /// </summary>
        /// <param name="includeUpdateInformation">
        /// Should software update information be included.
        /// </param>
        /// <param name="asyncResult">
        /// The async result interface.
        /// </param>
        /// <returns>
        /// Returns PhoneInformationResult.
        /// </returns>
        public PhoneInformationResult EndRead(bool includeUpdateInformation, IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // asyncResult must come from a BeginRead that produced a PhoneInformationResult.
                // Any other IAsyncResult throws InvalidCastException, which is traced and
                // rethrown.
                AsyncResult<PhoneInformationResult> asyncResultInternal = (AsyncResult<PhoneInformationResult>)asyncResult;
                PhoneInformationResult phoneInformationResult = this.ModuleMessageRouter.WaitGetPhoneInfoResult(asyncResultInternal.ActionId);

                // Pass the same includeUpdateInformation value given to BeginRead. With true, a
                // result without update information throws FirmwareNotFoundException; with false,
                // the result is returned unchecked.
                if (includeUpdateInformation && !phoneInformationResult.UpdateInformationIncluded)
                {
                    throw new FirmwareNotFoundException("Firmware update information is empty.");
                }

                return phoneInformationResult;
            }
            catch (Exception exception)
            {
                this.Tracer.TraceException(exception);
                throw;
            }
        }
    }
}
