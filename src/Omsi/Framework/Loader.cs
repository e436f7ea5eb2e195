namespace Nokia.Omsi.Framework
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Nokia.Omsi.Internal.Utils;

    /// <summary>
    /// Loads the NSL from a folder: reads the endpoints of its services from its service file.
    /// </summary>
    internal sealed class Loader
    {
        /// <summary>
        /// The name of the NSL's service file in the location folder.
        /// </summary>
        internal const string ServiceFileName = "NslServices.xml";

        /// <summary>
        /// This is shared by every Loader in the process and keyed by location, so loaders of the
        /// same folder count into one entry. Locking the dictionary itself guards every read and
        /// write.
        /// </summary>
        private static readonly Dictionary<Uri, int> ReferenceCounts = new Dictionary<Uri, int>();
        private readonly Location location;
        private readonly string[] namespaces;
        private readonly ThreadSafeTracer tracer;
        private Dictionary<string, XElement> services;

        internal Loader(Location location, string moduleNamespace, string extendedNamespace, string dataPackageNamespace, string downloadManagerNamespace, ThreadSafeTracer tracer)
        {
            this.location = location;
            // The order is fixed: 0 is the module, 1 extended, 2 data package and 3 download
            // manager. The endpoint getters pass these indexes to GetService, so reordering this
            // array breaks them.
            this.namespaces = new[] { moduleNamespace, extendedNamespace, dataPackageNamespace, downloadManagerNamespace };
            this.tracer = tracer;
        }

        internal Uri Location
        {
            get { return this.location.Uri; }
        }

        internal bool IsNslLoaded
        {
            get { return this.services != null; }
        }

        /// <summary>
        /// Reads the service file; a missing file or service is an exception that names it.
        /// </summary>
        internal void LoadNsl(LoadOptions options)
        {
            // A second load by the same instance returns here, so it neither rereads the file nor
            // adds to the count.
            if (this.IsNslLoaded)
            {
                return;
            }

            string path = Path.Combine(this.location.Uri.LocalPath, ServiceFileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The NSL service file was not found: " + path, path);
            }

            // Only direct service children of the root are read. Two services with the same
            // namespace make ToDictionary throw, and so does a service without a namespace
            // attribute, since its key is null.
            Dictionary<string, XElement> found = XDocument.Load(path).Root.Elements("service")
                .ToDictionary(service => (string)service.Attribute("namespace"));
            string missing = this.namespaces.FirstOrDefault(name => !found.ContainsKey(name));
            if (missing != null)
            {
                throw new InvalidOperationException(string.Format("The NSL service file {0} names no service for {1}.", path, missing));
            }

            // This is set only after every namespace is found, so a failed load leaves the loader
            // unloaded and the count unchanged.
            this.services = found;
            lock (ReferenceCounts)
            {
                // GetNslReferenceCount takes this same lock again. Monitor locks are reentrant, so
                // this does not block, and the read and the write of the count happen under one
                // lock. On the first load of a location the count goes from 0 to 1.
                ReferenceCounts[this.Location] = this.GetNslReferenceCount() + 1;
            }

            this.tracer.TraceInformation("NSL loaded from {0}.", path);
        }

        /// <summary>
        /// Unloads the NSL; does nothing when it is not loaded.
        /// </summary>
        internal void UnloadNsl(UnloadOptions options)
        {
            if (!this.IsNslLoaded)
            {
                return;
            }

            this.services = null;
            lock (ReferenceCounts)
            {
                // The entry is decremented but never removed, so a location that was loaded and
                // then unloaded stays in the map at 0.
                ReferenceCounts[this.Location]--;
            }
        }

        /// <summary>
        /// Gets the number of loads of this location held in this process.
        /// </summary>
        internal int GetNslReferenceCount()
        {
            lock (ReferenceCounts)
            {
                int count;
                ReferenceCounts.TryGetValue(this.Location, out count);
                return count;
            }
        }

        internal string GetModuleEndpoint()
        {
            return this.GetService(0, "endpoint");
        }

        internal int GetModuleListeningPortNumber()
        {
            return this.GetClientPort(0);
        }

        internal string GetExtendedEndpoint()
        {
            return this.GetService(1, "endpoint");
        }

        internal int GetExtendedListeningPortNumber()
        {
            return this.GetClientPort(1);
        }

        internal string GetDataPackageManagementEndpoint()
        {
            return this.GetService(2, "endpoint");
        }

        internal string GetDownloadManagerEndpoint()
        {
            return this.GetService(3, "endpoint");
        }

        public override string ToString()
        {
            return string.Format("{0}NSL location:{1} Loaded:{2}", Environment.NewLine, this.Location, this.IsNslLoaded);
        }

        private string GetService(int index, string attribute)
        {
            if (!this.IsNslLoaded)
            {
                throw new InvalidOperationException("The NSL is not loaded.");
            }

            return (string)this.services[this.namespaces[index]].Attribute(attribute);
        }

        /// <summary>
        /// Gets the port on which the client listens for the service's callbacks; 0 (any) when none is named.
        /// </summary>
        private int GetClientPort(int index)
        {
            // A clientPort of "5000" gives 5000, and a missing attribute gives 0. A non-numeric
            // value throws FormatException, and one beyond int range throws OverflowException.
            return int.Parse(this.GetService(index, "clientPort") ?? "0");
        }
    }

    /// <summary>
    /// Gives the endpoints of a NAS (network) NSL, as the caller names them or, when it names none, as the NSL service file does.
    /// </summary>
    internal sealed class NasLoader : IDisposable
    {
        private readonly ThreadSafeTracer tracer;
        private ushort clientPort;
        private string moduleEndpoint;
        private string extendedEndpoint;

        internal NasLoader(ThreadSafeTracer tracer)
        {
            this.tracer = tracer;
        }

        internal void LoadNas(ushort omsiClientPort, string moduleEndpoint, string extendedEndpoint)
        {
            this.clientPort = omsiClientPort;
            this.moduleEndpoint = moduleEndpoint;
            this.extendedEndpoint = extendedEndpoint;
            this.tracer.TraceInformation("NAS module endpoint:{0} extended endpoint:{1} client port:{2}", moduleEndpoint, extendedEndpoint, omsiClientPort);
        }

        /// <summary>
        /// Loads the module and extended endpoints, and the module's client port, that the NSL service file beside the assembly names.
        /// </summary>
        internal void LoadNas()
        {
            Loader nsl = new Loader(Framework.Location.GetOmsiLocation(LocationId.AssemblyLocation), NslConsts.NSL_NAMESPACE_OMSI_MODULE_20, NslConsts.NSL_NAMESPACE_OMSI_EX_1, NslConsts.NSL_NAMESPACE_DATAPACKAGE_MAN_1, NslConsts.NSL_NAMESPACE_DOWNLOAD_MANAGER_1, this.tracer);
            // This is outside the try: when it throws, nothing was loaded, so there is nothing to
            // unload.
            nsl.LoadNsl(LoadOptions.Default);
            try
            {
                this.LoadNas(Convert.ToUInt16(nsl.GetModuleListeningPortNumber()), nsl.GetModuleEndpoint(), nsl.GetExtendedEndpoint());
            }
            finally
            {
                // Unloading in finally restores the location's count even when reading an endpoint
                // throws.
                nsl.UnloadNsl(UnloadOptions.OnlyUnload);
            }
        }

        internal string GetModuleEndpoint()
        {
            return this.moduleEndpoint;
        }

        internal int ModuleClientServerPort()
        {
            return this.clientPort;
        }

        internal string GetExtendedEndpoint()
        {
            return this.extendedEndpoint;
        }

        internal int ExtendedClientServerPort()
        {
            // Module and extended share one client port field.
            return this.clientPort;
        }

        public void Dispose()
        {
            this.moduleEndpoint = null;
            this.extendedEndpoint = null;
        }
    }
}
