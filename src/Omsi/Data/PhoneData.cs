/*
 * Public model of phone data built from what the module reports. It covers supported functions,
 * supported models, firmware versions, the update offer and partial backup options. Every class
 * except PhoneInformation is fixed at construction. PhoneInformation has public setters, so it can
 * be filled in one field at a time. UpdateInformation refers to FirmwareVersion objects, and
 * PhoneInformation combines FunctionSupport, FirmwareVersion, PhoneIdentifier and
 * PartialBackupOption.
 */
namespace Nokia.Omsi.Data
{
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// The functions that a phone or model supports.
    /// </summary>
    public sealed class FunctionSupport
    {
        public FunctionSupport(bool usage, bool backup, bool partialBackup, bool recovery, bool settings, bool selfTest)
        {
            this.UsageSupported = usage;
            this.BackupSupported = backup;
            this.PartialBackupSupported = partialBackup;
            this.RecoverySupported = recovery;
            this.SettingsSupported = settings;
            this.SelfTestSupported = selfTest;
        }

        public bool UsageSupported { get; private set; }

        public bool BackupSupported { get; private set; }

        public bool PartialBackupSupported { get; private set; }

        public bool RecoverySupported { get; private set; }

        public bool SettingsSupported { get; private set; }

        public bool SelfTestSupported { get; private set; }
    }

    /// <summary>
    /// A phone model that the module supports.
    /// </summary>
    public sealed class PhoneModelInformation
    {
        /// <summary>
        /// The FunctionSupport instance and the image array are stored by reference, not copied.
        /// </summary>
        public PhoneModelInformation(string modelName, string connectionHardware, FunctionSupport supportedFunctions, byte[] modelImage)
        {
            this.ModelName = modelName;
            this.ConnectionHardware = connectionHardware;
            this.SupportedFunctions = supportedFunctions;
            this.ModelImage = modelImage;
        }

        public string ModelName { get; private set; }

        public string ConnectionHardware { get; private set; }

        public FunctionSupport SupportedFunctions { get; private set; }

        /// <summary>
        /// These are raw image bytes, whereas PhoneInformation.ModelImage holds a
        /// System.Drawing.Image.
        /// </summary>
        public byte[] ModelImage { get; private set; }
    }

    /// <summary>
    /// A firmware version.
    /// </summary>
    public sealed class FirmwareVersion
    {
        public FirmwareVersion(string firmwareVersionID, string version, string productConfiguration, string description)
        {
            this.FirmwareVersionID = firmwareVersionID;
            this.Version = version;
            this.ProductConfiguration = productConfiguration;
            this.Description = description;
        }

        public string FirmwareVersionID { get; private set; }

        public string Version { get; private set; }

        public string ProductConfiguration { get; private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            // For example, Version "12.0" with FirmwareVersionID "F1" gives "12.0 (F1)".
            return string.Format("{0} ({1})", this.Version, this.FirmwareVersionID);
        }
    }

    /// <summary>
    /// The firmware versions offered for a phone.
    /// </summary>
    public sealed class UpdateInformation
    {
        /// <summary>
        /// DefaultFirmwareVersion is a whole FirmwareVersion object here, while the wire type in
        /// DataTypes carries only a defaultFirmwareVersionID string.
        /// </summary>
        public UpdateInformation(FirmwareVersion[] firmwareVersions, FirmwareVersion defaultFirmwareVersion, bool highLevelUpdateSupported, FirmwareUpdateRecommended firmwareUpdateRecommended)
        {
            this.FirmwareVersions = firmwareVersions;
            this.DefaultFirmwareVersion = defaultFirmwareVersion;
            this.HighLevelUpdateSupported = highLevelUpdateSupported;
            this.FirmwareUpdateRecommended = firmwareUpdateRecommended;
        }

        public FirmwareVersion[] FirmwareVersions { get; private set; }

        public FirmwareVersion DefaultFirmwareVersion { get; private set; }

        public bool HighLevelUpdateSupported { get; private set; }

        /// <summary>
        /// The values match the wire's int field, where 0 means NotRecommended and 1 means
        /// Recommended.
        /// </summary>
        public FirmwareUpdateRecommended FirmwareUpdateRecommended { get; private set; }

        public override string ToString()
        {
            // If FirmwareVersions is null, Select throws ArgumentNullException. An empty array
            // prints "Versions:" followed by nothing, and a null default prints as empty text.
            return string.Format("Versions:{0} Default:{1} Recommended:{2}", string.Join(", ", this.FirmwareVersions.Select(v => v.ToString()).ToArray()), this.DefaultFirmwareVersion, this.FirmwareUpdateRecommended);
        }
    }

    /// <summary>
    /// A part of the user data that can be backed up on its own.
    /// </summary>
    public sealed class PartialBackupOption
    {
        public PartialBackupOption(string optionId, bool isDefault, string description)
        {
            this.OptionId = optionId;
            this.IsDefault = isDefault;
            this.Description = description;
        }

        public string OptionId { get; private set; }

        public bool IsDefault { get; private set; }

        public string Description { get; private set; }
    }

    /// <summary>
    /// The information read from a phone.
    /// </summary>
    public sealed class PhoneInformation
    {
        /// <summary>
        /// These properties have public setters, so any of them may still be null when the object
        /// is read.
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; set; }

        public string HardwareId { get; set; }

        /// <summary>
        /// Unlike PhoneModelInformation.ModelImage, which is a byte array, this holds a decoded
        /// System.Drawing.Image.
        /// </summary>
        public Image ModelImage { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public PhoneIdentifier PhoneId { get; set; }

        public PartialBackupOption[] PartialBackupOptions { get; set; }

        public FunctionSupport SupportedFunctions { get; set; }

        public override string ToString()
        {
            // PhoneId is formatted through PhoneIdentifier.ToString as "IMEI:.. ESN:.. MEID:..". A
            // null PhoneId or a null FirmwareVersion prints as empty text.
            return string.Format("Model:{0} Firmware:{1} Serial:{2} {3}", this.ModelName, this.FirmwareVersion, this.SerialNumber, this.PhoneId);
        }
    }
}
