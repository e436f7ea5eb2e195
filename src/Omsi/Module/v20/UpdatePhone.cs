using System;

using Nokia.Omsi;
using Nokia.Omsi.Data;
using Nokia.Omsi.Internal.Messaging;
using Nokia.Omsi.Extension;


namespace Nokia.Omsi.Module.v20
{
	/// <summary>
	/// Represents a feature that enables software updating of a Nokia phone.
	/// </summary>
	public class UpdatePhone : FeatureBase
	{
		#region Events

		/// <summary>
		/// Raised when user interaction has occurred during the update process.
		/// </summary>
		public event EventHandler<UserInteractionEventArgs> UserInteractionEvent;
		/// <summary>
		/// Raised when the progress of the feature changes.
		/// </summary>
		public override event EventHandler<ProgressEventArgs> ProgressEvent;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the UpdatePhone class.
		/// </summary>
		/// <param name="module">An OmsiModule that owns the feature object.</param>
		/// <param name="connection">A Connection object containing the connection information for this feature object.</param>
		/// <param name="phoneIdentifier">A PhoneIdentifier object that uniquely identifies the phone to operate on.</param>
		public UpdatePhone(OmsiModule module, Connection connection, PhoneIdentifier phoneIdentifier)
			: base(module, connection, phoneIdentifier)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Performs a Normal Update operation synchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		public void Update(FirmwareVersion firmwareVersion)
		{
			// The synchronous overload runs the asynchronous pair with no callback or state.
			// EndUpdate blocks until the result for this action id arrives.
			IAsyncResult ar = BeginUpdate(firmwareVersion, null, null);

			EndUpdate(ar);
		}

		/// <summary>
		/// Performs a Normal Update operation asynchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		/// <param name="callback">An AsyncCallback delegate that references the method to invoke when the operation completes.</param>
		/// <param name="state">A user-defined object that is passed to the callback procedure.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginUpdate(FirmwareVersion firmwareVersion, AsyncCallback callback, object state)
		{
			// The plain overload is a Normal Update, so ignorePhone is false and the model name is
			// empty.
			return BeginUpdate(firmwareVersion, false, string.Empty, callback, state);
		}

		/// <summary>
		/// Waits for the pending asynchronous Update Phone operation to complete.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult for the asynchronous Update Phone operation.</param>
		public void EndUpdate(IAsyncResult asyncResult)
		{
			try
			{
				if (asyncResult == null)
				{
					throw new ArgumentNullException("asyncResult");
				}

				// The cast accepts only the IAsyncResult returned by this class's Begin methods.
				// Any other implementation throws InvalidCastException, which is traced and
				// rethrown like every other failure.
				AsyncResult<string> ar = (AsyncResult<string>)asyncResult;
				// The wait is keyed by the action id, not by the AsyncResult's own wait handle, so
				// it waits on the same operation that was sent under that id.
				ModuleMessageRouter.WaitUpdatePhoneResult(ar.ActionId);
			}
			catch (Exception ex)
			{
				// "throw;" keeps the original stack trace after tracing. Callers get the exception
				// unchanged.
				Tracer.TraceException(ex);
				throw;
			}
		}

		/// <summary>
		/// Performs a Normal Update with phone to phone migration operation synchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		/// <param name="ignorePhone">If true run a Ignore Update with phone to phone migration operation; else run a Normal Update with phone to phone migration operation.</param>
		/// <param name="modelName">A modelName for Ignore Update operation.</param>
		public void Update(FirmwareVersion firmwareVersion, bool ignorePhone, string modelName)
		{
			try
			{
				// The check runs before an action id is made or a message is sent, so a null
				// version sends nothing. modelName is not checked and is passed on as given.
				if (firmwareVersion == null)
				{
					throw new ArgumentNullException("firmwareVersion");
				}

				// A new id for each call ties progress, user interaction and the final wait to
				// this one operation.
				Guid actionId = Guid.NewGuid();

				// The synchronous path uses the constructor without an AsyncResult, because the
				// caller waits below instead.
				MessageRoutingParameters<string> routingParameters =
					new MessageRoutingParameters<string>(
						actionId,
						new ProgressDelegate(this.ProgressCallback),
						this.ProgressEvent,
						new UserInteractionDelegate(this.UserInteractionCallback),
						this.UserInteractionEvent);

				// Send message to the service.
				ModuleMessageRouter.UpdatePhone(
					routingParameters,
					this.Connection,
					new UpdatePhoneParameters(
						PhoneIdentifier,
						modelName,
						ignorePhone,
						UpdateFirmware.NotSet,
						false,
						firmwareVersion.FirmwareVersionID, 
						string.Empty));

				// This blocks the calling thread until the service reports the result for
				// actionId.
				ModuleMessageRouter.WaitUpdatePhoneResult(actionId);
			}
			catch (Exception ex)
			{
				Tracer.TraceException(ex);
				throw;
			}
		}

