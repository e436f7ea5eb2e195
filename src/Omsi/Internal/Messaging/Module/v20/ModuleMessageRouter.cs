/*
 * Routes one session of requests between a caller and an external module. Each outbound request
 * registers an operation under its action id with Operations, then sends the call through the SOAP
 * proxy with the session id and that action id as a string. The module answers later by calling
 * back into the remoting host, which reaches the matching result, ProgressReport, UserInteraction
 * or ActionFailed method here. Result methods convert wire data types into the public data types
 * and complete the operation, and the caller collects the value through the matching Wait method.
 * The session id is shared state: LoginResult sets it, LogoutResult and a shutdown wait that
 * finishes in time clear it, and every request except Login and UserInteractionResult checks it
 * first. Device connections live in a ConnectionManager, which a connection-list result resets and
 * each phone-connected callback updates.
 */
namespace Nokia.Omsi.Internal.Messaging.Module.v20
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using Nokia.Omsi;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Framework;
    using Nokia.Omsi.Internal.Messaging.DataTypes;
    using Nokia.Omsi.Internal.Messaging.Module.v20.Client;
    using Nokia.Omsi.Internal.Messaging.Module.v20.Server;
    using Nokia.Omsi.Internal.Utils;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Metadata.W3cXsd2001;
    using System.Text;
    using System.Xml;

    ///<summary>
    ///A message router that fowards messages flagged with 2.0 channel messaging version tag to the correct module error and action handler.
    ///</summary>
    internal sealed class ModuleMessageRouter : ModuleRouterBase
    {
        /// <summary>
        /// Outbound proxy to the module endpoint; every request, and every manual or automatic
        /// user-interaction reply, goes through it.
        /// </summary>
        private RemotingModuleInterface moduleInterfaceSOAPClient;
        /// <summary>
        /// Inbound remoting host serving ClientInterfaceSOAP; Login builds the callback URI from
        /// its listening port, and Dispose shuts it down.
        /// </summary>
        private RemotingHost host;
        /// <summary>
        /// Set at the end of Dispose so that later Dispose calls return at once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Random per instance and part of the host's name, so two routers in one process get
        /// distinct host names.
        /// </summary>
        private Guid channelId;
        /// <summary>
        /// Null until LoginResult stores the module's id, and set to empty by LogoutResult and by a
        /// shutdown wait that finishes in time; null and empty both mean no session.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// Built by the latest Login and sent with the login call; the field keeps the last value
        /// after the call returns.
        /// </summary>
        private Nokia.Omsi.Internal.Messaging.DataTypes.SessionParameters sessionParameters;
        private bool treatUserInteractionsAsExceptions;
        /// <summary>
        /// The single callback PhoneConnected invokes; RegisterPhoneChangedEvent replaces it and
        /// UnregisterPhoneChangedEvent clears it.
        /// </summary>
        private PhoneConnectedDelegate omsiModulePhoneChangedEvent;
        /// <summary>
        /// Holds the known device connections; GetAllConnectionResult hands it a whole new set and
        /// PhoneConnected updates one entry at a time.
        /// </summary>
        private ConnectionManager connectionManager;
        /// <summary>
        /// Callback address sent to the module at login; null before the first Login.
        /// </summary>
        private Uri clientWebServiceUri;

        /// <summary>
        /// This constructor creates a module message router.
        /// </summary>
        /// <param name="tracer">Tracer, must no be null.</param>
        /// <param name="moduleEndpoint">Endpoint for the module, must not be null or empty.</param>
        /// <param name="clientPortNumber">The port number to use</param>
        internal ModuleMessageRouter(ThreadSafeTracer tracer, string moduleEndpoint, ushort clientPortNumber)
            : base(tracer)
        {
            // Created first because the host name built below needs it.
            this.channelId = Guid.NewGuid();

            // A null or empty endpoint is rejected before the proxy or the host exists, so a bad
            // argument never opens a listening port.
            if (string.IsNullOrEmpty(moduleEndpoint))
            {
                throw new ArgumentException("moduleEndpoint");
            }

            this.moduleInterfaceSOAPClient = new RemotingModuleInterface(moduleEndpoint);

            //Init host
            RemotingHostInitParameters initParameters = new RemotingHostInitParameters(typeof(ClientInterfaceSOAP), NslConsts.NSL_NAMESPACE_OMSI_CLIENT_20_ID + @"-" + this.channelId, this.GetType().Name, tracer);
            // The host object name joins a fixed namespace id and this router's channel id with a
            // hyphen. The type name passed with it is the same string Login later uses as the
            // callback URI path, and the port is the caller's clientPortNumber.
            initParameters.PortNumber = clientPortNumber;
            // In .NET Remoting, Singleton mode makes one ClientInterfaceSOAP instance serve every
            // incoming call instead of a new object per call.
            initParameters.Mode = WellKnownObjectMode.Singleton;
            // The host is created here, before any Login, so Login can read its
            // ListeningPortNumber when it builds the callback URI.
            this.host = new RemotingHost(initParameters);

            connectionManager = new ConnectionManager(tracer);

            // Registered once the host and connection manager exist; Dispose removes this same
            // instance from the tracker.
            SessionTracker.RegisterModuleRouter(this);
        }

        /// <summary>
        /// Translates login parameters into the wire session parameters. Language and country come
        /// from the login culture: for en-US the language is "en", and RegionInfo("en-US") gives
        /// the country "US". Online maps to offlineMode false and Offline to true, and any other
        /// mode throws ArgumentOutOfRangeException. The proxy fields are copied one by one, so
        /// loginParameters.ProxySettings must not be null.
        /// </summary>
        private Nokia.Omsi.Internal.Messaging.DataTypes.SessionParameters GetSessionParameters(LoginParameters loginParameters, Uri clientWebServiceUrl)
        {
            Nokia.Omsi.Internal.Messaging.DataTypes.SessionParameters parameters = new Nokia.Omsi.Internal.Messaging.DataTypes.SessionParameters();
            parameters.clientWebServiceURL = clientWebServiceUrl.ToString();
            parameters.language = loginParameters.CultureInfo.TwoLetterISOLanguageName;
            parameters.country = new RegionInfo(loginParameters.CultureInfo.ToString()).TwoLetterISORegionName;

            switch (loginParameters.Mode)
            {
                case Nokia.Omsi.Mode.Online:
                    parameters.offlineMode = false;
                    break;
                case Nokia.Omsi.Mode.Offline:
                    parameters.offlineMode = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }

            Nokia.Omsi.Data.ProxySettings proxySettings = loginParameters.ProxySettings;
            parameters.proxySettings = new Nokia.Omsi.Internal.Messaging.DataTypes.ProxySettings();
            parameters.proxySettings.address = proxySettings.Address;
            parameters.proxySettings.autoConfigScript = proxySettings.AutoConfigScript;
            parameters.proxySettings.password = proxySettings.Password;
            parameters.proxySettings.port = proxySettings.Port;
            parameters.proxySettings.userName = proxySettings.UserName;
            return parameters;
        }

        /// <summary>
        //Forwards message "Login" to SOAP client.
        /// </summary>
        internal void Login(MessageRoutingParameters<string> args, LoginParameters loginParameters)
        {
            // The session check runs before the null check, so a logged-in router rejects Login
            // with InvalidOperationException even when loginParameters is null; only LogoutResult
            // or a finished shutdown wait clears the id.
            if (!String.IsNullOrEmpty(this.SessionId))
            {
                throw new InvalidOperationException("You are already logged in. Logout first to re-login.");
            }
            if (loginParameters == null)
            {
                throw new ArgumentNullException("loginParameters");
            }

            // The operation is registered before the module is contacted, so this action id is
            // already tracked when the module's LoginResult or ActionFailed comes back through the
            // host.
            this.Operations.RegisterOperation(args);

            this.Tracer.TraceVerbose("Login:{0}{1}{2}", Environment.NewLine, args, loginParameters);

            //Ask module to contact the data source
            this.ClientWebServiceUri = new Uri( "http://localhost:" + this.host.ListeningPortNumber + "/" + this.GetType().Name);
            // The callback URI is built from the host's real listening port with this class name
            // as its path, and it is stored in ClientWebServiceUri before the session parameters
            // that carry it are built.
            this.sessionParameters = this.GetSessionParameters(loginParameters, this.ClientWebServiceUri);
            try
            {
                // Only the request goes out here; the session id arrives later through
                // LoginResult. Any exception from the proxy, or from building the parameters above
                // it inside the try, is wrapped in CommunicationException with the original as
                // inner exception.
                this.moduleInterfaceSOAPClient.login(loginParameters.UserName, loginParameters.Password, this.sessionParameters, args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("Login failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to login operation.
        /// </summary>       
        internal string WaitLoginResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting login result for actionId: {0}", actionId);
            // LoginResult completes this action id with the session id as its value, which is the
            // string this returns.
            return this.Operations.WaitOperationCompletion<string>(actionId);
        }
        
        /// <summary>
        /// Returns the login result to caller.
        /// </summary>
        internal void LoginResult(Guid actionId, string sessionId)
        {
            // An empty session id is rejected before the field changes, so the router stays logged
            // out and this call does not complete the operation.
            if (String.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentException("sessionId");
            }
            this.Tracer.TraceVerbose("Login completed:{0}ActionId:{1}{0}SessionId:{2}", Environment.NewLine, actionId, sessionId);

            // The id is stored before the operation is completed, so a caller coming back from
            // WaitLoginResult already sees SessionId and IsSessionEstablished set.
            this.sessionId = sessionId;
                        
            this.Operations.SetOperationAsComplete(actionId, sessionId, false);
        }


        #region IModuleMessageRouter Members

        /// <summary>
        /// Forwards message "Logout" to SOAP client.
        /// </summary>
        internal void Logout(MessageRoutingParameters<Guid> args)
        {
            // Unlike Login, this request and the ones after it need an existing session; the check
            // runs before anything is registered or sent.
            RouterBase.VerifySessionId(this.sessionId);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("Logout:{0}{1}", Environment.NewLine, args);

            try
            {
                // The session id stays set until the module confirms through LogoutResult; sending
                // the call does not clear it.
                this.moduleInterfaceSOAPClient.logout(this.sessionId, args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("Logout failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to logout operation.
        /// </summary>
        internal void WaitLogoutResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting logout result for actionId: {0}", actionId);
            // The Guid result is discarded; the call only waits for the logout operation to
            // finish.
            this.Operations.WaitOperationCompletion<Guid>(actionId);
        }

        /// <summary>
        /// Returns the logout result to caller.
        /// </summary>
        internal void LogoutResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Logout completed:{0}{1}", Environment.NewLine, actionId);

            //Remove session id
            this.sessionId = string.Empty;

            // The session is cleared before completion, so a caller coming back from
            // WaitLogoutResult can log in again at once; the action id doubles as the result
            // because Logout's result type is Guid.
            this.Operations.SetOperationAsComplete(actionId, actionId, false);
        }

        /// <summary>
        /// Forwards message "GetAllConnections" to SOAP client.
        /// </summary>
        internal void GetAllConnections(MessageRoutingParameters<IList<Connection>> args)
        {
            RouterBase.VerifySessionId(sessionId);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetAllConnections:{0}{1}", Environment.NewLine, args);

            try
            {
                // As with the other requests, the list does not come back from this call; the
                // module delivers it through GetAllConnectionResult.
                this.moduleInterfaceSOAPClient.getAllConnections(this.sessionId, args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("GetAllConnections failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to GetAllConnections operation.
        /// </summary>
        internal IList<Connection> WaitGetAllConnectionResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting GetAllConnections result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<IList<Connection>>(actionId);
        }

        /// <summary>
        /// Returns the GetAllConnection result to caller.
        /// </summary>
        /// <param name="actionId">Used to identify what action the result belongs to.</param>
        /// <param name="connections">An array where each row has device connection id, connection status and connection description.</param>
        internal void GetAllConnectionResult(Guid actionId, DeviceConnection[] connections)
        {
            if (connections == null)
            {
                throw new ArgumentNullException("result");
            }

            this.Tracer.TraceVerbose("GetAllConnections completed:{0}Action Id:{1}", Environment.NewLine, actionId);

            // Each wire DeviceConnection becomes a ConnectionDTO with its id, connected flag and
            // description, in the same order; an empty array gives an empty set.
            ConnectionDTO[] connectionDTOs = new ConnectionDTO[connections.Length];
            for (int i = 0; i < connectionDTOs.Length; i++)
            {
                DeviceConnection connection = connections[i];
                connectionDTOs[i] = new ConnectionDTO(connection.deviceConnectionId, connection.phoneConnected, connection.description);
            }

            //Store the connections to connection map and return the result.
            this.connectionManager.ResetConnections(connectionDTOs);

            // The DTOs go to ResetConnections, and the completed result is read back from the
            // manager with GetConnections instead of being built from the DTOs, so the caller sees
            // the same store that PhoneConnected later updates.
            this.Operations.SetOperationAsComplete(actionId, this.connectionManager.GetConnections(),true);
        }

        /// <summary>
        /// Forwards message "GetAllPhoneModels" to SOAP client.
        /// </summary>
        internal void GetAllPhoneModels(MessageRoutingParameters<IList<Nokia.Omsi.Data.PhoneModelInformation>> args)
        {
            RouterBase.VerifySessionId(sessionId);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetAllPhoneModels:{0}{1}", Environment.NewLine, args);

            try
            {
                this.moduleInterfaceSOAPClient.getAllPhoneModels(this.sessionId, args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("GetAllPhoneModels failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to GetAllPhoneModels operation.
        /// </summary>
        internal IList<Nokia.Omsi.Data.PhoneModelInformation> WaitGetAllPhoneModelsResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting GetAllPhoneModels result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<IList<Nokia.Omsi.Data.PhoneModelInformation>>(actionId);
        }

        /// <summary>
        /// Returns the GetAllPhoneModels result to caller.
        /// </summary>
        /// <param name="actionId">Used to identify what action the result belongs to.</param>
        /// <param name="result">List of supported phone models and their information.</param>
        internal void GetAllPhoneModelsResult(Guid actionId, Nokia.Omsi.Internal.Messaging.DataTypes.PhoneModelInformation[] result)
        {
            this.Tracer.TraceVerbose("GetAllPhoneModels completed:{0}Action Id:{1}", Environment.NewLine, actionId);

            IList<Nokia.Omsi.Data.PhoneModelInformation> phoneModels = new List<Nokia.Omsi.Data.PhoneModelInformation>();

            //convert the return value as a list of local PhoneModelInformations.
            foreach (Nokia.Omsi.Internal.Messaging.DataTypes.PhoneModelInformation phoneModel in result)
            {
                // The loop dereferences result, so it must not be null; an empty array completes
                // with an empty list. A missing modelImage gives a null image instead of an
                // exception, and the support flags go through GetFunctionSupport.
                phoneModels.Add(new Nokia.Omsi.Data.PhoneModelInformation(phoneModel.modelName, phoneModel.connectionHardware, this.GetFunctionSupport(phoneModel.supportedFunctions), phoneModel.modelImage == null ? null : phoneModel.modelImage.Value));
            }
            // The whole list is built before completion, so an exception during conversion escapes
            // this method and the operation is not completed by it.
            this.Operations.SetOperationAsComplete(actionId, phoneModels,true);
        }

        /// <summary>
        /// Copies the six support flags by position: usage, backup, partial backup, recovery,
        /// settings and self-test. GetPhoneInformation repeats the same order inline, so a change
        /// to the FunctionSupport constructor must be made in both places.
        /// </summary>
        private Nokia.Omsi.Data.FunctionSupport GetFunctionSupport(Nokia.Omsi.Internal.Messaging.DataTypes.FunctionSupport functionSupport)
        {
            return new Nokia.Omsi.Data.FunctionSupport(functionSupport.usageSupported, functionSupport.backupSupported, functionSupport.partialbackupSupported, functionSupport.recoverySupported, functionSupport.settingsSupported, functionSupport.selftestSupported);
        }

        /// <summary>
        /// Handles "UserInteraction" message from server.
        /// </summary>
        internal void UserInteraction(Guid actionId, int dialogCode, int dialogType, string dialogTitle, string dialogMessage, string[] texts, int choiceSet)
        {
            // The interaction is built once; the flag read below decides whether the router
            // answers it itself or hands it to the caller.
            UserInteraction uia = new UserInteraction(dialogCode, dialogType, dialogTitle, dialogMessage, texts, choiceSet);

            this.Tracer.TraceVerbose("UserInteractionEventHandler:{0}Args:{1}", Environment.NewLine, uia);

            if (this.TreatUserInteractionsAsExceptions)
            {
                // In this mode the caller never sees the request: the dialog title is recorded
                // against the action, then a fixed reply goes out at once through
                // AutoReplyToUserInteractionRequest.
                this.Operations.SetUserInteractionDescription(actionId, uia.DialogTitle);
                this.AutoReplyToUserInteractionRequest(actionId, uia);
            }
            else
            {               
                // Otherwise Operations passes the request on, and the answer is expected back
                // through UserInteractionResult with the same action id.
                this.Operations.SendUserInteractionRequest(actionId, uia);
            }
        }       

        /// <summary>
        /// Forwards message "userInteractionResult" to module.
        /// </summary>
        internal void UserInteractionResult(int choiceID, string textResult, Guid actionID)
        {
            // Null text is rejected but an empty string is accepted; the automatic replies also
            // send empty text.
            if (textResult == null)
            {
                throw new ArgumentNullException("textResult");
            }

            this.Tracer.TraceVerbose("UserInteractionResult:{0}Choice id:{1}{0}Text result: {2}", Environment.NewLine, choiceID, textResult);
            try
            {
                // The interaction is marked completed before the reply is sent, so if the SOAP
                // call then fails it stays marked and the failure surfaces as
                // CommunicationException.
                this.Operations.SetUserInteractionAsCompleted(actionID);
                // No session check is made here, unlike the request methods; the current session
                // id field is sent as it is.
                this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, choiceID, textResult, actionID.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("UserInteractionResult failed.", ex);
            }
        }        

        /// <summary>
        /// Forwards message "GetPhoneInfo" to SOAP client.
        /// </summary>      
        /// <param name="connection"></param>
        /// <param name="includeUpdateInformation">True if update information should also be included in request.</param>
        internal void GetPhoneInfo(MessageRoutingParameters<PhoneInformationResult> args, Connection connection, bool includeUpdateInformation)
        {
            // Both the session and the connection are checked before registration; connection.Id
            // is the device connection id the module receives.
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetPhoneInfo:{3}Args:{0}{3}Connection Id:{1}{3}Include update information:{2}{3}", args, connection, includeUpdateInformation, Environment.NewLine);

            try
            {
                // includeUpdateInformation is forwarded unchanged; the module's answer reports
                // separately whether update information was included.
                this.moduleInterfaceSOAPClient.getPhoneInfo(this.sessionId, connection.Id, args.ActionId.ToString(), includeUpdateInformation);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("GetPhoneInfo failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to WaitGetPhoneInfo operation.
        /// </summary>
        internal PhoneInformationResult WaitGetPhoneInfoResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting GetPhoneInfo result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<PhoneInformationResult>(actionId);
        }

        /// <summary>
        /// Returns the GetPhoneInfo result to caller.
        /// </summary>       
        /// <param name="actionId">Used to identify what action the result belongs to.</param>
        /// <param name="phoneInformation">The result of phone information.</param>
        /// <param name="updateInformation">The result update information.</param>
        /// <param name="updateInformationIncluded">Was update information fetched to result.</param>
        internal void GetPhoneInfoResult(Guid actionId, Nokia.Omsi.Internal.Messaging.DataTypes.PhoneInformation phoneInformation, Nokia.Omsi.Internal.Messaging.DataTypes.UpdateInformation updateInformation, bool updateInformationIncluded)
        {            
            // Update information is converted only when updateInformationIncluded is true;
            // otherwise the result carries null. If the flag is true but updateInformation is
            // null, GetUpdateInformation throws and the operation is not completed here. A null
            // phoneInformation gives a null phone part without error.
            PhoneInformationResult resultData = new PhoneInformationResult(this.GetPhoneInformation(phoneInformation), updateInformationIncluded ? this.GetUpdateInformation(updateInformation) : null);
            this.Tracer.TraceVerbose("GetPhoneInfo completed:{0}Action Id:{1}{0}{2}", Environment.NewLine, actionId, resultData);
            this.Operations.SetOperationAsComplete(actionId, resultData,true);
        }

        /// <summary>
        /// Converts wire update information for both GetPhoneInfoResult and
        /// GetRecoveryUpdateInformationResult and enforces that a named default version is in the
        /// list.
        /// </summary>
        private Nokia.Omsi.Data.UpdateInformation GetUpdateInformation(Nokia.Omsi.Internal.Messaging.DataTypes.UpdateInformation updateInformation)
        {
            if (updateInformation == null)
            {
                throw new ArgumentNullException("updateInformation");
            }

            Nokia.Omsi.Data.FirmwareVersion[] firmwareVersions = null;
            Nokia.Omsi.Data.FirmwareVersion defaultFirmwareVersion = null;
            // A null version list becomes an empty array instead of null, so the public object
            // always has an array to enumerate.
            if (updateInformation.firmwareVersions != null)
            {
                firmwareVersions = new Nokia.Omsi.Data.FirmwareVersion[updateInformation.firmwareVersions.Length];
                int i = 0;
                foreach (Nokia.Omsi.Internal.Messaging.DataTypes.FirmwareVersion version in updateInformation.firmwareVersions)
                {
                    Nokia.Omsi.Data.FirmwareVersion firmwareVersion = new Nokia.Omsi.Data.FirmwareVersion(version.firmwareVersionID, version.version, version.productConfiguration, version.description);
                    firmwareVersions[i++] = firmwareVersion;
                    // The default is found by id string equality while copying, so it is the same
                    // object as its array entry; if several versions share the default id, the
                    // last one wins. Example: ids A and B with default B give the array A, B and B
                    // as the default.
                    if (version.firmwareVersionID == updateInformation.defaultFirmwareVersionID)
                    {
                        defaultFirmwareVersion = firmwareVersion;
                    }
                }
            }
            else
            {
                firmwareVersions = new Nokia.Omsi.Data.FirmwareVersion[0];
            }

            // A non-empty default id with no matching version throws ArgumentException; a null or
            // empty default id leaves the default null without error.
            if (!string.IsNullOrEmpty(updateInformation.defaultFirmwareVersionID) && defaultFirmwareVersion == null)
            {
                throw new ArgumentException("Default firmware specified, but it was not found in the firmware versions list.", "updateInformation.defaultFirmwareVersionID");
            }

            // Enum.ToObject turns the wire integer into FirmwareUpdateRecommended without checking
            // that the value is defined, so an unknown number passes through as an unnamed enum
            // value.
            return new Nokia.Omsi.Data.UpdateInformation(firmwareVersions, defaultFirmwareVersion, updateInformation.highLevelUpdateSupported, (Nokia.Omsi.FirmwareUpdateRecommended)Enum.ToObject(typeof(Nokia.Omsi.FirmwareUpdateRecommended), updateInformation.firmwareUpdateRecommended));
        }

        /// <summary>
        /// Builds the public phone information from the wire object and copies each nested part
        /// only when it is present, so absent parts keep the property's default value. A null input
        /// returns null instead of throwing.
        /// </summary>
        private Nokia.Omsi.Data.PhoneInformation GetPhoneInformation(Nokia.Omsi.Internal.Messaging.DataTypes.PhoneInformation phoneInformation)
        {
            if (phoneInformation == null)
            {
                return null;
            }

            Nokia.Omsi.Data.PhoneInformation outcome = new Nokia.Omsi.Data.PhoneInformation();

            if (phoneInformation.firmwareVersion != null)
            {
                outcome.FirmwareVersion = new Nokia.Omsi.Data.FirmwareVersion(phoneInformation.firmwareVersion.firmwareVersionID, phoneInformation.firmwareVersion.version, phoneInformation.firmwareVersion.productConfiguration, phoneInformation.firmwareVersion.description);
            }
            outcome.HardwareId = phoneInformation.hardwareID;
            if (phoneInformation.modelImage != null && phoneInformation.modelImage.Value != null)
            {
                // The bytes are decoded into a Bitmap over a MemoryStream that is left undisposed,
                // as GDI+ needs the source stream for the bitmap's lifetime; bytes that are not a
                // valid image make Bitmap throw, and that exception escapes GetPhoneInfoResult.
                outcome.ModelImage = new Bitmap(new MemoryStream(phoneInformation.modelImage.Value));
            }
            outcome.ModelName = phoneInformation.modelName;
            outcome.SerialNumber = phoneInformation.serialNumber;
           
            if (phoneInformation.phoneID != null)
            {
                // The three identifiers are copied as received; GetPhoneIdentifier does the
                // reverse mapping for outbound requests.
                outcome.PhoneId = new Nokia.Omsi.Data.PhoneIdentifier(phoneInformation.phoneID.IMEINumber, phoneInformation.phoneID.ESNNumber, phoneInformation.phoneID.MEID);
            }
            if (phoneInformation.partialBackupOptions != null)
            {
                outcome.PartialBackupOptions = new Nokia.Omsi.Data.PartialBackupOption[phoneInformation.partialBackupOptions.Length];
                int i = 0;
                foreach (Nokia.Omsi.Internal.Messaging.DataTypes.PartialBackupOption option in phoneInformation.partialBackupOptions)
                {
                    // @default is the wire field named default, escaped because default is a C#
                    // keyword; the options keep the order in which they arrived.
                    Nokia.Omsi.Data.PartialBackupOption opt = new Nokia.Omsi.Data.PartialBackupOption(option.optionID, option.@default, option.description);
                    outcome.PartialBackupOptions[i++] = opt;
                }
            }
            if (phoneInformation.supportedFunctions != null)
            {
                // Same six-flag order as GetFunctionSupport.
                outcome.SupportedFunctions = new Nokia.Omsi.Data.FunctionSupport(phoneInformation.supportedFunctions.usageSupported, phoneInformation.supportedFunctions.backupSupported, phoneInformation.supportedFunctions.partialbackupSupported, phoneInformation.supportedFunctions.recoverySupported, phoneInformation.supportedFunctions.settingsSupported, phoneInformation.supportedFunctions.selftestSupported);
            }
            return outcome;
        }

        /// <summary>
        /// Forwards message "GetUsageInfo" to SOAP client.
        /// </summary>        
        /// <param name="connection">The device connection</param>
        internal void GetUsageInfo(MessageRoutingParameters<UsageInfoResult> args, Nokia.Omsi.Data.PhoneIdentifier phoneId, Connection connection)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetUsageInfo:{0}{1}{0}{2}", Environment.NewLine, args, phoneId);

            try
            {
                // GetPhoneIdentifier runs inside the try, so a null phoneId surfaces as
                // CommunicationException wrapping a NullReferenceException, not as
                // ArgumentNullException; the same holds for every request below that converts a
                // phone identifier.
                this.moduleInterfaceSOAPClient.getUsageInfo(this.sessionId, connection.Id,GetPhoneIdentifier(phoneId),
                    args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("GetUsageInfo failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to WaitGetUsageInfo operation.
        /// </summary>
        internal UsageInfoResult WaitGetUsageInfoResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting WaitGetUsageInfo result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<UsageInfoResult>(actionId);
        }

        /// <summary>
        /// Returns the GetUsageInfo result to caller.
        /// </summary>        
        internal void GetUsageInfoResult(Guid actionId, int talkTime, int operationTime)
        {
            // Both times are passed through unchanged; no unit conversion happens in the router.
            UsageInfoResult resultData = new UsageInfoResult(talkTime, operationTime);
            this.Tracer.TraceVerbose("GetUsageInfo completed:{0}Action Id:{1}{0}{2}", Environment.NewLine, actionId, resultData);
            this.Operations.SetOperationAsComplete(actionId, resultData,true);
        }

        #region PhoneSelfTest 

        /// <summary>
        /// Forwards message "PhoneSelfTest" to SOAP client.
        /// </summary>        
        internal void PhoneSelfTest(MessageRoutingParameters<PhoneSelfTestResult> args, Connection connection)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("PhoneSelfTest:{0}{1}", Environment.NewLine, args);

            try
            {
                this.moduleInterfaceSOAPClient.phoneSelfTest(connection.Id, this.sessionId,
                    args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("PhoneSelfTest failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to WaitPhoneSelfTest operation.
        /// </summary>
        internal PhoneSelfTestResult WaitPhoneSelfTestResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting WaitPhoneSelfTest result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<PhoneSelfTestResult>(actionId);
        }
        /// <summary>
        /// Returns the PhoneSelfTest result to caller.
        /// </summary>       
        /// <param name="testResult">Self Test result of total tests.</param>
        /// <param name="fullResult">XML file content where fetched self test results.</param>
        internal void PhoneSelfTestResult(Guid actionId, int testResult, byte[] fullResult)
        {
            // The full self-test XML is kept as raw bytes; the router does not parse it.
            PhoneSelfTestResult result = new PhoneSelfTestResult(testResult, fullResult);
            this.Tracer.TraceVerbose("GetPhoneSelfTest completed:{0}ActionId:{1}", Environment.NewLine, actionId);
            this.Operations.SetOperationAsComplete(actionId, result,true);
        }
        #endregion

        #region GetSupportedSettings

        /// <summary>
        /// Sends a message "GetSupportedSettings" to the module via SOAP-interface.
        /// </summary>
        internal void GetSupportedSettings(MessageRoutingParameters<SupportedSettingsResult> args, Connection connection, Nokia.Omsi.Data.PhoneIdentifier phoneId,  bool includeDefaultSettings)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetSupportedSettings:{0}{1}", Environment.NewLine, args);

            try
            {
                // includeDefaultSettings is forwarded as is; GetSupportedSettingsResult wraps
                // whatever two byte arrays come back and does not check defaultSettings against
                // this flag.
                this.moduleInterfaceSOAPClient.getSupportedSettings(this.sessionId, connection.Id,GetPhoneIdentifier(phoneId), args.ActionId.ToString(),includeDefaultSettings);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("GetSupportedSettings failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to GetSupportedSettings operation.
        /// </summary>
        internal SupportedSettingsResult WaitGetSupportedSettingsResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting WaitGetSupportedSettings result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<SupportedSettingsResult>(actionId);
        }

        /// <summary>
        /// Returns a result of GetSupportedSettings
        /// </summary>
        /// <param name="settingsDefinition">XML of supported settings</param> 
        /// <param name="defaultSettings">XML of supported settings current values</param> 
        internal void GetSupportedSettingsResult(Guid actionId, byte[] settingsDefinition, byte[] defaultSettings)
        {
            // Both byte arrays are stored unparsed in the result.
            SupportedSettingsResult resultData = new SupportedSettingsResult(settingsDefinition,defaultSettings);
            this.Tracer.TraceVerbose("GetSupportedSettings completed:{0}Action Id:{1}{0}{2}", Environment.NewLine, actionId, resultData);
            this.Operations.SetOperationAsComplete(actionId, resultData, true);
        }
        #endregion

        #region GetSettings

        /// <summary>
        /// Sends a message "GetSettings" to SOAP client.
        /// </summary>
        internal void GetSettings(MessageRoutingParameters<SettingsResult> args, Connection connection, Nokia.Omsi.Data.PhoneIdentifier phoneId, IList<string> settingCategories)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetSettings:{0}{1}{0}{2}", Environment.NewLine, args, phoneId);

            try
            {
                // Convert the string collection to an array.
                string[] categoriesAsArray = new string[settingCategories.Count];
                // The category list is copied into an array of its own size, so two categories
                // give a two-element array and an empty list sends an empty array; since this runs
                // inside the try, a null list surfaces as CommunicationException.
                settingCategories.CopyTo(categoriesAsArray, 0);

                this.moduleInterfaceSOAPClient.getSettings(this.sessionId, connection.Id, GetPhoneIdentifier(phoneId), args.ActionId.ToString(), categoriesAsArray);
            }
            
            catch (Exception ex)
            {
                throw new CommunicationException("GetSettings failed.", ex);
            }
        }        

        /// <summary>
        /// Wait for result to GetSettings operation.
        /// </summary>
        internal SettingsResult WaitGetSettingsResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting GetSettings result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<SettingsResult>(actionId);
        }

        /// <summary>
        /// Returns the GetSettings result to caller.
        /// </summary>
        /// <param name="actionId">The identifier of the action that has returned this error.</param>                
        /// <param name="settingsValues">The results of GetSettings.</param>
        internal void GetSettingsResult(Guid actionId, byte[] settingsValues)
        {            
            // The settings bytes are stored unparsed in the result.
            SettingsResult outcome = new SettingsResult(settingsValues);
            this.Tracer.TraceVerbose("GetSettings completed:{0}Action Id:{1}", Environment.NewLine, actionId);
            this.Operations.SetOperationAsComplete(actionId, outcome,true);            
        }
        #endregion

        #region SetSettings

        /// <summary>
        /// Sends a message "SetSettings" to SOAP client.
        /// </summary>
        internal void SetSettings(MessageRoutingParameters<string> args, Connection connection, Nokia.Omsi.Data.PhoneIdentifier phoneId, XmlDocument settings)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("SetSettings:{0}{1}{0}{2}", Environment.NewLine, args,phoneId);

            try
            {
               // The document is converted inside the try, so a null settings document also ends
               // up as CommunicationException instead of escaping unwrapped.
               this.moduleInterfaceSOAPClient.setSettings(sessionId, connection.Id, GetPhoneIdentifier(phoneId),
                    args.ActionId.ToString(), GetXMLDocumentAsBase64Binary(settings));
            }
            catch (Exception ex)
            {
                throw new CommunicationException("SetSettings failed.", ex);
            }
        }

        /// <summary>
        /// Serializes the whole document through InnerXml, including any XML declaration node, and
        /// encodes the text as UTF-8; SoapBase64Binary holds the raw bytes, and the base64 form is
        /// produced by that SOAP type, not here.
        /// </summary>
        private SoapBase64Binary GetXMLDocumentAsBase64Binary(XmlDocument settings)
        {
            byte[] xmlasbytes = Encoding.UTF8.GetBytes(settings.InnerXml);
            return new SoapBase64Binary(xmlasbytes);
        }        

        /// <summary>
        /// Wait for result to SetSettings operation.
        /// </summary>
        internal string WaitSetSettingsResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting SetSettings result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<string>(actionId);
        }

        /// <summary>
        /// Returns the SetSettings result to caller.
        /// </summary>
        /// <param name="actionId">The identifier of the transaction that reported the progress.</param>        
        internal void SetSettingsResult(Guid actionId)
        {            
            this.Tracer.TraceVerbose("SetSettings completed:{0}Action Id:{1}", Environment.NewLine, actionId);
            // The action id's string form is the result because SetSettings' result type is string
            // and the module sends back no data.
            this.Operations.SetOperationAsComplete(actionId, actionId.ToString(),true);
        }

        #endregion

        #region BackupUserData

        /// <summary>
        /// Forwards message "BackupUserData" to SOAP client.
        /// </summary>        
        /// <param name="connection"></param>     
        internal void BackupUserData(MessageRoutingParameters<BackupUserDataResult> args, Connection connection, Nokia.Omsi.Data.PhoneIdentifier phoneId, bool fullBackup, string[] partialBackupOptions)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("BackupUserDataResult:{0}{1}, PhoneId: {2}", Environment.NewLine, args, phoneId);

            try
            {
                // partialBackupOptions is passed unchanged, and nothing here ties it to
                // fullBackup.
                this.moduleInterfaceSOAPClient.backupUserData(sessionId, connection.Id, GetPhoneIdentifier(phoneId), args.ActionId.ToString(), fullBackup, partialBackupOptions);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("BackupUserDataResult failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to BackupUserData operation.
        /// </summary>
        internal BackupUserDataResult WaitBackupUserDataResult(Guid actionId)
        {            
            this.Tracer.TraceVerbose("Waiting WaitBackupUserData result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<BackupUserDataResult>(actionId);
        }

        /// <summary>
        /// Returns the BackupUserData result to caller.
        /// </summary>
        /// <param name="actionId">The identifier of the transaction that reported the progress.</param>       
        internal void BackupUserDataResult(Guid actionId, string[] failedSettings, string backupId)
        {
            // failedSettings and backupId go into the result unchanged; RestoreUserData and
            // UpdatePhone take backup id values of the same name as input.
            BackupUserDataResult resultData = new BackupUserDataResult(failedSettings, backupId);
            this.Tracer.TraceVerbose("BackupUserDataResult completed:{0}{1}{0}{2}", Environment.NewLine, actionId, resultData);
            this.Operations.SetOperationAsComplete(actionId, resultData,true);
        }

        #endregion

        #region RestoreUserData

        /// <summary>
        /// Forwards message "RestoreUserData" to SOAP client.
        /// </summary>   
        internal void RestoreUserData(MessageRoutingParameters<RestoreUserDataResult> args, Connection connection, Nokia.Omsi.Data.PhoneIdentifier phoneId, string backupId, KeepBackupData omsiKeepBackupData)
        {
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("RestoreUserData:{0}{1}, PhoneId: {2}", Environment.NewLine, args, phoneId);

            try
            {
                // The KeepBackupData choice travels as its underlying integer, so the module's
                // numbering has to match the enum's values.
                this.moduleInterfaceSOAPClient.restoreUserData(sessionId, connection.Id, GetPhoneIdentifier(phoneId), args.ActionId.ToString(), backupId, (int)omsiKeepBackupData);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("RestoreUserData failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to WaitRestoreUserData operation.
        /// </summary>
        internal RestoreUserDataResult WaitRestoreUserDataResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting WaitRestoreUserData result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<RestoreUserDataResult>(actionId);
        }

        /// <summary>
        /// Returns the RestoreUserData result to caller.
        /// </summary>
        /// <param name="actionId">The identifier of the transaction that reported the progress.</param>       
        internal void RestoreUserDataResult(Guid actionId, string[] failedSettings)
        {
            RestoreUserDataResult resultData = new RestoreUserDataResult(failedSettings);
            this.Tracer.TraceVerbose("RestoreUserData completed:{0}{1}", Environment.NewLine, actionId);
            this.Operations.SetOperationAsComplete(actionId, resultData,true);
        }

        #endregion

        #region GetRecoveryUpdateInformation

        /// <summary>
        /// Forwards message "GetUpdateInformation" to module.
        /// </summary>
        /// <param name="connection"></param>
        internal void GetRecoveryUpdateInformation(MessageRoutingParameters<Nokia.Omsi.Data.UpdateInformation> args, string modelName, Connection connection)
        {           
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("GetRecoveryUpdateInformation:{0}{1}", Environment.NewLine, args);
                      
            try
            {
                // The answer is converted by the same GetUpdateInformation used for phone info,
                // including its default-version check.
                this.moduleInterfaceSOAPClient.getRecoveryUpdateInformation(sessionId, connection.Id, modelName, args.ActionId.ToString());
            }
            catch (Exception ex)
            {
                throw new CommunicationException("GetRecoveryUpdateInformation failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to WaitGetRecoveryUpdateInformation operation.
        /// </summary>
        internal Nokia.Omsi.Data.UpdateInformation WaitGetRecoveryUpdateInformationResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting WaitGetRecoveryUpdateInformation result for actionId: {0}", actionId);
            return this.Operations.WaitOperationCompletion<Nokia.Omsi.Data.UpdateInformation>(actionId);
        }

        /// <summary>
        /// Returns the GetRecoveryUpdateInformation result to caller.
        /// </summary>        
        /// <param name="actionId">The identifier of the transaction that reported the progress.</param>
        /// <param name="result">Recovery update information.</param>
        internal void GetRecoveryUpdateInformationResult(Guid actionId, Nokia.Omsi.Internal.Messaging.DataTypes.UpdateInformation result)
        {            
            // GetUpdateInformation throws on null or on a default id missing from the list, and in
            // that case this call does not complete the operation.
            Nokia.Omsi.Data.UpdateInformation resultData = this.GetUpdateInformation(result);
            this.Tracer.TraceVerbose("GetRecoveryUpdateInformation completed:{0}{1}{0}{2}", Environment.NewLine, actionId, resultData);
            this.Operations.SetOperationAsComplete(actionId, resultData,true);
        }

        #endregion

        #region UpdatePhone

        /// <summary>
        /// Forwards message "UpdatePhone" to module.
        /// </summary>
        /// <param name="connection"></param>
        internal void UpdatePhone(MessageRoutingParameters<string> args, Connection connection, UpdatePhoneParameters  updatePhoneParameters)
        {            
            RouterBase.VerifySessionAndConnectionId(sessionId, connection);

            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("UpdatePhone:{0}{1}{0}{2}", Environment.NewLine, args, updatePhoneParameters);
            
            try
            {

                // The update parameters are unpacked into positional arguments, and the firmware
                // choice travels as its enum's integer. The property reads and GetPhoneIdentifier
                // run inside the try, so a null parameter object or identifier becomes
                // CommunicationException.
                this.moduleInterfaceSOAPClient.updatePhone(this.sessionId, connection.Id, GetPhoneIdentifier(updatePhoneParameters.PhoneIdentifier),
                    args.ActionId.ToString(), updatePhoneParameters.ModelName, updatePhoneParameters.IgnorePhone,
                    (int)updatePhoneParameters.UpdateFirmware, updatePhoneParameters.Refurbish, updatePhoneParameters.VersionId, updatePhoneParameters.BackupId);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("UpdatePhone failed.", ex);
            }            
        }
        
        /// <summary>
        /// Wait for result to WaitUpdatePhone operation.
        /// </summary>
        internal void WaitUpdatePhoneResult(Guid actionId)
        {
            this.Tracer.TraceVerbose("Waiting WaitUpdatePhone result for actionId: {0}", actionId);
           // The string result is discarded; the caller only waits for the update to finish.
           this.Operations.WaitOperationCompletion<string>(actionId);
        }

        /// <summary>
        /// Returns the UpdatePhone result to caller.
        /// </summary>
        /// <param name="actionId">The identifier of the transaction that reported the progress.</param>        
        internal void UpdatePhoneResult(Guid actionId)
        {            
            this.Tracer.TraceVerbose("UpdatePhone completed:{0}Action Id:{1}", Environment.NewLine, actionId);            
            // Completes with the action id's string form and false as the last argument, like
            // Login and Logout, whereas the results that carry data pass true.
            this.Operations.SetOperationAsComplete(actionId,actionId.ToString(),false);
        }

        #endregion

        /// <summary>
        /// Forwards message "ShutdownModule" to SOAP client.
        /// </summary>
        internal void ShutdownModule(MessageRoutingParameters<int> args)
        {
            RouterBase.VerifySessionId(sessionId);
            
            this.Operations.RegisterOperation(args);
            this.Tracer.TraceVerbose("ShutdownModule:{0}{1}", Environment.NewLine, args);

            try
            {
                this.moduleInterfaceSOAPClient.shutDownModule(this.sessionId, args.ActionId.ToString());
                // The operation is completed with 0 as soon as the SOAP call returns, without
                // waiting for a module callback, so WaitShutdownResult normally finds it already
                // finished; if the call throws, the operation stays registered and is not
                // completed.
                this.Operations.SetOperationAsComplete(args.ActionId, 0,false);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("ShutdownModule failed.", ex);
            }
        }

        /// <summary>
        /// Wait for result to WaitShutdown operation.
        /// </summary>
        /// <param name="timeout">Maximum time to wait before waiting will abort. Waiting actionId listener is overriden by command timeout.</param>
        internal void WaitShutdownResult(Guid actionId, TimeSpan timeout)
        {                        
            try
            {
                this.Tracer.TraceVerbose("Waiting WaitShutdown result for actionId: {0}", actionId);
                // The session id is cleared only when this wait finishes within the timeout; after
                // a TimeoutException it stays set and IsSessionEstablished still reports a
                // session, while any other exception from the wait is not caught.
                this.Operations.WaitOperationCompletion<int>(actionId, timeout);


                // Make sure session id is removed 
                this.sessionId = String.Empty;
            }
            catch (TimeoutException)
            {
                //If event was not received, DuringShutdown must pump up the client thread to unblock the module.
            }
        }
#endregion

#region Request to client

        /// <summary>
        /// Handles "ProgressReport" message from module. Identifies the waiter for progress events and queues the event.
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="activityCode"></param>
        /// <param name="activityName"></param>
        /// <param name="activityProgress"></param>
        /// <param name="totalActionProgress"></param>
        public override void ProgressReport(Guid actionId, int activityCode, string activityName, int activityProgress, int totalActionProgress)
        {
            // The progress numbers are passed through unchanged; Operations routes the report by
            // this action id.
            ProgressReport report = new ProgressReport(activityCode, activityName, activityProgress, totalActionProgress);

            this.Tracer.TraceVerbose("ProgressEvent report:{0}Action Id:{1}{0}{2}", Environment.NewLine, actionId, report);
            
            this.Operations.SendProgressReport(actionId, report);
        }

        /// <summary>
        /// Registers a Module connected event to module.
        /// </summary>
        internal void RegisterPhoneChangedEvent(PhoneConnectedDelegate phoneConnectedDelegate)
        {
            if (phoneConnectedDelegate == null)
            {
                throw new ArgumentNullException("phoneConnectedDelegate");
            }

            //Register a phone connected event to module
            this.Tracer.TraceVerbose("RegisterPhoneChangedEvent:{0}Session Id:{1}", Environment.NewLine, this.sessionId);
            // Only one delegate is kept, so a second registration replaces the first. Nothing is
            // sent to the module and no session is required, although the trace logs the current
            // session id.
            this.omsiModulePhoneChangedEvent = phoneConnectedDelegate;

        }


        /// <summary>
        /// Copies the three phone identifiers into the wire type; the argument is dereferenced, so
        /// each request that uses it needs a non-null identifier.
        /// </summary>
        private Nokia.Omsi.Internal.Messaging.DataTypes.PhoneIdentifier GetPhoneIdentifier(Nokia.Omsi.Data.PhoneIdentifier phoneIdentifier)
        {
            Nokia.Omsi.Internal.Messaging.DataTypes.PhoneIdentifier phoneId = new Nokia.Omsi.Internal.Messaging.DataTypes.PhoneIdentifier();
            phoneId.ESNNumber = phoneIdentifier.EsnNumber;
            phoneId.IMEINumber = phoneIdentifier.ImeiNumber;
            phoneId.MEID = phoneIdentifier.MeId;
            return phoneId;
        }
        /// <summary>
        /// Unregisters Module connected event from SOAP-client.
        /// </summary>
        internal void UnregisterPhoneChangedEvent()
        {
            //Unregister progress reports in module.
            this.Tracer.TraceVerbose("UnregisterPhoneChangedEvent:{0}Session Id:{1}", Environment.NewLine, this.sessionId);
            // After this, PhoneConnected still updates the connection manager but notifies nobody.
            this.omsiModulePhoneChangedEvent = null;
        }

        /// <summary>
        /// Phone connected handler for the module.
        /// </summary>
        internal void PhoneConnected(DeviceConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            this.Tracer.TraceVerbose("PhoneConnectionStatus:{0}Session Id:{1}{0}Device connection Id:{2}", Environment.NewLine, this.sessionId, connection.deviceConnectionId);

            //Store the connection status to map.
            ConnectionDTO connectionChanged = new ConnectionDTO(connection.deviceConnectionId, connection.phoneConnected, connection.description);
            // The manager is updated before any notification, and the delegate then receives the
            // manager's stored Connection for this id instead of the raw DTO.
            connectionManager.UpdateStatus(connectionChanged);

            // With no registered delegate, the change is only recorded in the manager.
            if (omsiModulePhoneChangedEvent != null)
            {
                omsiModulePhoneChangedEvent(connectionManager.GetConnection(connectionChanged.Id));
            }
        }

        /// <summary>
        /// Handles "ActionFailed" message from module.
        /// </summary>
        /// <param name="actionId">The identifier of the action that has returned this error.</param>
        /// <param name="resultCode">The result for the action</param>
        public override void ActionFailed(Guid actionId, int resultCode, String description)
        {
            // The result code and description are recorded as this action's failure in place of a
            // result; no session or connection check is made.
            ActionFailed actionFailure = new ActionFailed(resultCode, description);
            this.Tracer.TraceVerbose("Action failed:{0}Action Id:{1}{0}{2}{0}", Environment.NewLine, actionId, actionFailure);
            this.Operations.SetOperationAsFailed(actionId, actionFailure);
        }

#endregion

        /// <summary>
        /// Generates a user interaction result based on the request type and available options of the request.
        /// </summary>
        internal void AutoReplyToUserInteractionRequest(Guid actionId, Nokia.Omsi.Data.UserInteraction uidata)
        {
            // Each listed choice set maps to one fixed choice id with empty text, and a choice set
            // without a case sends no reply. These calls are not wrapped, so a proxy exception
            // reaches the caller of UserInteraction directly instead of as CommunicationException.
            switch (uidata.ChoiceSet)
            {
                case ChoiceSet.Ok:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 0, "", actionId.ToString());                    
                    break;
                case ChoiceSet.OkCancel:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 1, "", actionId.ToString());
                    break;
                case ChoiceSet.YesNo:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 2, "", actionId.ToString());
                    break;
                case ChoiceSet.YesNoCancel:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 6, "", actionId.ToString());
                    break;
                case ChoiceSet.String:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 1, "", actionId.ToString());
                    break;
                case ChoiceSet.StringCancel:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 1, "", actionId.ToString());
                    break;
                case ChoiceSet.StringOptions:
                    this.moduleInterfaceSOAPClient.userInteractionResult(sessionId, 1, "", actionId.ToString());
                    break;
            }
        }

        #region ModuleRouter Members

        /// <summary>
        /// Gets or sets a flag indicating whether user interactions should be treated as exceptions.
        /// </summary>
        internal bool TreatUserInteractionsAsExceptions
        {
            get
            {
                // UserInteraction reads this for every incoming interaction, so a change affects
                // only interactions that arrive afterwards.
                return treatUserInteractionsAsExceptions;
            }
            set
            {
                treatUserInteractionsAsExceptions = value;
            }
        }

        /// <summary>
        /// Gets the sessionId.
        /// </summary>
        public override string SessionId
        {
            get
            {
                // Null before the first LoginResult and empty after logout; IsSessionEstablished
                // treats both as no session, and callers comparing this value should do the same.
                return sessionId;
            }
        }
        /// <summary>
        /// Gets the ClientWebServiceUri.
        /// </summary>
        internal Uri ClientWebServiceUri
        {
            get
            {
                // Assigned only by Login, before the login call is sent, and kept after logout.
                return clientWebServiceUri;
            }

            private set
            {
                this.clientWebServiceUri = value;
            }
        }

        /// <summary>
        /// Check if any session is established via sessionId.
        /// </summary>
        internal bool IsSessionEstablished
        {
            get
            {
                // Null and empty both mean no session, matching the check at the start of Login.
                return !String.IsNullOrEmpty(this.sessionId);
            }
        }

        /// <summary>
        /// Gets the channel id of this channel.
        /// </summary>
        internal Guid ChannelId
        {
            // Fixed at construction and part of the host's name.
            get { return this.channelId; }
        }        

        /// <summary>
        /// Disposes client port and channel resource.
        /// </summary>
        public override void Dispose()
        {
            // Later calls return here at once; the flag is set only after every step below has
            // run.
            if (this.disposed)
            {
                return;
            }

            // The router leaves the session tracker before its host is disposed, and the base
            // class releases its own resources last.
            SessionTracker.RemoveModuleRouter(this);

            this.host.Dispose();

            base.Dispose();
            this.disposed = true;
        }

          #endregion
    }
}
