namespace Nokia.Omsi.Framework.v20
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using Nokia.Omsi.Extended.v10;
    using Nokia.Omsi.ExtendedDataPackageManagement.v10;
    using Nokia.Omsi.ExtendedDownloadManager.v10;
    using Nokia.Omsi.Internal.Utils;
    using Nokia.Omsi.Module.v20;

    /// <summary>
    /// A .NET library for Nokia Software Loader versions that support OMSI 2.0 and higher.
    /// </summary>
    public sealed class OmsiFramework : IDisposable
    {
        /// <summary>
        /// Increments the id.
        /// </summary>
        private static int tracerCount = 0;

        /// <summary>
        /// The module.
        /// </summary>
        private OmsiModule module;

        /// <summary>
        /// The extended.
        /// </summary>
        private OmsiExtended extended;

        /// <summary>
        /// The data packaging.
        /// </summary>
        private DataPackageManagement dataPackageManagement;

        /// <summary>
        /// The download manager.
        /// </summary>
        private DownloadManager downloadManager;

        /// <summary>
        /// The NSL from folder loader.
        /// </summary>
        private Loader nslLoader;

        /// <summary>
        /// Indicates if this object has already been disposed.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The lock for the tracer counter.
        /// </summary>
        private static readonly object TracerLock = new object();

        /// <summary>
        /// Tracer object is used for event tracing.
        /// </summary>
        private ThreadSafeTracer tracer;

        /// <summary>
        /// The trace id.
        /// </summary>
        private readonly int traceId;

        /// <summary>
        /// Verifies that the object has not been disposed.
        /// </summary>
        private void CheckDispose()
        {
            // Most members call this first, so once Dispose has run, UnloadNsl has unloaded a
            // loaded NSL, or GetModule has failed, the instance can only throw
            // ObjectDisposedException.
            if (this.disposed)
            {
                throw new ObjectDisposedException("this");
            }
        }

        /// <summary>
        /// Disposes all objects inside this class
        /// </summary>
        private void Dispose(UnloadOptions options, bool disposing)
        {
            // disposed is set in the finally block, so even if disposing the module or unloading
            // NSL throws, the instance counts as disposed. A second call then returns at once and
            // does not retry the unload.
            try
            {
                if (this.disposed)
                {
                    return;
                }

                // The module is released before the extended object, and NSL is unloaded last,
                // after both objects built from its endpoints. Either field is null if GetModule
                // was never called or failed before creating it.
                if (this.module != null)
                {
                    this.module.Dispose();
                }

                if (this.extended != null)
                {
                    this.extended.Dispose();
                }

                // This call is made even when neither object was created. options decides how NSL
                // is unloaded, and only UnloadNsl(UnloadOptions) passes anything other than
                // OnlyUnload.
                this.nslLoader.UnloadNsl(options);
            }
            finally
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Disposes all objects inside this class
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Plain disposal always unloads NSL with UnloadOptions.OnlyUnload.
            this.Dispose(UnloadOptions.OnlyUnload, disposing);
        }

        /// <summary>
        /// Gets tracer object which is used internally.
        /// </summary>
        internal ThreadSafeTracer Tracer
        {
            get
            {
                return this.tracer;
            }
        }

        /// <summary>
        /// Creates and initializes OmsiFramework.
        /// </summary>
        /// <param name="omsiLocation">Where is the OMSI extension.</param>
        public OmsiFramework(LocationId omsiLocation) : this(Nokia.Omsi.Framework.Location.GetOmsiLocation(omsiLocation))
        {
        }

        /// <summary>
        /// Creates and initializes OmsiFramework.
        /// </summary>
        /// <param name="omsiLocation">The path to the folder where the OMSI
        /// extension files are in</param>
        private OmsiFramework(Location omsiLocation)
        {
            // tracerCount++ is a read, add and write, so the static lock keeps two instances built
            // on different threads from getting the same trace id. Ids start at 0 and rise by one
            // per instance, so the third instance gets 2.
            lock (OmsiFramework.TracerLock)
            {
                this.traceId = OmsiFramework.tracerCount++;
            }

            try
            {
                this.tracer = new ThreadSafeTracer(
                    "Nokia.Omsi.v20",
                    SourceLevels.Error,
                    this.traceId);

                this.tracer.TraceInformation("Omsi Framework version 2.0 initializing.");

                // The loader gets one namespace for each of the four APIs this class hands out,
                // and it shares this instance's tracer.
                this.nslLoader = new Loader(
                    omsiLocation,
                    NslConsts.NSL_NAMESPACE_OMSI_MODULE_20,
                    NslConsts.NSL_NAMESPACE_OMSI_EX_1,
                    NslConsts.NSL_NAMESPACE_DATAPACKAGE_MAN_1,
                    NslConsts.NSL_NAMESPACE_DOWNLOAD_MANAGER_1,
                    this.tracer);

                this.tracer.TraceInformation("Omsi Framework version 2.0 initialized.");
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown with its stack intact, so no partly built
                // instance reaches the caller.
                this.tracer.TraceException(ex);

                throw;
            }
        }

        /// <summary>
        /// Creates and initializes OmsiFramework object. This constructor defaults
        /// to LocationId.AssemblyLocation omsi file location.
        /// </summary>
        public OmsiFramework() : this(LocationId.AssemblyLocation)
        {
        }

        /// <summary>
        /// Loads NSL.
        /// </summary>
        private void LoadNsl()
        {
            this.LoadNsl(LoadOptions.Default);
        }

        /// <summary>
        /// Loads the Nsl.
        /// </summary>
        /// <param name="options">The options.</param>
        private void LoadNsl(LoadOptions options)
        {
            try
            {
                // LoadNsl is reached only from GetModule while module is null, so NSL is loaded
                // once per successful GetModule on this instance.
                this.CheckDispose();

                this.nslLoader.LoadNsl(options);
            }
            catch (Exception ex)
            {
                this.tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Unloads the NSL.
        /// </summary>
        private void UnloadNsl()
        {
            this.UnloadNsl(UnloadOptions.OnlyUnload);
        }

        /// <summary>
        /// Unloads NSL if it is loaded and disposes this object.
        /// </summary>
        /// <param name="options">Unloading options.</param>
        private void UnloadNsl(UnloadOptions options)
        {
            try
            {
                this.CheckDispose();

                // When NSL is not loaded this returns and the instance stays usable. Otherwise the
                // whole framework is disposed, not just NSL unloaded, and later calls throw
                // ObjectDisposedException.
                if (this.nslLoader.IsNslLoaded == false)
                {
                    // Cannot unload
                    return;
                }

                this.Dispose(options, true);
            }
            catch (Exception ex)
            {
                this.tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets NSL reference counter.
        /// </summary>
        /// <returns>
        /// Counter.
        /// </returns>
        public int GetNslReferenceCount()
        {
            try
            {
                this.CheckDispose();

                return this.nslLoader.GetNslReferenceCount();
            }
            catch (Exception ex)
            {
                this.tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets OMSI module.
        /// </summary>
        /// <returns>
        /// OMSI module.
        /// </returns>
        public OmsiModule GetModule()
        {
            return this.GetModule(null);
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <param name="startup">Startup delegate.</param>
        /// <returns>
        /// Module.
        /// </returns>
        public OmsiModule GetModule(EventHandler<StartupProgressEventArgs> startup)
        {
            try
            {
                this.CheckDispose();

                // The four API objects are created together in one pass, and any failure disposes
                // the instance. So a non-null module means extended, data package management and
                // download manager are set as well.
                if (this.module != null)
                {
                    return this.module;
                }

                this.LoadNsl();

                // Convert.ToUInt16 throws OverflowException for a port outside 0 to 65535, for
                // example 70000. That lands in the catch below and disposes the framework.
                this.module = new OmsiModule(
                    this.tracer,
                    this.nslLoader.GetModuleEndpoint(),
                    Convert.ToUInt16(this.nslLoader.GetModuleListeningPortNumber()));

                // OmsiExtended needs the module in its constructor, and the module needs the
                // extended object through Init, so the order must be module, then extended, then
                // Init.
                this.extended = new OmsiExtended(
                    this.module,
                    this.nslLoader.GetExtendedEndpoint(),
                    Convert.ToUInt16(this.nslLoader.GetExtendedListeningPortNumber()),
                    this.tracer);

                this.module.Init(this.extended);

                // Data package management and download manager are built only after Init, so they
                // receive an initialized module.
                this.dataPackageManagement = new DataPackageManagement(
                    this.module,
                    this.nslLoader.GetDataPackageManagementEndpoint(),
                    this.tracer);

                this.downloadManager = new DownloadManager(
                   this.module,
                   this.nslLoader.GetDownloadManagerEndpoint(),
                   this.tracer);

                return this.module;
            }
            catch (Exception ex)
            {
                // Any failure here disposes the framework and unloads NSL. A caller cannot retry
                // GetModule on this instance and needs a new OmsiFramework.
                this.tracer.TraceException(ex);
                this.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Gets the omsi extended.
        /// </summary>
        /// <returns>
        /// Omsi extended.
        /// </returns>
        public OmsiExtended GetOmsiExtended()
        {
            return this.GetOmsiExtended(null);
        }

        /// <summary>
        /// Gets Omsi Extended object.
        /// </summary>
        /// <param name="startup">Startup delegate.</param>
        /// <returns>
        /// Omsi Extended opbject.
        /// </returns>
        public OmsiExtended GetOmsiExtended(EventHandler<StartupProgressEventArgs> startup)
        {
            try
            {
                this.CheckDispose();

                if (this.extended != null)
                {
                    return this.extended;
                }

                // GetModule either sets all four objects or throws, so the field returned below is
                // set once this call returns.
                this.GetModule(startup);

                return this.extended;
            }
            catch (Exception ex)
            {
                this.tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets Data Package Manager API that can be used for downloading OS packages from
        /// download server (service).
        /// </summary>
        /// <returns>
        /// Omsi Extention object.
        /// </returns>
        public DataPackageManagement GetDataPackageManagement()
        {
            return this.GetDataPackageManagement(null);
        }

        /// <summary>
        /// Gets Data Package Manager API that can be used for downloading OS packages from
        /// download server (service).
        /// </summary>
        /// <param name="startup">Delegate to track omsi framework startup events and progress.</param>
        /// <returns>
        /// Omsi Extention object
        /// </returns>
        public DataPackageManagement GetDataPackageManagement(EventHandler<StartupProgressEventArgs> startup)
        {
            try
            {
                this.CheckDispose();

                if (this.dataPackageManagement != null)
                {
                    return this.dataPackageManagement;
                }

                // GetModule sets this field in the same pass as the module, or throws.
                this.GetModule(startup);

                return this.dataPackageManagement;
            }
            catch (Exception ex)
            {
                this.tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets download manager API that can be used for downloading OS packages from
        /// download server (service).
        /// </summary>
        /// <returns>
        /// Download Manager object.
        /// </returns>
        public DownloadManager GetDownloadManager()
        {
            return this.GetDownloadManager(null);
        }

        /// <summary>
        /// Gets download manager API that can be used for downloading OS packages from
        /// download server (service).
        /// </summary>
        /// <param name="startup">
        /// Delegate to track omsi framework startup events and progress.
        /// </param>
        /// <returns>
        /// Download Manager object.
        /// </returns>
        public DownloadManager GetDownloadManager(EventHandler<StartupProgressEventArgs> startup)
        {
            try
            {
                this.CheckDispose();

                if (this.downloadManager != null)
                {
                    return this.downloadManager;
                }

                // GetModule sets this field in the same pass as the module, or throws.
                this.GetModule(startup);

                return this.downloadManager;
            }
            catch (Exception ex)
            {
                this.tracer.TraceException(ex);
                throw;
            }
        }

        #region Public methods

        /// <summary>
        /// Disposes the framework and unloads NSL.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Returns a contextual information to be used in event logging.
        /// </summary>
        /// <returns>
        /// <see cref="Loader"/>
        /// </returns>
        public override string ToString()
        {
            // ToString does not call CheckDispose, so it still works on a disposed instance when
            // used for logging.
            StringBuilder sb = new StringBuilder();

            sb.Append(base.ToString()).Append(this.nslLoader.ToString());

            return sb.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets OMSI loaded from this location
        /// </summary>
        public Uri Location
        {
            get
            {
                this.CheckDispose();

                return this.nslLoader.Location;
            }
        }

        /// <summary>
        /// Gets value which indicates if NSL has been already loaded in this
        /// OmsiFramework instance.
        /// </summary>
        public bool IsNslLoaded
        {
            get
            {
                this.CheckDispose();

                return this.nslLoader.IsNslLoaded;
            }
        }

        /// <summary>
        /// Gets value which defines if OMSI module is created.
        /// </summary>
        public bool IsModuleCreated
        {
            get
            {
                this.CheckDispose();

                // The module field is never reset to null, so this stays true until disposal,
                // after which it throws instead.
                return this.module != null;
            }
        }

        /// <summary>
        /// Gets value which defines if OMSI Extended is created.
        /// </summary>
        public bool IsExtendedCreated
        {
            get
            {
                this.CheckDispose();

                return this.extended != null;
            }
        }

        #endregion
    }
}
