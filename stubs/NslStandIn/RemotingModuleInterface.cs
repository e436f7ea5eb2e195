// Stand-in for the NSL module service and the phones it drives (the real NSL and phones can't be
// had here). Mono's SOAP remoting wants the server class to carry the full name of the library's
// client proxy class, hence this namespace and name.
namespace Nokia.Omsi.Internal.Messaging.Module.v20.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Metadata.W3cXsd2001;
    using System.Runtime.Remoting.Services;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using Nokia.Omsi.Internal.Messaging.DataTypes;

    /// <summary>
    /// The module interface: answers each call by calling back the library's ClientInterfaceSOAP
    /// at the session's callback URL, from another thread, with results computed from the phones.
    /// </summary>
    public class RemotingModuleInterface : MarshalByRefObject
    {
        private const int NotLoggedIn = 1, UnknownConnection = 2, NotConnected = 3, InvalidArgument = 4, Cancelled = 5, NoAnswer = 6;
        private static readonly Type ClientType = Type.GetType("Nokia.Omsi.Internal.Messaging.Module.v20.Server.ClientInterfaceSOAP, Nokia.Omsi.Framework.v20", true);
        private readonly XElement phones;
        private readonly string folder;
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly HashSet<string> loggedIn = new HashSet<string>();
        private readonly Dictionary<string, XElement[]> backups = new Dictionary<string, XElement[]>();
        private readonly Dictionary<string, Answer> answers = new Dictionary<string, Answer>();

        internal RemotingModuleInterface(string phonesFile)
        {
            this.phones = XDocument.Load(phonesFile).Root;
            this.folder = Path.GetDirectoryName(Path.GetFullPath(phonesFile));
            foreach (Type type in typeof(SessionParameters).Assembly.GetTypes().Where(type => type.Namespace == typeof(SessionParameters).Namespace))
            {
                SoapServices.PreLoad(type);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void login(string userName, string password, SessionParameters sessionParameters, string actionID)
        {
            this.Start(sessionParameters.clientWebServiceURL, actionID, url =>
            {
                if (string.IsNullOrEmpty(userName))
                {
                    throw new ActionFailed(InvalidArgument, "The user name is empty.");
                }

                string sessionId = Guid.NewGuid().ToString();
                lock (this.sessions)
                {
                    this.sessions[sessionId] = url;
                    this.loggedIn.Add(sessionId);
                }

                Send(url, "progressReport", actionID, 1, "Logging in (" + sessionParameters.language + "-" + sessionParameters.country + ")", 100, 100);
                Send(url, "loginResult", actionID, sessionId);
            });
        }

        public void logout(string sessionID, string actionID)
        {
            this.Run(sessionID, actionID, url =>
            {
                this.Forget(sessionID);
                Send(url, "logoutResult", actionID);
            });
        }

        public void shutDownModule(string sessionID, string actionID)
        {
            this.Forget(sessionID);
        }

        public void getAllPhoneModels(string sessionID, string actionID)
        {
            this.Run(sessionID, actionID, url => Send(url, "getAllPhoneModelsResult", actionID, this.phones.Elements("model").Select(model =>
            {
                byte[] image = this.Image(model);
                return new PhoneModelInformation
                {
                    modelName = Text(model, "name"),
                    connectionHardware = Text(model, "connectionHardware"),
                    supportedFunctions = Functions(model),
                    modelImage = image == null ? null : new SoapBase64Binary(image)
                };
            }).ToArray()));
        }

        public void getAllConnections(string sessionID, string actionID)
        {
            this.Run(sessionID, actionID, url => Send(url, "getAllConnectionsResult", actionID, this.phones.Elements("phone").Select(Connection).ToArray()));
        }

        public void getPhoneInfo(string sessionID, string deviceConnectionID, string actionID, bool includeUpdateInformation)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                XElement model = this.Model(Text(phone, "model"));
                byte[] image = this.Image(model);
                PhoneInformation information = new PhoneInformation
                {
                    firmwareVersion = Firmware(model, Text(phone, "firmware")),
                    hardwareID = Text(phone, "hardwareId"),
                    modelImage = image == null ? null : new SoapBase64Binary(image),
                    modelName = Text(model, "name"),
                    serialNumber = Text(phone, "serial"),
                    phoneID = new PhoneIdentifier { IMEINumber = Text(phone, "imei"), ESNNumber = Text(phone, "esn"), MEID = Text(phone, "meid") },
                    partialBackupOptions = phone.Elements("backupOption").Select(option => new PartialBackupOption { optionID = Text(option, "id"), @default = (bool)option.Attribute("default"), description = Text(option, "description") }).ToArray(),
                    supportedFunctions = Functions(model)
                };
                UpdateInformation update = includeUpdateInformation && model.Elements("firmware").Any() ? Update(model, information.firmwareVersion) : null;
                Send(url, "getPhoneInfoResult", actionID, information, update, update != null);
            });
        }

        public void getUsageInfo(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                Send(url, "getUsageInfoResult", actionID, (int)phone.Attribute("talkTime"), (int)phone.Attribute("operationTime"));
            });
        }

        public void getRecoveryUpdateInformation(string sessionID, string deviceConnectionID, string modelName, string actionID)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                XElement model = this.Model(string.IsNullOrEmpty(modelName) ? Text(phone, "model") : modelName);
                Send(url, "getRecoveryUpdateInformationResult", actionID, Update(model, Firmware(model, Text(phone, "firmware"))));
            });
        }

        public void phoneSelfTest(string deviceConnectionID, string sessionID, string actionID)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement[] items = this.Phone(deviceConnectionID).Elements("selfTest").ToArray();
                for (int i = 0; i < items.Length; i++)
                {
                    Send(url, "progressReport", actionID, i + 1, "Testing " + Text(items[i], "name"), 100, (i + 1) * 100 / items.Length);
                }

                XElement result = new XElement("selfTest", items.Select(item => new XElement("item", new XAttribute("name", Text(item, "name")), new XAttribute("result", (bool)item.Attribute("passed") ? "passed" : "failed"))));
                Send(url, "phoneSelfTestResult", actionID, items.Count(item => !(bool)item.Attribute("passed")), new SoapBase64Binary(Encoding.UTF8.GetBytes(result.ToString())));
            });
        }

        public void getSupportedSettings(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, bool includeDefaultSettings)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement[] settings = this.Phone(deviceConnectionID).Elements("setting").ToArray();
                byte[] values = includeDefaultSettings ? SettingsXml(settings, true) : new byte[0];
                Send(url, "getSupportedSettingsResult", actionID, new SoapBase64Binary(SettingsXml(settings, false)), new SoapBase64Binary(values));
            });
        }

        public void getSettings(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, string[] settingCategories)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement[] settings = this.Phone(deviceConnectionID).Elements("setting").ToArray();
                string unknown = settingCategories.FirstOrDefault(category => !settings.Any(setting => Text(setting, "category") == category));
                if (unknown != null)
                {
                    throw new ActionFailed(InvalidArgument, "Unknown setting category: " + unknown);
                }

                Send(url, "getSettingsResult", actionID, new SoapBase64Binary(SettingsXml(settings.Where(setting => settingCategories.Contains(Text(setting, "category"))), true)));
            });
        }

        public void setSettings(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, SoapBase64Binary settings)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                var values = XElement.Parse(Encoding.UTF8.GetString(settings.Value)).Elements("category")
                    .SelectMany(category => category.Elements("setting").Select(value => new { Setting = Setting(phone, Text(category, "name"), Text(value, "name")), Value = Text(value, "value") }))
                    .ToArray();
                if (values.Any(value => value.Setting == null))
                {
                    throw new ActionFailed(InvalidArgument, "The phone has no such setting.");
                }

                lock (this.phones)
                {
                    foreach (var value in values)
                    {
                        value.Setting.SetAttributeValue("value", value.Value);
                    }
                }

                Send(url, "setSettingsResult", actionID);
            });
        }

        public void backupUserData(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, bool fullBackup, string[] partialBackupOptions)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                string[] options = fullBackup ? new string[0] : partialBackupOptions ?? new string[0];
                string[] failed = options.Where(option => !phone.Elements("backupOption").Any(known => Text(known, "id") == option)).ToArray();
                string backupId = Guid.NewGuid().ToString();
                Send(url, "progressReport", actionID, 1, "Backing up user data", 100, 100);
                lock (this.phones)
                {
                    this.backups[backupId] = phone.Elements("setting").Where(setting => fullBackup || options.Contains(Text(setting, "category"))).Select(setting => new XElement(setting)).ToArray();
                }

                Send(url, "backUpUserDataResult", actionID, failed, backupId);
            });
        }

        public void restoreUserData(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, string backupID, int keepBackup)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                XElement[] backup;
                lock (this.phones)
                {
                    if (!this.backups.TryGetValue(backupID ?? string.Empty, out backup))
                    {
                        throw new ActionFailed(InvalidArgument, "Unknown backup: " + backupID);
                    }
                }

                this.Ask(url, actionID, 0, "Restore user data", "Keep the phone connected until the restore is complete.");
                Send(url, "progressReport", actionID, 1, "Restoring user data", 100, 100);
                List<string> failed = new List<string>();
                lock (this.phones)
                {
                    foreach (XElement saved in backup)
                    {
                        XElement setting = Setting(phone, Text(saved, "category"), Text(saved, "name"));
                        if (setting == null)
                        {
                            failed.Add(Text(saved, "category") + "/" + Text(saved, "name"));
                        }
                        else
                        {
                            setting.SetAttributeValue("value", Text(saved, "value"));
                        }
                    }

                    if (keepBackup == 0)
                    {
                        this.backups.Remove(backupID);
                    }
                }

                Send(url, "restoreUserDataResult", actionID, failed.ToArray());
            });
        }

        public void updatePhone(string sessionID, string deviceConnectionID, PhoneIdentifier phoneID, string actionID, string modelName, bool ignorePhone, int updateFirmware, bool refurbish, string firmwareVersionID, string backupID)
        {
            this.Run(sessionID, actionID, url =>
            {
                XElement phone = this.Phone(deviceConnectionID);
                XElement model = this.Model(ignorePhone ? modelName : Text(phone, "model"));
                XElement firmware = model.Elements("firmware").FirstOrDefault(offered => Text(offered, "id") == firmwareVersionID);
                if (firmware == null)
                {
                    throw new ActionFailed(InvalidArgument, "Firmware " + firmwareVersionID + " is not offered for " + Text(model, "name") + ".");
                }

                if (this.Ask(url, actionID, 1, refurbish ? "Refurbish phone" : "Update phone", "The phone software will be changed to " + Text(firmware, "version") + ". Continue?") != 0)
                {
                    throw new ActionFailed(Cancelled, "The update was cancelled.");
                }

                string[] steps = refurbish ? new[] { "Downloading firmware", "Flashing firmware", "Restoring factory settings" } : new[] { "Downloading firmware", "Flashing firmware" };
                for (int i = 0; i < steps.Length; i++)
                {
                    Send(url, "progressReport", actionID, i + 1, steps[i], 100, (i + 1) * 100 / steps.Length);
                }

                lock (this.phones)
                {
                    phone.SetAttributeValue("firmware", firmwareVersionID);
                    phone.SetAttributeValue("model", Text(model, "name"));
                    if (refurbish)
                    {
                        foreach (XElement setting in phone.Elements("setting"))
                        {
                            setting.SetAttributeValue("value", Text(setting, "default"));
                        }
                    }
                }

                Send(url, "updatePhoneResult", actionID);
            });
        }

        public void userInteractionResult(string sessionID, int choiceID, string textResult, string actionID)
        {
            this.GetSessionUrl(sessionID);
            lock (this.answers)
            {
                Answer answer;
                if (this.answers.TryGetValue(actionID, out answer))
                {
                    answer.ChoiceId = choiceID;
                    answer.Given.Set();
                }
            }
        }

        /// <summary>
        /// Plugs the phone of the connection in or out and sends phoneConnected to every session.
        /// </summary>
        internal bool SetConnected(string connectionId, bool connected)
        {
            XElement phone = this.phones.Elements("phone").FirstOrDefault(known => Text(known, "connectionId") == connectionId);
            if (phone == null)
            {
                return false;
            }

            lock (this.phones)
            {
                phone.SetAttributeValue("connected", connected);
            }

            lock (this.sessions)
            {
                foreach (string sessionId in this.loggedIn)
                {
                    this.Start(this.sessions[sessionId], null, url => Send(url, "phoneConnected", sessionId, Connection(phone)));
                }
            }

            return true;
        }

        private static string Text(XElement element, string attribute)
        {
            return (string)element.Attribute(attribute) ?? string.Empty;
        }

        private static DeviceConnection Connection(XElement phone)
        {
            return new DeviceConnection { deviceConnectionId = Text(phone, "connectionId"), phoneConnected = (bool)phone.Attribute("connected"), description = Text(phone, "description") };
        }

        private static FunctionSupport Functions(XElement model)
        {
            Func<string, bool> supported = name => (bool?)model.Attribute(name) ?? false;
            return new FunctionSupport
            {
                usageSupported = supported("usage"),
                backupSupported = supported("backup"),
                partialbackupSupported = supported("partialBackup"),
                recoverySupported = supported("recovery"),
                settingsSupported = supported("settings"),
                selftestSupported = supported("selfTest")
            };
        }

        private static FirmwareVersion Firmware(XElement model, string firmwareId)
        {
            XElement firmware = model.Elements("firmware").FirstOrDefault(offered => Text(offered, "id") == firmwareId);
            return firmware == null
                ? new FirmwareVersion { firmwareVersionID = firmwareId, version = firmwareId, productConfiguration = string.Empty, description = string.Empty }
                : new FirmwareVersion { firmwareVersionID = firmwareId, version = Text(firmware, "version"), productConfiguration = Text(firmware, "productConfiguration"), description = Text(firmware, "description") };
        }

        /// <summary>
        /// The firmware offered for the model; an update is recommended when the current version is older than the default.
        /// </summary>
        private static UpdateInformation Update(XElement model, FirmwareVersion current)
        {
            FirmwareVersion[] offered = model.Elements("firmware").Select(firmware => Firmware(model, Text(firmware, "id"))).ToArray();
            FirmwareVersion preferred = offered.FirstOrDefault(firmware => firmware.firmwareVersionID == Text(model, "defaultFirmware"));
            Version currentVersion;
            bool older = preferred != null && Version.TryParse(current.version, out currentVersion) && currentVersion < Version.Parse(preferred.version);
            return new UpdateInformation
            {
                firmwareVersions = offered,
                defaultFirmwareVersionID = preferred == null ? null : preferred.firmwareVersionID,
                highLevelUpdateSupported = true,
                firmwareUpdateRecommended = older ? 1 : 0
            };
        }

        private static XElement Setting(XElement phone, string category, string name)
        {
            return phone.Elements("setting").FirstOrDefault(setting => Text(setting, "category") == category && Text(setting, "name") == name);
        }

        /// <summary>
        /// The settings as XML: categories holding setting names, and their values when asked.
        /// </summary>
        private static byte[] SettingsXml(IEnumerable<XElement> settings, bool withValues)
        {
            XElement xml = new XElement("settings", settings.GroupBy(setting => Text(setting, "category")).Select(category => new XElement(
                "category",
                new XAttribute("name", category.Key),
                category.Select(setting => new XElement("setting", new XAttribute("name", Text(setting, "name")), withValues ? new XAttribute("value", Text(setting, "value")) : null)))));
            return Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Calls the library's ClientInterfaceSOAP at the URL.
        /// </summary>
        private static void Send(string url, string method, params object[] args)
        {
            object client = Activator.GetObject(ClientType, url);
            try
            {
                ClientType.GetMethod(method).Invoke(client, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private byte[] Image(XElement model)
        {
            string image = (string)model.Attribute("image");
            return image == null ? null : File.ReadAllBytes(Path.Combine(this.folder, image));
        }

        private XElement Model(string name)
        {
            XElement model = this.phones.Elements("model").FirstOrDefault(known => Text(known, "name") == name);
            if (model == null)
            {
                throw new ActionFailed(InvalidArgument, "Unknown model: " + name);
            }

            return model;
        }

        private XElement Phone(string connectionId)
        {
            XElement phone = this.phones.Elements("phone").FirstOrDefault(known => Text(known, "connectionId") == connectionId);
            if (phone == null)
            {
                throw new ActionFailed(UnknownConnection, "Unknown connection: " + connectionId);
            }

            if (!(bool)phone.Attribute("connected"))
            {
                throw new ActionFailed(NotConnected, "No phone is connected at " + connectionId + ".");
            }

            return phone;
        }

        /// <summary>
        /// Asks the user through the client and waits for the answer; returns the choice.
        /// </summary>
        private int Ask(string url, string actionId, int choiceSet, string title, string message)
        {
            Answer answer = new Answer();
            lock (this.answers)
            {
                this.answers[actionId] = answer;
            }

            try
            {
                Send(url, "userInteraction", actionId, 1, 0, title, message, new string[0], choiceSet);
                if (!answer.Given.WaitOne(TimeSpan.FromMinutes(5)))
                {
                    throw new ActionFailed(NoAnswer, "The user interaction was not answered.");
                }

                return answer.ChoiceId;
            }
            finally
            {
                lock (this.answers)
                {
                    this.answers.Remove(actionId);
                }
            }
        }

        private void Forget(string sessionId)
        {
            lock (this.sessions)
            {
                this.loggedIn.Remove(sessionId);
            }
        }

        private string GetSessionUrl(string sessionId)
        {
            lock (this.sessions)
            {
                string url;
                if (sessionId == null || !this.sessions.TryGetValue(sessionId, out url))
                {
                    // Without a session there is no callback URL to send actionFailed to.
                    throw new RemotingException("Unknown session: " + sessionId);
                }

                return url;
            }
        }

        private void Run(string sessionId, string actionId, Action<string> work)
        {
            bool active;
            lock (this.sessions)
            {
                active = this.loggedIn.Contains(sessionId ?? string.Empty);
            }

            this.Start(this.GetSessionUrl(sessionId), actionId, active ? work : url => { throw new ActionFailed(NotLoggedIn, "The session has logged out."); });
        }

        /// <summary>
        /// Does the work on another thread; a failure it throws is sent as actionFailed.
        /// </summary>
        private void Start(string url, string actionId, Action<string> work)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    try
                    {
                        work(url);
                    }
                    catch (ActionFailed failure)
                    {
                        Send(url, "actionFailed", actionId, failure.ResultCode, failure.Message);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Callback to {0} failed: {1}", url, e.Message);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private sealed class Answer
        {
            internal readonly ManualResetEvent Given = new ManualResetEvent(false);
            internal int ChoiceId;
        }
    }
}
