/*
 * Holds the module, connection and phone identifier that each feature's calls route through, and
 * passes router callbacks on to the feature's subscribers. The constructors reject null arguments.
 * The two-argument constructor leaves the phone identifier null. ProgressCallback raises its
 * handler synchronously on the calling thread. UserInteractionCallback runs the subscribers on a
 * thread pool thread and, once they return, sends the choice and text they set back through the
 * router under the same action id.
 */
using System;
using Nokia.Omsi;
using Nokia.Omsi.Data;
using Nokia.Omsi.Extended.v10;
using Nokia.Omsi.Internal.Messaging;
using Nokia.Omsi.Internal.Messaging.Module.v20;
using Nokia.Omsi.Internal.Utils;

namespace Nokia.Omsi.Module.v20
{

	/// <summary>
	/// The Base class for all Omsi features.
	/// </summary>
	public abstract class FeatureBase
	{
		#region Fields

		private OmsiModule module;
		private Connection connection;
		private PhoneIdentifier phoneIdentifier;

		#endregion

		#region Events

		/// <summary>
		/// The general progress event.
		/// </summary>
		public abstract event EventHandler<ProgressEventArgs> ProgressEvent;

		#endregion

		#region Constructor
        internal FeatureBase(OmsiModule module, Connection connection)
		{
			if (module == null)
			{
				throw new ArgumentNullException("module");
			}
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			this.module = module;
			this.connection = connection;
		}

        /// <summary>
        /// Chains to the two-argument constructor first, so module and connection are checked
        /// before phoneIdentifier.
        /// </summary>
        internal FeatureBase(OmsiModule module, Connection connection, PhoneIdentifier phoneIdentifier)
            : this(module, connection)
		{
			if (phoneIdentifier == null)
			{
				throw new ArgumentNullException("phoneIdentifier");
			}

			this.phoneIdentifier = phoneIdentifier;
		}
		#endregion

		#region Internal Properties

		/// <summary>
		/// Reads through to the module on every access, so all features built on one module share
		/// its router.
		/// </summary>
		internal ModuleMessageRouter ModuleMessageRouter
		{
            get { return this.module.ModuleMessageRouter; }
		}

        internal OmsiModule Module
		{
			get { return this.module; }
		}

        internal Connection Connection
		{
			get { return this.connection; }
		}

        internal PhoneIdentifier PhoneIdentifier
		{
			get { return this.phoneIdentifier; }
		}
		#endregion

		#region Protected methods

		internal void ProgressCallback(
          Guid actionID,
          ProgressReport progressReportData,
          EventHandler<ProgressEventArgs> handler)
		{
			// A report without an activity name throws here, before any subscriber is called.
			if (progressReportData.ActivityName == null)
			{
				throw new ArgumentNullException("activityName");
			}

			//Wrapper calls the Feature Event
			EventHandler<ProgressEventArgs> tempEvent = handler;
			if (tempEvent != null)
			{
				tempEvent(this, new ProgressEventArgs(progressReportData));
			}
		}

		internal void UserInteractionCallback(Guid actionId, UserInteraction userInteractionData, EventHandler<UserInteractionEventArgs> handler)
		{
			EventHandler<UserInteractionEventArgs> tempEventHandler = handler;
			if (tempEventHandler == null)
			{
				// With no subscribers, no interaction result is sent to the router from this
				// method.
				return;
			}

			// BeginInvoke takes a delegate of one target: one that invokes all the subscribers.
			tempEventHandler = new EventHandler<UserInteractionEventArgs>(tempEventHandler.Invoke);
			UserInteractionEventArgs args = new UserInteractionEventArgs(userInteractionData);
			tempEventHandler.BeginInvoke(this, args, (ar) => {
			    // A subscriber that sets no text result produces an empty string in the reply
			    // rather than null.
			    if (args.TextResult == null)
			    {
			        args.TextResult = string.Empty;
			    }

			    // Communication and argument-null failures from the reply are swallowed, so
			    // EndInvoke below still runs.
			    try
			    {
			        this.ModuleMessageRouter.UserInteractionResult(args.ChoiceIdResult, args.TextResult, actionId);
			    }
			    catch (CommunicationException)
			    {
			    }
			    catch (System.ArgumentNullException)
			    {
			    }

			    // EndInvoke rethrows any exception a subscriber raised, here on the completion
			    // callback's thread.
			    tempEventHandler.EndInvoke(ar);
			}, null);
		}

		#endregion

		internal ThreadSafeTracer Tracer
		{
          get { return this.module.Tracer; }
		}
	}

}
