using System;

using Nokia.Omsi;
using Nokia.Omsi.Data;
using Nokia.Omsi.Extension;
using Nokia.Omsi.Internal.Messaging;


namespace Nokia.Omsi.Module.v20
{
	/// <summary>
	/// Represents a feature that enables Self Test operations to be performed.
	/// </summary>
	public sealed class PhoneSelfTest : FeatureBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the PhoneSelfTest class.
		/// </summary>
		/// <param name="module">An OmsiModule that owns the feature object.</param>
		/// <param name="connection">A Connection object containing the connection information for this feature object.</param>
		public PhoneSelfTest(OmsiModule module, Connection connection)
			: base(module, connection)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs a Self Test operation on a phone synchronously.
		/// </summary>
		/// <returns>A PhoneSelfTestResult value indicating whether the Self Test operation passed or failed.</returns>
        public PhoneSelfTestResult Run()
		{
			// No callback or state; the result is taken straight from EndRun on this thread.
			IAsyncResult ar = BeginRun(null, null);

			return EndRun(ar);
		}

		/// <summary>
		/// Runs a Self Test operation on a phone asynchronously.
		/// </summary>
		/// <param name="callback">An AsyncCallback delegate that references the method to invoke when the operation completes.</param>
		/// <param name="state">A user-defined object that is passed to the callback procedure.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginRun(AsyncCallback callback, object state)
        {
            try
            {
                // This feature uses the two-argument base constructor, so PhoneIdentifier is null
                // and only the connection is sent to the router.
                Guid actionId = Guid.NewGuid();

                // No user data is stored, because EndRun needs nothing beyond the action id.
                AsyncResult<PhoneSelfTestResult> result = new AsyncResult<PhoneSelfTestResult>( callback, state, actionId, null );

                // The explicit ProgressDelegate and UserInteractionDelegate wrappers bind the same
                // base methods that other features pass as method groups. Both events are read at
                // this moment.
                MessageRoutingParameters<PhoneSelfTestResult> routingParameters =
                    new MessageRoutingParameters<PhoneSelfTestResult>(
                        actionId,
                        new ProgressDelegate(this.ProgressCallback),
                        this.ProgressEvent,
                        result,
                        new UserInteractionDelegate(this.UserInteractionCallback),
                        this.UserInteraction);

                // Send message to the service.
                ModuleMessageRouter.PhoneSelfTest(routingParameters, Connection);

                return result;
            }
            catch (Exception ex)
            {
                Tracer.TraceException(ex);
                throw;
            }
        }

		/// <summary>
		/// Waits for the Run Phone Self Test operation to complete and returns
		/// the result.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult for the asynchronous Run Phone Self Test operation.</param>
		/// <returns>A PhoneSelfTestResult value for the operation.</returns>
        public PhoneSelfTestResult EndRun(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // The cast throws InvalidCastException for an async result produced by another
                // Begin method.
                AsyncResult<PhoneSelfTestResult> ar = (AsyncResult<PhoneSelfTestResult>)asyncResult;
                return ModuleMessageRouter.WaitPhoneSelfTestResult(ar.ActionId);
            }
            catch (Exception ex)
            {
                Tracer.TraceException(ex);
                throw;
            }
        }
		#endregion

		#region Events

		/// <summary>
		/// Raised when user interaction has occurred.
		/// </summary>
        public event EventHandler<UserInteractionEventArgs> UserInteraction;

		/// <summary>
		/// Raised when Self Test progress has occurred.
		/// </summary>
        public override event EventHandler<ProgressEventArgs> ProgressEvent;
		#endregion
	}
}