		/// <summary>
		/// Performs a Normal Update with phone to phone migration operation
		/// asynchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		/// <param name="ignorePhone">If true run a Ignore Update with phone to phone migration operation; else run a Normal Update with phone to phone migration operation.</param>
		/// <param name="modelName">A modelName for Ignore Update operation.</param>
		/// <param name="callback">An AsyncCallback delegate that references the method to invoke when the operation completes.</param>
		/// <param name="state">A user-defined object that is passed to the callback procedure.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginUpdate(FirmwareVersion firmwareVersion, bool ignorePhone, string modelName, AsyncCallback callback, object state)
		{
			try
			{
				if (firmwareVersion == null)
				{
					throw new ArgumentNullException("firmwareVersion");
				}

				Guid actionId = Guid.NewGuid();

				// The result is created before the message is sent so it can go into the routing
				// parameters along with the action id.
				AsyncResult<string> result = new AsyncResult<string>(callback, state, actionId, null);

				// this.ProgressEvent and this.UserInteractionEvent pass the delegates as they are
				// at call time. Handlers added later are not seen for this operation, and the
				// value is null when nobody has subscribed.
				MessageRoutingParameters<string> routingParameters =
					new MessageRoutingParameters<string>(
						actionId,
						new ProgressDelegate(this.ProgressCallback),
						this.ProgressEvent,
						result,
						new UserInteractionDelegate(this.UserInteractionCallback),
						this.UserInteractionEvent);

				// Send message to the service.
				ModuleMessageRouter.UpdatePhone(
					routingParameters,
					this.Connection,
					new UpdatePhoneParameters(
						PhoneIdentifier,
						modelName,
						ignorePhone,
						UpdateFirmware.NotSet,
						false,
						firmwareVersion.FirmwareVersionID, 
						string.Empty));

				// This returns once the message is sent, not when the update finishes. Call
				// EndUpdate to wait for completion.
				return result;
			}
			catch (Exception ex)
			{
				Tracer.TraceException(ex);
				throw;
			}
		}

		/// <summary>
		/// Performs a Normal Refurbish operation synchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		public void Refurbish(FirmwareVersion firmwareVersion)
		{
			// Unlike Update, this calls the synchronous overload directly rather than going
			// through Begin/End.
			Refurbish( firmwareVersion, false, string.Empty );
		}

		/// <summary>
		/// Performs a Normal Refurbish operation asynchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		/// <param name="callback">An AsyncCallback delegate that references the method to invoke when the operation completes.</param>
		/// <param name="state">A user-defined object that is passed to the callback procedure.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginRefurbish(FirmwareVersion firmwareVersion, AsyncCallback callback, object state)
		{
			// The plain overload is a Normal Refurbish, so ignorePhone is false and the model name
			// is empty.
			return BeginRefurbish(firmwareVersion, false, string.Empty, callback, state);
		}

