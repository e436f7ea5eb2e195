using System;
using System.Collections.Generic;
using System.Xml;
using Nokia.Omsi.Data;
using Nokia.Omsi.Internal.Messaging;
using Nokia.Omsi.Internal.Utils;

namespace Nokia.Omsi.Module.v20
{
    /// <summary>
    /// Settings class contains the phone settings for the phone. If no argument for phone connection
    /// is given, and client has access to multiple phones, phone connection is requested from the user.
    /// </summary>    
    public sealed class Settings : FeatureBase
    {
        #region Ctor

        /// <summary>
        /// A phone identifier is required, and the base constructor refuses null with
        /// ArgumentNullException. Every call made through this instance targets that same
        /// connection and phone.
        /// </summary>
        public Settings(OmsiModule module, Connection connection, PhoneIdentifier phoneIdentifier)
            : base(module, connection, phoneIdentifier)
        {
        }

        #endregion

        #region Get supported settings

        /// <summary>
        /// Gets the settings supported by the phone synchronously.
        /// </summary>        
        /// <param name="includeDefaultSettings">If true includeDefaultSettings value is included in the return value.</param>
        /// <returns>A SupportedSettingsResult object containing information of the supported settings.</returns>
        public SupportedSettingsResult GetSupportedSettings(bool includeDefaultSettings)
        {
            // No callback or state; the result is collected at once through
            // EndGetSupportedSettings.
            IAsyncResult asyncResult = this.BeginGetSupportedSettings(includeDefaultSettings, null, null);
            return this.EndGetSupportedSettings(asyncResult);
        }

