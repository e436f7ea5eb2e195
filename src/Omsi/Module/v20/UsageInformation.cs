using System;
using Nokia.Omsi.Data;
using Nokia.Omsi.Internal.Messaging;
using Nokia.Omsi.Internal.Utils;

namespace Nokia.Omsi.Module.v20
{
    /// <summary>
    /// UsageInformation class provides the usage information of the phone.
    /// </summary>
    public sealed class UsageInformation : FeatureBase
    {
        #region Ctor

        /// <summary>
        /// Constructor of the UsageInformation class.
        /// Constructor initializes variables and takes the required data from the parent module object.
        /// </summary>
        /// <param name="module">The module object</param>
        /// <param name="connection">The connection object</param>
        /// <param name="phoneIdentifier">The phoneIntentifier object</param>
        public UsageInformation(OmsiModule module, Connection connection, PhoneIdentifier phoneIdentifier)
            : base(module, connection, phoneIdentifier)
        {
        }

        #endregion
       
        /// <summary>
        /// The method is used to perform actual read operation synchronously.
        /// The method returns after the update action is completed. Meanwhile it
        /// can send also optionally user interaction and progress report messages.
        /// </summary>
        /// <returns>An UsageInfoResult object containing the usage information result information.</returns>
        public UsageInfoResult Read()
        {
            // No callback or state is needed because EndRead is called straight away and waits for
            // the result of this action.
            IAsyncResult asyncResult = this.BeginRead(null, null);
            return this.EndRead(asyncResult);
        }

        /// <summary>
        /// The method is used to perform the update operation asynchronously.
        /// The method returns immediately without blocking the current thread.
        /// Caller is notified by the callback argument or the EndRead method.
        /// Meanwhile it can send also optionally user interaction and progress report messages.
        /// </summary>
        /// <param name="callback">The caller callback parameter.</param>
        /// <param name="state">The caller state object.</param>
        /// <returns>Custom implementation of IAsyncResult. The returned object can be
        /// used to track action progress(IAsyncResult.Completed) and to get
        /// the results of the action(EndRead method).</returns>
        public IAsyncResult BeginRead(AsyncCallback callback, object state)
        {
            try
            {
                // Create the action Id for the action
                Guid actionId = Guid.NewGuid();

                // Create the AsyncResult object manually because the framework needs to
                // know the Action Id for the action and the standard BackgroundProcessManager.RunProcess
                // does not give the Action ID.
                //
                AsyncResult<UsageInfoResult> asyncResult = new AsyncResult<UsageInfoResult>(
                    callback, state, actionId, null);

                // Construct the MessageRoutingParameters which are passed to ModuleMessageRouter.GetUsageInfo-method
                MessageRoutingParameters<UsageInfoResult> messageroutingParameters =
                    new MessageRoutingParameters<UsageInfoResult>(
                        actionId,                               // The Action Id for the action
                        this.ProgressCallback,                  // The progress report callback
                        this.ProgressEvent,                     // The progress report event
                        asyncResult,                            // The callers IAsyncResult-implementation
                        this.UserInteractionCallback,           // The user interaction callback
                        this.UserInteraction);                  // The user interaction event

                // The same actionId goes to the router and into the returned asyncResult; this
                // shared id is the only link EndRead has to this request.
                this.ModuleMessageRouter.GetUsageInfo(
                    messageroutingParameters,
                    this.PhoneIdentifier,
                    this.Connection);

                // The caller keeps this object and must pass it to EndRead to get the
                // UsageInfoResult.
                return asyncResult;
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                // Bare throw rethrows the original exception with its stack trace unchanged, so
                // tracing here never alters what the caller sees.
                throw;
            }
        }

        /// <summary>
        /// The method is used to release the resources allocated to the action.
        /// The method blocks the current thread until the action is completed.
        /// Although BeginRead and this method work asynchronously the caller
        /// will be blocked, if it does not first wait that action has been completed.
        /// To ensure that this method does not block use for example the "Completed"-
        /// property of IAsyncResult to check when action has been completed.
        /// When the action is completed it returns by default an UsageInfoResult object, but
        /// it can also return custom object type defined by the implementation.
        /// </summary>
        /// <param name="asyncResult">The custom IAsyncResult implementation object.</param>
        /// <returns>An UsageInfoResult object containing the usage information result information.</returns>
        public UsageInfoResult EndRead(IAsyncResult asyncResult)
        {
            try
            {
                // The null check sits inside the try block, so the ArgumentNullException is also
                // traced before it reaches the caller.
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // The cast throws InvalidCastException for any IAsyncResult not created by
                // BeginRead, because only an AsyncResult<UsageInfoResult> carries the ActionId
                // needed to find the pending action; that exception is traced and rethrown like
                // any other.
                AsyncResult<UsageInfoResult> result = (AsyncResult<UsageInfoResult>)asyncResult;
                // The result is collected from the router by the action id generated in BeginRead,
                // not through the IAsyncResult wait handle, so each action id should be ended only
                // once.
                return this.ModuleMessageRouter.WaitGetUsageInfoResult(result.ActionId);
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        #region Events

        /// <summary>
        /// Event is raised when phone needs to interact with user.
        /// </summary>        
        public event EventHandler<UserInteractionEventArgs> UserInteraction;

        /// <summary>
        /// Event is raised when phone reports operation progress.
        /// </summary>
        public override event EventHandler<ProgressEventArgs> ProgressEvent;

        #endregion
    }
}
