namespace Nokia.Omsi.Internal.Messaging
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Http;
    using Nokia.Omsi.Internal.Utils;

    /// <summary>
    /// What a <see cref="RemotingHost"/> serves and where.
    /// </summary>
    internal sealed class RemotingHostInitParameters
    {
        internal RemotingHostInitParameters(Type serviceType, string channelName, string objectUri, ThreadSafeTracer tracer)
        {
            this.ServiceType = serviceType;
            this.ChannelName = channelName;
            this.ObjectUri = objectUri;
            this.Tracer = tracer;
            this.Mode = WellKnownObjectMode.Singleton;
        }

        internal Type ServiceType { get; private set; }

        internal string ChannelName { get; private set; }

        internal string ObjectUri { get; private set; }

        internal ThreadSafeTracer Tracer { get; private set; }

        /// <summary>
        /// Gets or sets the port to listen on; 0 takes any free port.
        /// </summary>
        internal int PortNumber { get; set; }

        internal WellKnownObjectMode Mode { get; set; }
    }

    /// <summary>
    /// Serves a well-known object over an HTTP (SOAP) channel of its own.
    /// </summary>
    internal sealed class RemotingHost : IDisposable
    {
        private static readonly object RegistrationLock = new object();
        private readonly HttpChannel channel;
        private readonly ThreadSafeTracer tracer;

        internal RemotingHost(RemotingHostInitParameters parameters)
        {
            this.tracer = parameters.Tracer;

            IDictionary properties = new Hashtable();
            properties["name"] = parameters.ChannelName;
            properties["port"] = parameters.PortNumber;
            this.channel = new HttpChannel(properties, null, null);
            ChannelServices.RegisterChannel(this.channel, false);

            // The object is served on every channel of the process, so it is registered once.
            lock (RegistrationLock)
            {
                if (!RemotingConfiguration.GetRegisteredWellKnownServiceTypes().Any(entry => entry.ObjectUri == parameters.ObjectUri))
                {
                    RemotingConfiguration.RegisterWellKnownServiceType(parameters.ServiceType, parameters.ObjectUri, parameters.Mode);
                }
            }

            this.ListeningPortNumber = new Uri(this.channel.GetUrlsForUri(parameters.ObjectUri)[0]).Port;
            this.tracer.TraceVerbose("Serving {0} on port {1}.", parameters.ObjectUri, this.ListeningPortNumber);
        }

        /// <summary>
        /// Gets the port that the channel listens on.
        /// </summary>
        internal int ListeningPortNumber { get; private set; }

        /// <summary>
        /// Stops listening and frees the port.
        /// </summary>
        public void Dispose()
        {
            this.channel.StopListening(null);
            ChannelServices.UnregisterChannel(this.channel);
        }
    }
}
