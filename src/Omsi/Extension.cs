namespace Nokia.Omsi.Extension
{
    using System;
    using Nokia.Omsi.Data;

    /// <summary>
    /// Hands a progress report of an action to the feature's progress event.
    /// </summary>
    internal delegate void ProgressDelegate(Guid actionId, ProgressReport report, EventHandler<ProgressEventArgs> handler);

    /// <summary>
    /// Hands a user interaction request of an action to the feature's user interaction event.
    /// </summary>
    internal delegate void UserInteractionDelegate(Guid actionId, UserInteraction data, EventHandler<UserInteractionEventArgs> handler);
}
