/*
 * Receives the client-side SOAP callbacks of the version 2.0 interface and hands each one to the
 * ModuleMessageRouter that SessionTracker holds for it. Every method except phoneConnected parses
 * its actionID string into a Guid, looks the router up by that Guid, and forwards the remaining
 * arguments unchanged, except that SoapBase64Binary payloads are unwrapped to byte arrays.
 * phoneConnected is keyed by the session ID string instead, and runs its forwarding on a new
 * thread so the SOAP call returns at once. The class keeps no fields, so all routing state lives
 * in SessionTracker. A callback can only be delivered once that tracker can resolve its ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Metadata;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Threading;
using Nokia.Omsi.Module.v20;

namespace Nokia.Omsi.Internal.Messaging.Module.v20.Server
{
    /// <summary>
    /// The SoapType namespaces and element names set the XML the SOAP formatter expects on the
    /// wire. Deriving from MarshalByRefObject makes remoting callers reach this instance by
    /// reference, so the handlers run in this process.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
        XmlElementName = "ClientInterfaceSOAP", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
        XmlTypeName = "ClientInterfaceSOAP")]
    [ComVisible(true)]
    internal class ClientInterfaceSOAP : MarshalByRefObject
    {
        #region Public Methods

        /// <summary>
        /// Worker body for phoneConnected. It uses the string overload of GetModuleRouter because
        /// this notification carries a session ID rather than an action ID. Exceptions raised here
        /// stay on the worker thread and never reach the SOAP sender.
        /// </summary>
        private void RunPhoneConnectedThread(string sessionID,
            Internal.Messaging.DataTypes.DeviceConnection connection)
        {
            // If the lookup yields an object that is not a ModuleMessageRouter, the cast throws
            // InvalidCastException. If it yields null, the next line throws
            // NullReferenceException.
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(sessionID);
            moduleRouter.PhoneConnected(connection);
        }
        /// <summary>
        /// Receives progress reports from the specific action
        /// </summary>
        /// <param name="actionID">Action ID</param>
        /// <param name="activityCode">Code number of the current activity step</param>
        /// <param name="activityName">Description of the current activity step</param>
        /// <param name="activityProgress">Progress of the current activity step</param>
        /// <param name="totalActionProgress">The total progress of the action</param>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "progressReportResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void progressReport(String actionID,
            Int32 activityCode,
            String activityName,
            Int32 activityProgress,
            Int32 totalActionProgress)
        {
            // new Guid throws ArgumentNullException for a null actionID and FormatException for
            // text that is not a GUID. Either exception goes back to the SOAP sender before any
            // router is touched.
            Guid id = new Guid(actionID);
            // Routers are keyed by the Guid that the Begin methods created. A callback for an
            // action whose Guid the tracker cannot resolve fails here or on the next line.
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            // All four progress values are passed through untouched. This class applies no range
            // checks, for example on percentages.
            moduleRouter.ProgressReport(id, activityCode, activityName, activityProgress, totalActionProgress);
        }

        /// <summary>
        /// Receives Phone Connected reports from the specific phone
        /// </summary>
        /// <param name="sessionID">SessionID</param>
        /// <param name="connection">The connection of the action</param>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "phoneConnectedResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void phoneConnected(String sessionID, Internal.Messaging.DataTypes.DeviceConnection connection)
        {
            // The anonymous delegate captures sessionID and connection, so the new thread sees
            // exactly the values this call received.
            ThreadStart del = delegate()
            {
                RunPhoneConnectedThread(sessionID, connection);
            };
            // Thread defaults to a foreground thread. The SOAP response returns before
            // PhoneConnected runs, and nothing here waits for or observes the thread's outcome.
            new Thread(del).Start();
        }


        /// <summary>
        /// Asks confirmation about phone interaction from the client.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "userInteractionResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void userInteraction(String actionID,
            Int32 dialogCode,
            Int32 dialogType,
            String dialogTitle,
            String dialogMessage,
            String[] texts,
            Int32 choiceSet)
        {
            // Dialog fields and the texts array go through as received. A null texts array is
            // handed on as null.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.UserInteraction(id, dialogCode, dialogType, dialogTitle, dialogMessage, texts, choiceSet);
        }

        /// <summary>
        /// Notification about login.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "loginResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void loginResult(String actionID, String sessionID)
        {
            // The sessionID returned by the login is forwarded as a plain string. Lookup still
            // uses the actionID, so the router must already be tracked under the login action's
            // Guid.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.LoginResult(id, sessionID);
        }

        /// <summary>
        /// Notification about logout.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "logoutResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void logoutResult(String actionID)
        {
            // Same lookup as the other result handlers. Logout carries no payload beyond its
            // action ID.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.LogoutResult(id);
        }

        /// <summary>
        /// Notification about phone models.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getAllPhoneModelsResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getAllPhoneModelsResult(String actionID,
            Internal.Messaging.DataTypes.PhoneModelInformation[] result)
        {
            // The phone model array is forwarded as received, so it may be empty or null depending
            // on what the sender serialized.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.GetAllPhoneModelsResult(id, result);
        }


        /// <summary>
        /// Notification about connections.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getAllConnectionsResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getAllConnectionsResult(String actionID,
            Internal.Messaging.DataTypes.DeviceConnection[] connections)
        {
            // The SOAP method is getAllConnectionsResult but it forwards to GetAllConnectionResult
            // on the router. Both carry the same connections array.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.GetAllConnectionResult(id, connections);
        }

        /// <summary>
        /// Notification about phone info.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getPhoneInfoResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getPhoneInfoResult(String actionID,
            Internal.Messaging.DataTypes.PhoneInformation phoneInformation,
            Internal.Messaging.DataTypes.UpdateInformation updateInformation,
            Boolean updateInformationIncluded)
        {
            // updateInformationIncluded is forwarded beside updateInformation without being
            // checked here. Whether updateInformation holds data is left to the router.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.GetPhoneInfoResult(id, phoneInformation, updateInformation, updateInformationIncluded);
        }


        /// <summary>
        /// Notification about usage info.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getUsageInfoResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getUsageInfoResult(String actionID, Int32 talkTime, Int32 operationTime)
        {
            // talkTime and operationTime are forwarded as raw integers with no unit conversion.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.GetUsageInfoResult(id, talkTime, operationTime);
        }

        /// <summary>
        /// Notification about update status.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getRecoveryUpdateInformationResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getRecoveryUpdateInformationResult(String actionID,
            Internal.Messaging.DataTypes.UpdateInformation updateInformation)
        {
            // Forwards the recovery update information object for the action as received.
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.GetRecoveryUpdateInformationResult(id, updateInformation);
        }

        /// <summary>
        /// Handles the self-test result: an integer result code plus the full result as base64
        /// binary.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "phoneSelfTestResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void phoneSelfTestResult(String actionID, Int32 testResult, SoapBase64Binary fullResult)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            // fullResult.Value is the decoded byte array. A null fullResult makes this line throw
            // NullReferenceException after the router lookup has already succeeded.
            moduleRouter.PhoneSelfTestResult(id, testResult, fullResult.Value);
        }

        /// <summary>
        /// Backup completion notice. It carries the names of the settings that failed and the
        /// identifier of the stored backup.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "backUpUserDataResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void backUpUserDataResult(String actionID, String[] failedSettings, String backupID)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            // failedSettings and backupID are forwarded as received. An empty array is handed on
            // unchanged.
            moduleRouter.BackupUserDataResult(id, failedSettings, backupID);
        }

        /// <summary>
        /// Restore completion notice. It carries only the list of settings that could not be
        /// restored.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "restoreUserDataResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void restoreUserDataResult(String actionID, String[] failedSettings)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            // The router receives the failedSettings array exactly as deserialized.
            moduleRouter.RestoreUserDataResult(id, failedSettings);
        }

        /// <summary>
        /// Update completion notice. It carries no data beyond the action ID.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "updatePhoneResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void updatePhoneResult(String actionID)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.UpdatePhoneResult(id);
        }

        /// <summary>
        /// Answers a supported-settings request. It carries two base64 blobs, the definition and
        /// the defaults.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getSupportedSettingsResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getSupportedSettingsResult(String actionID,
            SoapBase64Binary settingsDefinition,
            SoapBase64Binary defaultSettings)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            // Both blobs are unwrapped with .Value. If either wrapper is null this line throws, so
            // a sender that omits defaultSettings must still send an empty wrapper.
            moduleRouter.GetSupportedSettingsResult(id, settingsDefinition.Value, defaultSettings.Value);
        }

        /// <summary>
        /// Answers a get-settings request with the settings values as one base64 blob.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "getSettingsResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void getSettingsResult(String actionID, SoapBase64Binary settingsValues)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.GetSettingsResult(id, settingsValues.Value);
        }

        /// <summary>
        /// Set-settings completion notice. It has no payload, matching Settings.EndSetSettings,
        /// which returns nothing.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "setSettingsResultResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void setSettingsResult(String actionID)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            moduleRouter.SetSettingsResult(id);
        }

        /// <summary>
        /// Failure notice that can arrive for any action type. The result code and description are
        /// forwarded as received.
        /// </summary>
        [SoapMethod(SoapAction = "",
            ResponseXmlElementName = "actionFailedResponse",
            ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/",
            XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/client/")]
        public void actionFailed(String actionID, Int32 resultCode, String description)
        {
            Guid id = new Guid(actionID);
            ModuleMessageRouter moduleRouter = (ModuleMessageRouter)SessionTracker.GetModuleRouter(id);
            // The router resolves the failure against whichever pending action owns this Guid.
            moduleRouter.ActionFailed(id, resultCode, description);
        }

        #endregion
    }
}
