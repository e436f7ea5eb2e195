namespace Nokia.Omsi.Internal.Messaging.Module.v20.Client
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Metadata;
    using System.Runtime.Remoting.Metadata.W3cXsd2001;
    using System.Runtime.Remoting.Services;
    using Nokia.Omsi.Internal.Messaging.DataTypes;
    
    /// <summary>
    /// The remoting module interface.
    /// </summary>
    [ComVisible(true)]
    [SoapType(XmlElementName = "ModuleInterfaceSOAP", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", XmlTypeName = "ModuleInterfaceSOAP", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    internal class RemotingModuleInterface : RemotingClientProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemotingModuleInterface"/> class.
        /// </summary>
        /// <param name="Url">
        /// The URL of the XML Web service.
        /// </param>
        public RemotingModuleInterface(string Url)
        {
            // The namespaces in the class and method attributes, together with the method names,
            // make up the SOAP messages. Renaming a method or changing a namespace therefore
            // changes what the service receives and which response element is expected.
            this.ConfigureProxy(this.GetType(), Url);
            // Every method below casts _tp back to this class and calls the same method on it.
            // Because _tp is a transparent proxy, that call goes out as a SOAP request to Url, and
            // out parameters such as the property value in NslGetProperty are filled from the
            // reply. If _tp ever held this instance, each method would call itself without end.
            // Activator.GetObject builds the proxy without contacting the service, so a wrong Url
            // surfaces only at the first call.
            this._tp = this._tp ?? Activator.GetObject(this.GetType(), Url);
            // PreLoad registers the XML names these data types declare in their SOAP attributes,
            // so the formatter can map incoming XML to them. A data type newly used in a request
            // or reply needs its own line here.
            SoapServices.PreLoad(typeof(PhoneIdentifier));
            SoapServices.PreLoad(typeof(PhoneInformation));
            SoapServices.PreLoad(typeof(DeviceConnection));
            SoapServices.PreLoad(typeof(PhoneModelInformation));
            SoapServices.PreLoad(typeof(FunctionSupport));
            SoapServices.PreLoad(typeof(SessionParameters));
            SoapServices.PreLoad(typeof(ProxySettings));
            SoapServices.PreLoad(typeof(FirmwareVersion));
            SoapServices.PreLoad(typeof(UpdateInformation));
            SoapServices.PreLoad(typeof(PartialBackupOption));
        }

        /// <summary>
        /// Gets RemotingReference.
        /// </summary>
        public object RemotingReference
        {
            get
            {
                // This returns the proxy, not this wrapper, so calls made on it go straight to the
                // service.
                return this._tp;
            }
        }

        /// <summary>
        /// Login.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <param name="sessionParameters">Session parameters.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "loginResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void login(string userName, string password, SessionParameters sessionParameters, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).login(userName, password, sessionParameters, actionID);
        }

        /// <summary>
        /// Logout.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "logoutResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void logout(string sessionID, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).logout(sessionID, actionID);
        }

        /// <summary>
        /// Gets all phone models.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getAllPhoneModelsResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getAllPhoneModels(string sessionID, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).getAllPhoneModels(sessionID, actionID);
        }

        /// <summary>
        /// Gets all connections.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getAllConnectionsResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getAllConnections(string sessionID, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).getAllConnections(sessionID, actionID);
        }

        /// <summary>
        /// Gets the phone info.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="includeUpdateInformation">Include update information.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getPhoneInfoResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getPhoneInfo(string sessionID, string deviceConnectionID, string actionID, bool includeUpdateInformation)
        {
            ((RemotingModuleInterface)(this._tp)).getPhoneInfo(sessionID, deviceConnectionID, actionID, includeUpdateInformation);
        }

        /// <summary>
        /// Gets the usage info.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getUsageInfoResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getUsageInfo(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).getUsageInfo(sessionID, deviceConnectionID, phoneID, actionID);
        }

        /// <summary>
        /// Gets the recovery firmware info.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="modelName">Model name.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getRecoveryUpdateInformationResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getRecoveryUpdateInformation(string sessionID, string deviceConnectionID, string modelName, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).getRecoveryUpdateInformation(sessionID, deviceConnectionID, modelName, actionID);
        }

        /// <summary>
        /// Phone self test.
        /// </summary>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "phoneSelfTestResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void phoneSelfTest(string deviceConnectionID, string sessionID, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).phoneSelfTest(deviceConnectionID, sessionID, actionID);
        }

        /// <summary>
        /// Backup user data.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="fullBackup">True if full backup.</param>
        /// <param name="partialBackupOptions">Partial backup options.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "backupUserDataResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void backupUserData(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, bool fullBackup, string[] partialBackupOptions)
        {
            ((RemotingModuleInterface)(this._tp)).backupUserData(sessionID, deviceConnectionID, phoneID, actionID, fullBackup, partialBackupOptions);
        }

        /// <summary>
        /// Restore user data.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="backupID">Backup ID.</param>
        /// <param name="keepBackup">Keep backup option.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "restoreUserDataResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void restoreUserData(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, string backupID, int keepBackup)
        {
            ((RemotingModuleInterface)(this._tp)).restoreUserData(sessionID, deviceConnectionID, phoneID, actionID, backupID, keepBackup);
        }

        /// <summary>
        /// Update phone.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="modelName">Model name.</param>
        /// <param name="ignorePhone">Ignore device check.</param>
        /// <param name="updateFirmware">Update firmware.</param>
        /// <param name="refurbish">Refurbish.</param>
        /// <param name="firmwareVersionID">Firmware file name or path.</param>
        /// <param name="backupID">Backup ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "updatePhoneResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void updatePhone(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, string modelName, bool ignorePhone, int updateFirmware, bool refurbish, string firmwareVersionID, string backupID)
        {
            ((RemotingModuleInterface)(this._tp)).updatePhone(sessionID, deviceConnectionID, phoneID, actionID, modelName, ignorePhone, updateFirmware, refurbish, firmwareVersionID, backupID);
        }

        /// <summary>
        /// Gets supported settings.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="includeDefaultSettings">True if to include default settings.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getSupportedSettingsResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getSupportedSettings(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, bool includeDefaultSettings)
        {
            ((RemotingModuleInterface)(this._tp)).getSupportedSettings(sessionID, deviceConnectionID, phoneID, actionID, includeDefaultSettings);
        }

        /// <summary>
        /// Gets current settings.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="settingCategories">Phone settings categories.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "getSettingsResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void getSettings(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, string[] settingCategories)
        {
            ((RemotingModuleInterface)(this._tp)).getSettings(sessionID, deviceConnectionID, phoneID, actionID, settingCategories);
        }

        /// <summary>
        /// Sets phone settings.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="deviceConnectionID">Device connection ID.</param>
        /// <param name="phoneID">Phone ID.</param>
        /// <param name="actionID">Action ID.</param>
        /// <param name="settings">Phone settings.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "setSettingsResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void setSettings(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, SoapBase64Binary settings)
        {
            ((RemotingModuleInterface)(this._tp)).setSettings(sessionID, deviceConnectionID, phoneID, actionID, settings);
        }

        /// <summary>
        /// User interaction result.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="choiceID">Choice ID.</param>
        /// <param name="textResult">Text result.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "userInteractionResultResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void userInteractionResult(string sessionID, int choiceID, string textResult, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).userInteractionResult(sessionID, choiceID, textResult, actionID);
        }

        /// <summary>
        /// Shut down module.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="actionID">Action ID.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "shutDownModuleResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void shutDownModule(string sessionID, string actionID)
        {
            ((RemotingModuleInterface)(this._tp)).shutDownModule(sessionID, actionID);
        }

        /// <summary>
        /// Sets NSL property.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="propertyValue">Property value.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "NslSetPropertyResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void NslSetProperty(string sessionID, string propertyName, string propertyValue)
        {
            ((RemotingModuleInterface)(this._tp)).NslSetProperty(sessionID, propertyName, propertyValue);
        }

        /// <summary>
        /// Gets NSL property.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="propertyValue">Property value.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "NslGetPropertyResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void NslGetProperty(string sessionID, string propertyName, out string propertyValue)
        {
            ((RemotingModuleInterface)(this._tp)).NslGetProperty(sessionID, propertyName, out propertyValue);
        }

        /// <summary>
        /// Gets product property.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="connectionID">Connection ID.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="propertyValue">Property value.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "NslGetProductPropertyResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void NslGetProductProperty(string sessionID, string connectionID, string propertyName, out string propertyValue)
        {
            ((RemotingModuleInterface)(this._tp)).NslGetProductProperty(sessionID, connectionID, propertyName, out propertyValue);
        }

        /// <summary>
        /// Sets product property.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="connectionID">Connection ID.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="propertyValue">Property value.</param>
        [SoapMethod(SoapAction = "", ResponseXmlElementName = "NslSetProductPropertyResponse", XmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/", ResponseXmlNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
        public void NslSetProductProperty(string sessionID, string connectionID, string propertyName, string propertyValue)
        {
            ((RemotingModuleInterface)(this._tp)).NslSetProductProperty(sessionID, connectionID, propertyName, propertyValue);
        }
    }
}
