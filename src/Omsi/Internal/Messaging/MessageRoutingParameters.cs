/*
 * Carries what a caller hands over when it starts an action with a module: the action id, optional
 * progress and user-interaction callbacks with their events, an optional async result, and the
 * settings of a phone update or refurbish. OperationManager.RegisterOperation copies the routing
 * callbacks into its stored operation and, when AsyncResult is set, calls its Complete once the
 * action finishes or fails. Every property is set only by a constructor, so an instance does not
 * change after it is built.
 */
namespace Nokia.Omsi.Internal.Messaging
{
    using System;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Extension;

    /// <summary>
    /// What the operation manager needs to route the messages of one action back to its caller.
    /// </summary>
    /// <typeparam name="T">The type of the action's result.</typeparam>
    internal sealed class MessageRoutingParameters<T>
    {
        /// <summary>
        /// With no callbacks and no async result, progress reports and interaction requests for
        /// this action reach nobody, and its end is seen only by waiting on the id.
        /// </summary>
        internal MessageRoutingParameters(Guid actionId)
            : this(actionId, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Chains with a null user-interaction delegate and event, so SendUserInteractionRequest
        /// skips the call for this action.
        /// </summary>
        internal MessageRoutingParameters(Guid actionId, ProgressDelegate progressDelegate, EventHandler<ProgressEventArgs> progressEvent, AsyncResult<T> asyncResult)
            : this(actionId, progressDelegate, progressEvent, asyncResult, null, null)
        {
        }

        /// <summary>
        /// Chains with a null async result, so nothing is called back when the action ends.
        /// </summary>
        internal MessageRoutingParameters(Guid actionId, ProgressDelegate progressDelegate, EventHandler<ProgressEventArgs> progressEvent, UserInteractionDelegate userInteractionDelegate, EventHandler<UserInteractionEventArgs> userInteractionEvent)
            : this(actionId, progressDelegate, progressEvent, null, userInteractionDelegate, userInteractionEvent)
        {
        }

        internal MessageRoutingParameters(Guid actionId, ProgressDelegate progressDelegate, EventHandler<ProgressEventArgs> progressEvent, AsyncResult<T> asyncResult, UserInteractionDelegate userInteractionDelegate, EventHandler<UserInteractionEventArgs> userInteractionEvent)
        {
            // Any delegate, event or async result may be null; the operation manager checks the
            // delegates and the async result before using them.
            this.ActionId = actionId;
            this.ProgressDelegate = progressDelegate;
            this.ProgressEvent = progressEvent;
            this.AsyncResult = asyncResult;
            this.UserInteractionDelegate = userInteractionDelegate;
            this.UserInteractionEvent = userInteractionEvent;
        }

        internal Guid ActionId { get; private set; }

        internal ProgressDelegate ProgressDelegate { get; private set; }

        internal EventHandler<ProgressEventArgs> ProgressEvent { get; private set; }

        internal AsyncResult<T> AsyncResult { get; private set; }

        internal UserInteractionDelegate UserInteractionDelegate { get; private set; }

        internal EventHandler<UserInteractionEventArgs> UserInteractionEvent { get; private set; }

        public override string ToString()
        {
            // For T = int this gives "Action Id:<guid> Result type:Int32", using the short type
            // name only.
            return string.Format("Action Id:{0} Result type:{1}", this.ActionId, typeof(T).Name);
        }
    }

    /// <summary>
    /// Tells the module which firmware parts to update.
    /// </summary>
    internal enum UpdateFirmware
    {
        /// <summary>
        /// The only member, and also the enum's default value.
        /// </summary>
        NotSet = 0
    }

    /// <summary>
    /// The parameters of an update or refurbish.
    /// </summary>
    internal sealed class UpdatePhoneParameters
    {
        internal UpdatePhoneParameters(PhoneIdentifier phoneIdentifier, string modelName, bool ignorePhone, UpdateFirmware updateFirmware, bool refurbish, string versionId, string backupId)
        {
            this.PhoneIdentifier = phoneIdentifier;
            this.ModelName = modelName;
            this.IgnorePhone = ignorePhone;
            this.UpdateFirmware = updateFirmware;
            this.Refurbish = refurbish;
            this.VersionId = versionId;
            this.BackupId = backupId;
        }

        internal PhoneIdentifier PhoneIdentifier { get; private set; }

        internal string ModelName { get; private set; }

        internal bool IgnorePhone { get; private set; }

        internal UpdateFirmware UpdateFirmware { get; private set; }

        internal bool Refurbish { get; private set; }

        internal string VersionId { get; private set; }

        internal string BackupId { get; private set; }

        public override string ToString()
        {
            // UpdateFirmware and BackupId are left out of this text.
            return string.Format("{0} Model:{1} Ignore phone:{2} Refurbish:{3} Version:{4}", this.PhoneIdentifier, this.ModelName, this.IgnorePhone, this.Refurbish, this.VersionId);
        }
    }
}
