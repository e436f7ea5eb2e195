using System;
using System.Linq;
using System.Collections.Generic;
using Nokia.Omsi;
using Nokia.Omsi.Data;
using Nokia.Omsi.Internal.Messaging;
using Nokia.Omsi.Internal.Messaging.Module.v20;

namespace Nokia.Omsi.Module.v20
{
    /// <summary>
    /// The BackupRestore class that implements connection backup and restore services.
    /// </summary>
    public sealed class BackupRestore : FeatureBase
    {
        #region Events
        /// <summary>
        /// The general progress event.
        /// <para>The progress event for all BackupRestore async methods.</para>
        /// </summary>
        public override event EventHandler<ProgressEventArgs> ProgressEvent;

        /// <summary>
        /// The user interaction event.
        /// </summary>
        public event EventHandler<UserInteractionEventArgs> UserInteractionEvent;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BackupRestore"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="phoneIdentifier">The phone identifier.</param>
        public BackupRestore(OmsiModule module, Connection connection, PhoneIdentifier phoneIdentifier)
            : base(module, connection, phoneIdentifier)
        {
        }
        #endregion

        #region Backup Methods

        /// <summary>
        /// Backup user data on the connected phone.
        /// </summary>
        /// <param name="fullBackup">If true backs up all backup options available; if false, only the backup options specified in partialBackupOptions will be backed up.</param>
        /// <param name="partialBackupOptions">Collection of partial backup options, applicable only if fullBackup is set to false.</param>
        /// <returns></returns>
        public BackupUserDataResult BackupUserData(bool fullBackup, IEnumerable<string> partialBackupOptions)
        {
            // Null callback and state mean nobody is notified. The result is collected at once on
            // this thread by EndBackupUserData, so any failure surfaces from this call.
            IAsyncResult result = this.BeginBackupUserData(fullBackup, partialBackupOptions, null /* callback */, null /* state */);
            return this.EndBackupUserData(result);
        }

        /// <summary>
        /// Begins asynchronous backup of user data on the connected phone.
        /// </summary>
        /// <param name="fullBackup">If true backs up all backup options available; if false, only the backup options specified in partialBackupOptions will be backed up.</param>
        /// <param name="partialBackupOptions">Collection of partial backup options, applicable only if fullBackup is set to false.</param>
        /// <param name="callback">The user callback.</param>
        /// <param name="state">The user state.</param>
        /// <returns></returns>
        public IAsyncResult BeginBackupUserData(bool fullBackup, IEnumerable<string> partialBackupOptions, AsyncCallback callback, object state)
        {
            try
            {
                // A null option list is accepted only for a full backup, where it is not used. A
                // partial backup with null options is refused before any action id is created.
                if (!fullBackup && partialBackupOptions == null)
                {
                    throw new ArgumentNullException("partialBackupOptions");
                }

                // The same id goes into the async result and into the routing parameters. That
                // shared id is how EndBackupUserData finds this action's outcome.
                Guid actionId = Guid.NewGuid();

                // The enumerable is read once into a list. A null becomes an empty array, and
                // later changes to the caller's source do not reach the request. For example, a
                // full backup with null options sends zero options.
                List<String> options = new List<string>(partialBackupOptions ?? new string[0]);

                AsyncResult<BackupUserDataResult> asyncResult = 
                    new AsyncResult<BackupUserDataResult>(callback, state, actionId);

                // ProgressEvent and UserInteractionEvent are read at this moment. Handlers
                // subscribed after this call get no notifications for this action.
                MessageRoutingParameters<BackupUserDataResult> messageRoutingParameters = 
                    new MessageRoutingParameters<BackupUserDataResult>(actionId, this.ProgressCallback, this.ProgressEvent, asyncResult, this.UserInteractionCallback, this.UserInteractionEvent);

                this.ModuleMessageRouter.BackupUserData(messageRoutingParameters, this.Connection, this.PhoneIdentifier, fullBackup, options.ToArray());

                return asyncResult;
            }
            catch (Exception e)
            {
                this.Tracer.TraceException(e);
                // Plain throw keeps the original stack trace after the exception has been traced.
                throw;
            }
        }

        /// <summary>
        /// Ends the backup user data.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns>The backup results.</returns>
        public BackupUserDataResult EndBackupUserData(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }
                // The cast throws InvalidCastException if the async result came from another Begin
                // method, so each End must be paired with its own Begin.
                AsyncResult<BackupUserDataResult> result = (AsyncResult<BackupUserDataResult>)asyncResult;

                return this.ModuleMessageRouter.WaitBackupUserDataResult(result.ActionId);
            }
            catch (Exception e)
            {
                this.Tracer.TraceException(e);
                throw;
            }
        }

        #endregion

        #region Restore Methods

        /// <summary>
        /// Restores user data to the connected phone from a local backup.
        /// </summary>
        /// <param name="backupId"> The backup ID.</param>
        /// <param name="keepBackupData">Flag indicating if backup should be kept after the restore completes.</param>
        /// <returns>The restore results.</returns>
        public RestoreUserDataResult RestoreUserData(string backupId, KeepBackupData keepBackupData)
        {
            // Synchronous form: no callback or state, and the result is collected at once through
            // EndRestoreUserData.
            IAsyncResult result = this.BeginRestoreUserData(backupId, keepBackupData, null /* callback */, null /* state */);
            return this.EndRestoreUserData(result);
        }

        /// <summary>
        /// Begins asynchronous restoration of user data to the connected phone from a local backup.
        /// </summary>
        /// <param name="backupId">The backup ID.</param>
        /// <param name="keepBackupData">Flag indicating if backup should be kept after the restore completes.</param>
        /// <param name="callback">The user callback.</param>
        /// <param name="state">The user state.</param>
        /// <returns></returns>
        public IAsyncResult BeginRestoreUserData(string backupId, KeepBackupData keepBackupData, AsyncCallback callback, object state)
        {
            try
            {
                // Empty is refused as well as null, and both cases throw ArgumentException rather
                // than ArgumentNullException.
                if (string.IsNullOrEmpty(backupId))
                {
                    throw new ArgumentException("backupId cannot be null or empty.");
                }

                Guid actionId = Guid.NewGuid();

                AsyncResult<RestoreUserDataResult> asyncResult = 
		            new AsyncResult<RestoreUserDataResult>(callback, state, actionId);

                // As with backup, the two events are captured now, and the router gets the
                // keep-backup flag exactly as given.
                MessageRoutingParameters<RestoreUserDataResult> messageRoutingParameters =
                    new MessageRoutingParameters<RestoreUserDataResult>(actionId, this.ProgressCallback, this.ProgressEvent, asyncResult, this.UserInteractionCallback, this.UserInteractionEvent);

                this.ModuleMessageRouter.RestoreUserData(messageRoutingParameters, this.Connection, this.PhoneIdentifier, backupId, keepBackupData);

                return asyncResult;
            }
            catch (Exception e)
            {
                this.Tracer.TraceException(e);
                throw;
            }
        }

        /// <summary>
        /// Ends restoration of user data to the connected phone from a local backup.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns></returns>
        public RestoreUserDataResult EndRestoreUserData(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // Must match the AsyncResult<RestoreUserDataResult> created in
                // BeginRestoreUserData, or the cast throws.
                AsyncResult<RestoreUserDataResult> result = (AsyncResult<RestoreUserDataResult>)asyncResult;

                return this.ModuleMessageRouter.WaitRestoreUserDataResult(result.ActionId);
            }
            catch (Exception e)
            {
                this.Tracer.TraceException(e);
                throw;
            }
        }

        #endregion

    }
}
