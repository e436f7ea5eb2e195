using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Collections.Generic;
using Nokia.Omsi;
using Nokia.Omsi.Data;
using Nokia.Omsi.Extended.v10;
using Nokia.Omsi.Internal.Messaging;
using Nokia.Omsi.Internal.Messaging.Module.v20;
using Nokia.Omsi.Internal.Utils;

namespace Nokia.Omsi.Module.v20
{
	/// <summary>
	/// The main proxy class that exposes methods for logging in and out and
	/// accessing the methods available per different phone connections.
	/// Implements <see cref="IModule"/>.
	/// </summary>
	public sealed class OmsiModule : IDisposable, IModule
	{
		/// <summary>
		/// The router is created once in the constructor and owned by this module; Dispose disposes
		/// it.
		/// </summary>
		private readonly ThreadSafeTracer tracer;
		private readonly ModuleMessageRouter moduleMessageRouter;
		private OmsiExtended extendedV10;
		private bool disposed = false;

		#region Progress methods.

		/// <summary>
		/// Runs the caller-supplied handler on the reporting thread. A listener's exception is
		/// traced and propagates back to whoever delivered the report.
		/// </summary>
		private void ProgressCallback(Guid actionID, ProgressReport progressReportData, EventHandler<ProgressEventArgs> handler)
		{

			try
			{
				ProgressEventArgs args = new ProgressEventArgs(progressReportData);
				this.Tracer.TraceVerbose("Received progress event:{0}{1}", Environment.NewLine, args);

				EventHandler<ProgressEventArgs> tempEvent = handler;
				if (tempEvent != null)
				{
                    this.Tracer.TraceVerbose("Sending progress event to listeners.");
                    tempEvent(this, args);
                }
			}
			catch (Exception e)
			{
				this.Tracer.TraceException(e);
				throw;
			}
		}

		/// <summary>
		/// The progress event for all Login async methods.
		/// </summary>
		public event EventHandler<ProgressEventArgs> LoginProgressEvent;

		/// <summary>
		/// The progress event for all Logout async methods.
		/// </summary>
		public event EventHandler<ProgressEventArgs> LogoutProgressEvent;

		/// <summary>
		/// The progress event for all GetAllPhoneModels async methods.
		/// </summary>
		public event EventHandler<ProgressEventArgs> GetAllPhoneModelsProgressEvent;

		/// <summary>
		/// The progress event for all GetAllConnections async methods.
		/// </summary>
		public event EventHandler<ProgressEventArgs> GetAllConnectionProgressEvent;

		#endregion

		#region Phone connected callback

		/// <summary>
		/// The phone connected event handler.
		/// </summary>
		public event EventHandler<PhoneConnectedEventArgs> PhoneConnected;

