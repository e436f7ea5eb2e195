namespace Nokia.Omsi.Data
{
    /// <summary>
    /// The result of reading a phone's information.
    /// </summary>
    public sealed class PhoneInformationResult
    {
        public PhoneInformationResult(PhoneInformation phoneInformation, UpdateInformation updateInformation)
        {
            this.PhoneInformation = phoneInformation;
            this.UpdateInformation = updateInformation;
        }

        public PhoneInformation PhoneInformation { get; private set; }

        public UpdateInformation UpdateInformation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether update information came with the result.
        /// </summary>
        public bool UpdateInformationIncluded
        {
            get { return this.UpdateInformation != null; }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.PhoneInformation, this.UpdateInformation);
        }
    }

    /// <summary>
    /// The usage counters of a phone.
    /// </summary>
    public sealed class UsageInfoResult
    {
        public UsageInfoResult(int talkTime, int operationTime)
        {
            this.TalkTime = talkTime;
            this.OperationTime = operationTime;
        }

        public int TalkTime { get; private set; }

        public int OperationTime { get; private set; }

        public override string ToString()
        {
            return string.Format("Talk time:{0} Operation time:{1}", this.TalkTime, this.OperationTime);
        }
    }

    /// <summary>
    /// The result of a phone self test.
    /// </summary>
    public sealed class PhoneSelfTestResult
    {
        public PhoneSelfTestResult(int testResult, byte[] fullResult)
        {
            this.TestResult = testResult;
            this.FullResult = fullResult;
        }

        public int TestResult { get; private set; }

        public byte[] FullResult { get; private set; }
    }

    /// <summary>
    /// The settings that a phone supports.
    /// </summary>
    public sealed class SupportedSettingsResult
    {
        public SupportedSettingsResult(byte[] settingsDefinition, byte[] defaultSettings)
        {
            this.SettingsDefinition = settingsDefinition;
            this.DefaultSettings = defaultSettings;
        }

        public byte[] SettingsDefinition { get; private set; }

        public byte[] DefaultSettings { get; private set; }
    }

    /// <summary>
    /// The settings values read from a phone.
    /// </summary>
    public sealed class SettingsResult
    {
        public SettingsResult(byte[] settingsValues)
        {
            this.SettingsValues = settingsValues;
        }

        public byte[] SettingsValues { get; private set; }
    }

    /// <summary>
    /// The result of a backup.
    /// </summary>
    public sealed class BackupUserDataResult
    {
        public BackupUserDataResult(string[] failedSettings, string backupId)
        {
            this.FailedSettings = failedSettings;
            this.BackupId = backupId;
        }

        public string[] FailedSettings { get; private set; }

        public string BackupId { get; private set; }

        public override string ToString()
        {
            return "Backup Id:" + this.BackupId;
        }
    }

    /// <summary>
    /// The result of a restore.
    /// </summary>
    public sealed class RestoreUserDataResult
    {
        public RestoreUserDataResult(string[] failedSettings)
        {
            this.FailedSettings = failedSettings;
        }

        public string[] FailedSettings { get; private set; }
    }
}