		/// <summary>
		/// Waits for the pending asynchronous Refurbish Phone operation to
		/// complete.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult for the asynchronous Refurbish Phone operation.</param>
		public void EndRefurbish(IAsyncResult asyncResult)
		{
			try
			{
				if (asyncResult == null)
				{
					throw new ArgumentNullException("asyncResult");
				}

				// EndRefurbish does exactly what EndUpdate does. Both wait through
				// WaitUpdatePhoneResult by ActionId, so either one completes a result from
				// BeginUpdate or BeginRefurbish.
				AsyncResult<string> ar = (AsyncResult<string>)asyncResult;
				ModuleMessageRouter.WaitUpdatePhoneResult( ar.ActionId );
			}
			catch (Exception ex)
			{
				Tracer.TraceException(ex);
				throw;
			}
		}

		/// <summary>
		/// Performs a Normal Refurbish with phone to phone migration operation synchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		/// <param name="ignorePhone">If true run a Ignore Refurbish with phone to phone migration operation; else run a Normal Refurbish with phone to phone migration operation.</param>
		/// <param name="modelName">A modelName for Ignore Refurbish operation.</param>
		public void Refurbish(FirmwareVersion firmwareVersion, bool ignorePhone, string modelName)
		{
			try
			{
				if (firmwareVersion == null)
				{
					throw new ArgumentNullException("firmwareVersion");
				}

				Guid actionId = Guid.NewGuid();

				// Refurbish differs from Update only in passing true instead of false as the fifth
				// UpdatePhoneParameters argument. Both are sent with
				// ModuleMessageRouter.UpdatePhone.
				MessageRoutingParameters<string> routingParameters =
					new MessageRoutingParameters<string>(
						actionId,
						new ProgressDelegate(this.ProgressCallback),
						this.ProgressEvent,
						new UserInteractionDelegate(this.UserInteractionCallback),
						this.UserInteractionEvent);

				// Send message to the service.
				ModuleMessageRouter.UpdatePhone(
					routingParameters,
					this.Connection,
					new UpdatePhoneParameters(
						PhoneIdentifier,
						modelName,
						ignorePhone,
						UpdateFirmware.NotSet,
						true,
						firmwareVersion.FirmwareVersionID, 
						string.Empty));

				ModuleMessageRouter.WaitUpdatePhoneResult(actionId);
			}
			catch (Exception ex)
			{
				Tracer.TraceException(ex);
				throw;
			}
		}

		/// <summary>
		/// Performs a Normal Refurbish with phone to phone migration operation
		/// asynchronously.
		/// </summary>
		/// <param name="firmwareVersion">A FirmwareVersion object specifying the version to download.</param>
		/// <param name="ignorePhone">If true run a Ignore Refurbish with phone to phone migration operation; else run a Normal Refurbish with phone to phone migration operation.</param>
		/// <param name="modelName">A modelName for Ignore Refurbish operation.</param>
		/// <param name="callback">An AsyncCallback delegate that references the method to invoke when the operation completes.</param>
		/// <param name="state">A user-defined object that is passed to the callback procedure.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginRefurbish(FirmwareVersion firmwareVersion, bool ignorePhone, string modelName, AsyncCallback callback, object state)
		{
			try
			{
				if (firmwareVersion == null)
				{
					throw new ArgumentNullException("firmwareVersion");
				}

				Guid actionId = Guid.NewGuid();

				AsyncResult<string> result = new AsyncResult<string>(callback, state, actionId, null);

				MessageRoutingParameters<string> routingParameters =
					new MessageRoutingParameters<string>(
						actionId,
						new ProgressDelegate(this.ProgressCallback),
						this.ProgressEvent,
						result,
						new UserInteractionDelegate(this.UserInteractionCallback),
						this.UserInteractionEvent);

				// Send message to the service.
				ModuleMessageRouter.UpdatePhone(
					routingParameters,
					this.Connection,
					new UpdatePhoneParameters(
						PhoneIdentifier,
						modelName,
						ignorePhone,
						UpdateFirmware.NotSet,
						true,
						firmwareVersion.FirmwareVersionID, 
						string.Empty));

				// This returns once the message is sent. Call EndRefurbish to wait for completion.
				return result;
			}
			catch (Exception ex)
			{
				Tracer.TraceException(ex);
				throw;
			}
		}

		#endregion
	}
}