		private void PhoneConnectedCallback(Connection omsiConnection)
		{
			// The args are built and traced outside the try, so a failure there is not traced by
			// the catch below.
			PhoneConnectedEventArgs eventArgs = new PhoneConnectedEventArgs(omsiConnection);
			this.tracer.TraceInformation("Received phone status event:{0}{1}.", Environment.NewLine, eventArgs);
			try
			{
				EventHandler<PhoneConnectedEventArgs> tempEvent = this.PhoneConnected;
				if (tempEvent != null)
				{
                    this.tracer.TraceVerbose("Sending phone status event to listeners.");
                    tempEvent(this, eventArgs);
                }
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="OmsiModule"/> class.
		/// Creates the <see cref="ModuleMessageRouter"/>.
		/// </summary>
		/// <param name="tracer">The tracer.</param>
		/// <param name="moduleEndpoint">The module endpoint.</param>
		/// <param name="clientPortNumber">The client port number.</param>
		internal OmsiModule(ThreadSafeTracer tracer, string moduleEndpoint, ushort clientPortNumber)
		{
			// The tracer is stored without a null check and is also handed to the router.
			this.tracer = tracer;
			this.moduleMessageRouter = new ModuleMessageRouter(tracer, moduleEndpoint, clientPortNumber);
		}

		#region Properties
		internal ModuleMessageRouter ModuleMessageRouter
		{
			get { return this.moduleMessageRouter; }
		}

		/// <summary>
		/// Null until Init has been called.
		/// </summary>
		internal OmsiExtended OmsiExtended
		{
			get
			{
				return this.extendedV10;
			}
		}

		public string SessionId
		{
			get
			{
				return this.moduleMessageRouter.SessionId;
			}
		}

		/// <summary>
		/// Gets the tracer.
		/// </summary>
		/// <value>The tracer.</value>
		internal ThreadSafeTracer Tracer {
			get { return this.tracer; }
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Initializes the specified Omsi extended interface.
		/// </summary>
		/// <param name="omsiExtended">The Omsi extended interface.</param>
		internal void Init(OmsiExtended omsiExtended)
		{
			// BeginLogin depends on this step; without it, BeginLogin throws
			// InvalidOperationException.
			if (omsiExtended == null)
			{
				throw new ArgumentNullException("omsiExtended");
			}

			this.extendedV10 = omsiExtended;
		}
		#endregion

		#region Exposed methods

		/// <summary>
		/// Gets or sets a param that controls exceptions are thrown or default behavior is taken when user interactions are not handled.
		/// <para>Default value is false</para>
		/// </summary>
		public bool TreatUserInteractionsAsException
		{
			// The flag lives in the router and this property keeps no copy, so reads and writes
			// act on the router directly.
			get { return this.ModuleMessageRouter.TreatUserInteractionsAsExceptions; }
			set { this.ModuleMessageRouter.TreatUserInteractionsAsExceptions = value; }
		}

		#region Login

		/// <summary>
		/// Login to the specified <see cref="LoginParameters.ApplicationInfo"/> on <see cref="LoginParameters.EndpointUrl" /> with <see cref="LoginParameters.Username" /> and <see cref="LoginParameters.Password" />.
		/// </summary>
		/// <param name="loginParameters">The login parameters.</param>
		public void Login(LoginParameters loginParameters)
		{
			IAsyncResult result = this.BeginLogin(loginParameters, null /*callback*/, null /*state*/);
			this.EndLogin(result);
		}

		/// <summary>
		/// Begins an asynchronous login with the specified <see cref="LoginParameters" /> on <see cref="LoginParameters.EndpointUrl" /> with <see cref="LoginParameters.Username" /> and <see cref="LoginParameters.Password" />.
		/// </summary>
		/// <param name="loginParameters">The login parameters.</param>
		/// <param name="callback">The user callback.</param>
		/// <param name="state">The user state.</param>
		/// <returns></returns>
		public IAsyncResult BeginLogin(LoginParameters loginParameters, AsyncCallback callback, object state)
		{
			try
			{
                // Checked first, so an uninitialised module fails before any action is sent.
                if (this.extendedV10 == null)
                {
                    throw new InvalidOperationException("The module has not been properly initialized: [missing OmsiExtended].");
                }
                if (loginParameters == null)
				{
					throw new ArgumentNullException("loginParameters");
				}
				Guid actionId = Guid.NewGuid();

				// ApplicationInfo travels as user data on the async result, so EndLogin can pass
				// it on once the login completes.
				AsyncResult<string> asyncResult = new AsyncResult<string>(callback, state, actionId, loginParameters.ApplicationInfo);

				MessageRoutingParameters<string> messageRoutingParameters = new MessageRoutingParameters<string>(actionId, this.ProgressCallback, this.LoginProgressEvent, asyncResult);

				this.moduleMessageRouter.Login(messageRoutingParameters, loginParameters);

				return asyncResult;
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		/// <summary>
		/// Ends an asynchronous login.
		/// </summary>
		/// <param name="asyncResult">The async result.</param>
		public void EndLogin(IAsyncResult asyncResult)
		{
			try
			{
				if (asyncResult == null)
				{
					throw new ArgumentNullException("asyncResult");
				}
				AsyncResult<string> result = (AsyncResult<string>)asyncResult;

				// Order matters here. Application info is set and the phone-changed callback
				// registered only after the login result arrives without an exception, so a failed
				// login leaves both untouched.
				this.moduleMessageRouter.WaitLoginResult(result.ActionId);
				// The cast relies on BeginLogin having stored an ApplicationInfo as the user data.
				ApplicationInfo applicationInfo = (ApplicationInfo)result.UserData;
				this.extendedV10.SetApplicationInfo(applicationInfo);
				// PhoneConnected can fire only after this registration, that is, after a
				// successful EndLogin.
				this.moduleMessageRouter.RegisterPhoneChangedEvent(this.PhoneConnectedCallback);
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		#endregion

		#region GetAllPhoneModels

		/// <summary>
		/// Returns the phone models list of all supported phones.
		/// </summary>
		/// <returns></returns>
		public IList<PhoneModelInformation> GetAllPhoneModels()
		{
			IAsyncResult result = this.BeginGetAllPhoneModels(null /*callback*/, null /*state*/);
			return this.EndGetAllPhoneModels(result);
		}

		/// <summary>
		/// Begins an asynchronous retrieval of the phone models list of all supported phones.
		/// </summary>
		/// <param name="callback">The user callback.</param>
		/// <param name="state">The user state.</param>
		/// <returns></returns>
		public IAsyncResult BeginGetAllPhoneModels(AsyncCallback callback, object state)
		{
			try
			{
				Guid actionId = Guid.NewGuid();

				AsyncResult<IList<PhoneModelInformation>> asyncResult = new AsyncResult<IList<PhoneModelInformation>>(callback, state, actionId);

				MessageRoutingParameters<IList<PhoneModelInformation>> messageRoutingParameters = new MessageRoutingParameters<IList<PhoneModelInformation>>(actionId, this.ProgressCallback, this.GetAllPhoneModelsProgressEvent, asyncResult);

				this.moduleMessageRouter.GetAllPhoneModels(messageRoutingParameters);

				return asyncResult;
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		/// <summary>
		/// Ends an asynchronous retrieval of the phone models list of all supported phones.
		/// </summary>
		/// <param name="asyncResult">The async result.</param>
		/// <returns></returns>
		public IList<PhoneModelInformation> EndGetAllPhoneModels(IAsyncResult asyncResult)
		{
			try
			{
				if (asyncResult == null)
				{
					throw new ArgumentNullException("asyncResult");
				}
				AsyncResult<IList<PhoneModelInformation>> result = (AsyncResult<IList<PhoneModelInformation>>)asyncResult;

				return this.moduleMessageRouter.WaitGetAllPhoneModelsResult(result.ActionId);
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		#endregion

		#region GetAllConnections

		/// <summary>
		/// Gets the connections.
		/// </summary>
		/// <returns></returns>
		public IList<Connection> GetAllConnections()
		{
			IAsyncResult result = this.BeginGetAllConnections(null /*callback*/, null /*state*/);
			return this.EndGetAllConnections(result);
		}

		/// <summary>
		/// Begins an asynchronous retrieval of the connections list of all connected phones.
		/// </summary>
		/// <param name="callback">The user callback.</param>
		/// <param name="state">The user state.</param>
		/// <returns></returns>
		public IAsyncResult BeginGetAllConnections(AsyncCallback callback, object state)
		{
			try
			{
				Guid actionId = Guid.NewGuid();

				AsyncResult<IList<Connection>> asyncResult = new AsyncResult<IList<Connection>>(callback, state, actionId);

				MessageRoutingParameters<IList<Connection>> messageRoutingParameters = new MessageRoutingParameters<IList<Connection>>(actionId, this.ProgressCallback, this.GetAllConnectionProgressEvent, asyncResult);

				this.moduleMessageRouter.GetAllConnections(messageRoutingParameters);

				return asyncResult;
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		/// <summary>
		/// Ends an asynchronous retrieval of the connections list of all connected phone.
		/// </summary>
		/// <param name="asyncResult">The async result.</param>
		/// <returns></returns>
		public IList<Connection> EndGetAllConnections(IAsyncResult asyncResult)
		{
			try
			{
				if (asyncResult == null)
				{
					throw new ArgumentNullException("asyncResult");
				}
				AsyncResult<IList<Connection>> result = (AsyncResult<IList<Connection>>)asyncResult;

				return this.moduleMessageRouter.WaitGetAllConnectionResult(result.ActionId);
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		#endregion

		#region Logout

		/// <summary>
		/// Logout from the current session.
		/// </summary>
		public void Logout()
		{
			IAsyncResult result = this.BeginLogout(null /*callback*/, null /*state*/);
			this.EndLogout(result);
		}

		/// <summary>
		/// Begins an asynchronous logout from the current session.
		/// </summary>
		/// <param name="callback">The user callback.</param>
		/// <param name="state">The user state.</param>
		/// <returns></returns>
		public IAsyncResult BeginLogout(AsyncCallback callback, object state)
		{
			try
			{
				Guid actionId = Guid.NewGuid();

				AsyncResult<Guid> asyncResult = new AsyncResult<Guid>(callback, state, actionId);

				MessageRoutingParameters<Guid> messageRoutingParameters = new MessageRoutingParameters<Guid>(actionId, this.ProgressCallback, this.LogoutProgressEvent, asyncResult);

				this.moduleMessageRouter.Logout(messageRoutingParameters);

				return asyncResult;
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		/// <summary>
		/// The end logout method waits for the logout to finish then checks the async result for 
		/// errors (in the case of an error an appropriate exception will be thrown).
		/// </summary>
		/// <param name="asyncResult">The async result.</param>
		public void EndLogout(IAsyncResult asyncResult)
		{
			try
			{
				if (asyncResult == null)
				{
					throw new ArgumentNullException("asyncResult");
				}
				AsyncResult<Guid> result = (AsyncResult<Guid>)asyncResult;
				// The callback is unregistered only after the logout result arrives. If this wait
				// throws, PhoneConnected stays registered.
				this.moduleMessageRouter.WaitLogoutResult(result.ActionId);
				this.moduleMessageRouter.UnregisterPhoneChangedEvent();
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		#endregion

		#region Shutdown

		/// <summary>
		/// Shuts down the module with the specified timeout.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		public void Shutdown(TimeSpan timeout)
		{
			try
			{
				tracer.TraceVerbose("Shutdown: {0}Timeout: {1}", System.Environment.NewLine, timeout);
				Guid actionId = Guid.NewGuid();

				// Only the action id is supplied: no progress event, user callback or async
				// result. Shutdown therefore has no Begin/End pair.
				MessageRoutingParameters<int> messageRoutingParameters = new MessageRoutingParameters<int>(actionId);

				this.moduleMessageRouter.ShutdownModule(messageRoutingParameters);

				// The caller's timeout is handed to the router's wait for this action id.
				this.moduleMessageRouter.WaitShutdownResult(actionId, timeout);
			}
			catch (Exception e)
			{
				this.tracer.TraceException(e);
				throw;
			}
		}

		#endregion

		#endregion

		#region IDispose
		/// <summary>
		/// Releases all resources used by the <see cref="OmsiModule"/> class.
		/// Disposes the <see cref="moduleMessageRouter"/>
		/// </summary>
		public void Dispose()
		{
			// Repeated calls return here without touching the router again.
			if (this.disposed)
			{
				return;
			}

			try
			{
				//Shut down the module if it's still connected.
				if (this.moduleMessageRouter.IsSessionEstablished)
				{
					this.Shutdown(new TimeSpan(0,0,3));
				}
			}
			finally
			{
				// Placed in finally so the router is disposed and the flag set even when Shutdown
				// throws.
				this.moduleMessageRouter.Dispose();
				this.disposed = true;
			}
		}

		#endregion
	}

}
