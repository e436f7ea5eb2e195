namespace Nokia.Omsi
{
    /// <summary>
    /// The mode of a login session.
    /// </summary>
    public enum Mode
    {
        Online,
        Offline
    }

    /// <summary>
    /// Tells whether the module recommends a firmware update.
    /// </summary>
    public enum FirmwareUpdateRecommended
    {
        NotRecommended = 0,
        Recommended = 1
    }

    /// <summary>
    /// The answers that a user interaction offers.
    /// </summary>
    public enum ChoiceSet
    {
        Ok = 0,
        OkCancel = 1,
        YesNo = 2,
        YesNoCancel = 3,
        String = 4,
        StringCancel = 5,
        StringOptions = 6
    }

    /// <summary>
    /// Tells whether a backup is kept after it has been restored.
    /// </summary>
    public enum KeepBackupData
    {
        Delete = 0,
        Keep = 1
    }
}
