// Stand-in for the NSL module service and the phones it drives (the real NSL and phones can't be
// had here): hosts the module interface over Mono's SOAP remoting and plugs phones in or out.
namespace Nokia.Omsi.StandIn
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Http;
    using System.Xml.Linq;
    using Nokia.Omsi.Internal.Messaging.Module.v20.Client;

    /// <summary>
    /// A running stand-in: the module interface served on a port, over the phones of one phones file.
    /// </summary>
    public sealed class NslStandIn
    {
        private const string ObjectUri = "ModuleInterfaceSOAP";
        private readonly HttpChannel channel;
        private readonly RemotingModuleInterface module;

        private NslStandIn(HttpChannel channel, RemotingModuleInterface module, int port)
        {
            this.channel = channel;
            this.module = module;
            this.Url = "http://localhost:" + port + "/" + ObjectUri;
        }

        /// <summary>
        /// Gets the port of the module endpoint in the library's shipped NSL service file.
        /// </summary>
        public static int DefaultPort
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(Nokia.Omsi.Data.Connection).Assembly.Location);
                XElement module = XDocument.Load(Path.Combine(folder, "NslServices.xml")).Root.Elements("service")
                    .First(service => (string)service.Attribute("namespace") == "urn:http://www.omsi-forum.org/wsdl/2.0/module/");
                return new Uri((string)module.Attribute("endpoint")).Port;
            }
        }

        /// <summary>
        /// Gets the URL of the module interface.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts serving the phones of the file on the port (0 = any free port).
        /// </summary>
        public static NslStandIn Start(string phonesFile, int port)
        {
            // Mono's HTTP client now and then misreads a callback's reply after an interim "100 Continue".
            System.Net.ServicePointManager.Expect100Continue = false;
            RemotingModuleInterface module = new RemotingModuleInterface(phonesFile);
            IDictionary properties = new Hashtable();
            properties["name"] = "NslStandIn-" + Guid.NewGuid();
            properties["port"] = port;
            HttpChannel channel = new HttpChannel(properties, null, null);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(module, ObjectUri);
            return new NslStandIn(channel, module, new Uri(channel.GetUrlsForUri(ObjectUri)[0]).Port);
        }

        /// <summary>
        /// Plugs the phone of the connection in or out and tells every session; false for an unknown connection.
        /// </summary>
        public bool SetConnected(string connectionId, bool connected)
        {
            return this.module.SetConnected(connectionId, connected);
        }

        /// <summary>
        /// Stops serving and frees the port.
        /// </summary>
        public void Stop()
        {
            RemotingServices.Disconnect(this.module);
            this.channel.StopListening(null);
            ChannelServices.UnregisterChannel(this.channel);
        }
    }
}