        /// <summary>
        /// Gets the settings supported by the phone asynchronously.
        /// </summary>        
        /// <param name="includeDefaultSettings">If true includes defaultSettings value in the return value.</param>
        /// <param name="callback">Callback function to be called when result received.</param>
        /// <param name="state">State object to be passed to the callback function.</param>
        /// <returns>An IAsyncResult implementation object.</returns>
        public IAsyncResult BeginGetSupportedSettings(bool includeDefaultSettings, AsyncCallback callback, object state)
        {
            // No argument check is needed, because both values of the flag are forwarded as given.
            try
            {
                // Create the action Id for the action
                Guid actionId = Guid.NewGuid();

                // Create the AsyncResult object manually because the framework needs to
                // know the Action Id for the action and the standard BackgroundProcessManager.RunProcess
                // does not give the Action ID.
                //
                AsyncResult<SupportedSettingsResult> asyncResult = new AsyncResult<SupportedSettingsResult>(
                    callback, state, actionId, null);

                // Construct the MessageRoutingParameters which are passed to ModuleMessageRouter.GetSupportedSettings-method
                MessageRoutingParameters<SupportedSettingsResult> messageroutingParameters =
                    new MessageRoutingParameters<SupportedSettingsResult>(
                        actionId,                               // The Action Id for the action
                        this.ProgressCallback,                  // The progress report callback
                        this.ProgressEvent,                     // The progress report event
                        asyncResult,                            // The callers IAsyncResult-implementation
                        this.UserInteractionCallback,           // The user interaction callback
                        this.UserInteraction);                  // The user interaction event

                // Connection and phone identifier come from construction, never from the call, so
                // one Settings instance always addresses the same phone.
                this.ModuleMessageRouter.GetSupportedSettings(
                    messageroutingParameters,
                    this.Connection,
                    this.PhoneIdentifier,
                    includeDefaultSettings);

                // Returned before any result arrives. This exact object must be passed to
                // EndGetSupportedSettings.
                return asyncResult;
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Releases resources allocated for GetSupportedSettings method. Blocks until action finished.
        /// </summary>
        /// <param name="asyncResult">The custom IAsyncResult implementation object.</param>
        /// <returns>A SupportedSettingsResult object containing the supported settings information.</returns>
        public SupportedSettingsResult EndGetSupportedSettings(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // Must match the type created in BeginGetSupportedSettings. An async result from
                // another Begin method makes the cast throw InvalidCastException.
                AsyncResult<SupportedSettingsResult> result = (AsyncResult<SupportedSettingsResult>)asyncResult;
                // The action id carried by the async result is the only link between this wait and
                // the request sent in Begin.
                return this.ModuleMessageRouter.WaitGetSupportedSettingsResult(result.ActionId);

            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        #endregion

        #region GetSettings

        /// <summary>
        /// Gets the specified settings from the phone synchronously. Settings categories are given as list of strings with the setting categories.
        /// </summary>
        /// <param name="settingCategories">The categories of the settings to be returned.</param>
        /// <returns>SettingsResult object containing the requested settings.</returns>
        public SettingsResult GetSettings(IList<string> settingCategories)
        {
            // Begin and End trace their own exceptions, so a failure is traced there and again
            // here before being rethrown.
            try
            {
                IAsyncResult asyncResult = this.BeginGetSettings(settingCategories, null, null);
                return this.EndGetSettings(asyncResult);
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }          
        }

        /// <summary>
        /// Gets the specified settings from the phone asynchronously. Settings categories are given as IList string with the setting categories.
        /// </summary>
        /// <param name="settingCategories">The categories of the settings to be returned.</param>
        /// <param name="callback">Callback function to be called when result received.</param>
        /// <param name="state">State object to be passed to the callback function.</param>
        /// <returns>An IAsyncResult implementation object.</returns>
        public IAsyncResult BeginGetSettings(IList<string> settingCategories, AsyncCallback callback, object state)
        {
            try
            {
                // A null list is refused before an action id exists. An empty list is not checked
                // and is forwarded as it is.
                if (settingCategories == null)
                {
                    throw new ArgumentNullException("settingCategories");
                }

                // Create the action Id for the action
                Guid actionId = Guid.NewGuid();

                // Create the AsyncResult object manually because the framework needs to
                // know the Action Id for the action and the standard BackgroundProcessManager.RunProcess
                // does not give the Action ID.
                //
                AsyncResult<SettingsResult> asyncResult = new AsyncResult<SettingsResult>(
                    callback, state, actionId, null);

                // Construct the MessageRoutingParameters which are passed to ModuleMessageRouter.GetSettings-method
                MessageRoutingParameters<SettingsResult> messageroutingParameters =
                    new MessageRoutingParameters<SettingsResult>(
                        actionId,                               // The Action Id for the action
                        this.ProgressCallback,                  // The progress report callback
                        this.ProgressEvent,                     // The progress report event
                        asyncResult,                            // The callers IAsyncResult-implementation
                        this.UserInteractionCallback,           // The user interaction callback
                        this.UserInteraction);                  // The user interaction event

                this.ModuleMessageRouter.GetSettings(
                    messageroutingParameters,
                    this.Connection,
                    this.PhoneIdentifier,
                    settingCategories);

                // The caller must hand this object back to EndGetSettings to obtain the categories
                // requested here.
                return asyncResult;
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Releases resources allocated for GetSettings method. Blocks until action finished.
        /// </summary>
        /// <param name="asyncResult">Result given by method invokation.</param>
        /// <returns>SettingsResult object containing the requested settings.</returns>
        public SettingsResult EndGetSettings(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // Must match the AsyncResult<SettingsResult> created in BeginGetSettings, or the
                // cast throws.
                AsyncResult<SettingsResult> result = (AsyncResult<SettingsResult>)asyncResult;
                return this.ModuleMessageRouter.WaitGetSettingsResult(result.ActionId);
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        #endregion

        #region SetSettings synchronously

        /// <summary>
        /// Sets the specified settings to the phone synchronously.
        /// </summary>
        /// <param name="settings">The XML document for the settings data</param>
        public void SetSettings(XmlDocument settings)
        {
            try
            {
                // Null is refused here, before any action is started.
                if (settings == null)
                {
                    throw new ArgumentNullException("values");
                }

                // Begin and End trace their own failures, so an exception is traced both there and
                // here.
                IAsyncResult asyncResult = this.BeginSetSettings(settings, null, null);
                this.EndSetSettings(asyncResult);
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        #endregion

        #region SetSettings asynchronously

        /// <summary>
        /// Sets the specified settings to the phone asynchronously.
        /// </summary>
        /// <param name="settings">The XML document for the settings data.</param>
        /// <param name="callback">Callback function to be called when result received.</param>
        /// <param name="state">State object to be passed to the callback function.</param>
        /// <returns>An IAsyncResult implementation object.</returns>
        public IAsyncResult BeginSetSettings(XmlDocument settings, AsyncCallback callback, object state)
        {
            // No argument check here: a null document reaches the router unless the caller went
            // through SetSettings, which refuses it.
            try
            {
                // Create the action Id for the action
                Guid actionId = Guid.NewGuid();

                // Create the AsyncResult object manually because the framework needs to
                // know the Action Id for the action and the standard BackgroundProcessManager.RunProcess
                // does not give the Action ID.
                //
                AsyncResult<string> asyncResult = new AsyncResult<string>(
                    callback, state, actionId, null);

                // Construct the MessageRoutingParameters which are passed to ModuleMessageRouter.SetSettings-method
                MessageRoutingParameters<string> messageroutingParameters =
                    new MessageRoutingParameters<string>(
                        actionId,                               // The Action Id for the action
                        this.ProgressCallback,                  // The progress report callback
                        this.ProgressEvent,                     // The progress report event
                        asyncResult,                            // The callers IAsyncResult-implementation
                        this.UserInteractionCallback,           // The user interaction callback
                        this.UserInteraction);                  // The user interaction event

                // The async result is typed as string although EndSetSettings returns nothing. The
                // type only has to match the cast in EndSetSettings.
                this.ModuleMessageRouter.SetSettings(
                    messageroutingParameters,
                    this.Connection,
                    this.PhoneIdentifier,
                    settings);

                return asyncResult;
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Releases resources allocated for SetSettings method. Blocks until action finished.
        /// </summary>
        /// <param name="asyncResult">The custom IAsyncResult implementation object.</param>    
        public void EndSetSettings(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult == null)
                {
                    throw new ArgumentNullException("asyncResult");
                }

                // Must stay AsyncResult<string> to match BeginSetSettings. Changing one without
                // the other makes this cast throw.
                AsyncResult<string> result = (AsyncResult<string>)asyncResult;
                // The router's result is discarded, so success means only that no exception was
                // thrown.
                this.ModuleMessageRouter.WaitSetSettingsResult(result.ActionId);
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }
 
        #endregion

        #region Events

        /// <summary>
        /// Event is raised when phone needs to interact with client.
        /// </summary>        
        public event EventHandler<UserInteractionEventArgs> UserInteraction;

        /// <summary>
        /// Event is raised when phone reports operation progress.
        /// </summary>
        public override event EventHandler<ProgressEventArgs> ProgressEvent;

        #endregion
    }
}
