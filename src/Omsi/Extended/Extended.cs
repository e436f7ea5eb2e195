/*
 * Three interface objects, each created through an internal constructor that stores the references
 * it is given. OmsiExtended is the only one whose state changes after construction. It records the
 * application that logged in through SetApplicationInfo, traces that value, and exposes it
 * read-only. DataPackageManagement and DownloadManager both keep the OmsiModule, an endpoint
 * string and the tracer they were created with.
 */
namespace Nokia.Omsi.Extended.v10
{
    using System;
    using Nokia.Omsi.Internal.Utils;

    /// <summary>
    /// The OMSI extended interface of a module: keeps the application that logged in.
    /// </summary>
    public sealed class OmsiExtended : IDisposable
    {
        private readonly IModule module;
        private readonly string endpoint;
        /// <summary>
        /// Being a ushort, this port is limited to the range 0 to 65535.
        /// </summary>
        private readonly ushort clientPort;
        /// <summary>
        /// This is the same tracer instance that the creator passed in, not a private copy.
        /// </summary>
        private readonly ThreadSafeTracer tracer;

        internal OmsiExtended(IModule module, string endpoint, ushort clientPort, ThreadSafeTracer tracer)
        {
            this.module = module;
            this.endpoint = endpoint;
            this.clientPort = clientPort;
            this.tracer = tracer;
        }

        /// <summary>
        /// Gets the application that logged in.
        /// </summary>
        public ApplicationInfo ApplicationInfo { get; private set; }

        /// <summary>
        /// The value is traced before it is stored. A second call replaces the earlier value, and
        /// until the first call ApplicationInfo is null.
        /// </summary>
        internal void SetApplicationInfo(ApplicationInfo applicationInfo)
        {
            this.tracer.TraceVerbose("Application: {0}", applicationInfo);
            this.ApplicationInfo = applicationInfo;
        }

        public void Dispose()
        {
        }
    }
}

namespace Nokia.Omsi.ExtendedDataPackageManagement.v10
{
    using Nokia.Omsi.Internal.Utils;
    using Nokia.Omsi.Module.v20;

    /// <summary>
    /// The data package management interface of the NSL.
    /// </summary>
    public sealed class DataPackageManagement
    {
        /// <summary>
        /// Holds the module object that was passed in, so both share its session.
        /// </summary>
        private readonly OmsiModule module;
        private readonly string endpoint;
        private readonly ThreadSafeTracer tracer;

        internal DataPackageManagement(OmsiModule module, string endpoint, ThreadSafeTracer tracer)
        {
            this.module = module;
            this.endpoint = endpoint;
            this.tracer = tracer;
        }
    }
}

namespace Nokia.Omsi.ExtendedDownloadManager.v10
{
    using Nokia.Omsi.Internal.Utils;
    using Nokia.Omsi.Module.v20;

    /// <summary>
    /// The download manager interface of the NSL.
    /// </summary>
    public sealed class DownloadManager
    {
        /// <summary>
        /// Holds the same three kinds of reference as DataPackageManagement, all fixed at
        /// construction.
        /// </summary>
        private readonly OmsiModule module;
        private readonly string endpoint;
        private readonly ThreadSafeTracer tracer;

        internal DownloadManager(OmsiModule module, string endpoint, ThreadSafeTracer tracer)
        {
            this.module = module;
            this.endpoint = endpoint;
            this.tracer = tracer;
        }
    }
}
