/*
 * Wire types for the module's SOAP messages. Each one is marked Serializable and carries a
 * SoapType attribute that gives its XML type name and namespace. The public fields are the message
 * elements, so their spelling and case have to match the wire exactly. Several classes share names
 * with the public classes in Nokia.Omsi.Data but keep raw forms. Images are SoapBase64Binary, the
 * update recommendation is an int, and the default firmware is an id string.
 */
namespace Nokia.Omsi.Internal.Messaging.DataTypes
{
    using System;
    using System.Runtime.Remoting.Metadata;
    using System.Runtime.Remoting.Metadata.W3cXsd2001;

    /// <summary>
    /// The session parameters of a login.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "SessionParameters", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class SessionParameters
    {
        public string clientWebServiceURL;
        public string language;
        public string country;
        public bool offlineMode;
        /// <summary>
        /// Inside this namespace, the name resolves to the DataTypes.ProxySettings below, not to
        /// Nokia.Omsi.Data.ProxySettings.
        /// </summary>
        public ProxySettings proxySettings;
    }

    /// <summary>
    /// The proxy settings of a session.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "ProxySettings", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class ProxySettings
    {
        public string address;
        public string autoConfigScript;
        public string password;
        /// <summary>
        /// Here the fields are in alphabetical order, while the public ProxySettings lists Port
        /// last.
        /// </summary>
        public int port;
        public string userName;
    }

    /// <summary>
    /// A connection to a phone.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "DeviceConnection", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class DeviceConnection
    {
        public string deviceConnectionId;
        public bool phoneConnected;
        public string description;
    }

    /// <summary>
    /// The functions that a phone or model supports.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "FunctionSupport", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class FunctionSupport
    {
        public bool usageSupported;
        public bool backupSupported;
        /// <summary>
        /// The lowercase "b" here and the "s" in selftestSupported are wire element names, so
        /// renaming either field to match the public FunctionSupport would change the XML.
        /// </summary>
        public bool partialbackupSupported;
        public bool recoverySupported;
        public bool settingsSupported;
        public bool selftestSupported;
    }

    /// <summary>
    /// A supported phone model.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "PhoneModelInformation", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class PhoneModelInformation
    {
        public string modelName;
        public string connectionHardware;
        public FunctionSupport supportedFunctions;
        /// <summary>
        /// SoapBase64Binary carries the image bytes as base64 text, whereas the public
        /// PhoneModelInformation exposes a byte array.
        /// </summary>
        public SoapBase64Binary modelImage;
    }

    /// <summary>
    /// A firmware version.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "FirmwareVersion", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class FirmwareVersion
    {
        public string firmwareVersionID;
        public string version;
        public string productConfiguration;
        public string description;
    }

    /// <summary>
    /// The firmware versions offered for a phone.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "UpdateInformation", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class UpdateInformation
    {
        public FirmwareVersion[] firmwareVersions;
        /// <summary>
        /// Only the id is sent. To get the public UpdateInformation's DefaultFirmwareVersion
        /// object, this id has to be matched against the entries in firmwareVersions.
        /// </summary>
        public string defaultFirmwareVersionID;
        public bool highLevelUpdateSupported;
        /// <summary>
        /// A plain int on the wire. 0 and 1 line up with FirmwareUpdateRecommended.NotRecommended
        /// and FirmwareUpdateRecommended.Recommended.
        /// </summary>
        public int firmwareUpdateRecommended;
    }

    /// <summary>
    /// Identifies a phone.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "PhoneIdentifier", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class PhoneIdentifier
    {
        /// <summary>
        /// The uppercase names are element names, unlike the lowercase fields elsewhere in this
        /// file.
        /// </summary>
        public string IMEINumber;
        public string ESNNumber;
        public string MEID;
    }

    /// <summary>
    /// A partial backup option.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "PartialBackupOption", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class PartialBackupOption
    {
        public string optionID;
        /// <summary>
        /// The @ lets the C# keyword default serve as a field name, so the element is still named
        /// "default".
        /// </summary>
        public bool @default;
        public string description;
    }

    /// <summary>
    /// The information of a phone.
    /// </summary>
    [Serializable]
    [SoapType(XmlTypeName = "PhoneInformation", XmlTypeNamespace = "urn:http://www.omsi-forum.org/wsdl/2.0/module/")]
    public class PhoneInformation
    {
        public FirmwareVersion firmwareVersion;
        public string hardwareID;
        /// <summary>
        /// Base64 on the wire, while the public PhoneInformation.ModelImage is a
        /// System.Drawing.Image.
        /// </summary>
        public SoapBase64Binary modelImage;
        public string modelName;
        public string serialNumber;
        public PhoneIdentifier phoneID;
        public PartialBackupOption[] partialBackupOptions;
        public FunctionSupport supportedFunctions;
    }
}
