using System;
using Nokia.Omsi.Extended.v10;
using Nokia.Omsi.Internal.Utils;
using Nokia.Omsi.Module;
using Nokia.Omsi.Module.v20;

namespace Nokia.Omsi.Framework.v20
{
    /// <summary>
    /// NasOmsiFramework is a factory class to create instances of NasOmsiModule class for specific clients.
    /// </summary>
    public sealed class NasOmsiFramework : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// TracerLock is used to make sure that traceId's are unique if multiple trace objects
        /// are created at the same time.
        /// </summary>
        private static readonly object TracerLock = new object();

        /// <summary>
        /// TraceId is the identifier used by traces created by this class.
        /// </summary>
        private readonly int traceId;

        /// <summary>
        /// TracerCount is used to create unique IDs to each trace.
        /// </summary>
        private static int tracerCount = 0;

        /// <summary>
        /// Variable for FCC library management object.
        /// </summary>
        private NasLoader nasLoader = null;

        /// <summary>
        /// NasOmsiModule object.
        /// </summary>
        private OmsiModule module = null;

        /// <summary>
        /// Flag to refer whether instance is disposed or not.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// OmsiExtended implementation object.
        /// </summary>
        private OmsiExtended extended = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Main constructor which executes at the point of referring new <see cref="NasOmsiFramework"/> class.
        /// Constructor initializes all necessary variables, starts trace. NasLoader (responsible to provide 
        /// information about NAS service points for client) is created in this constructor.
        /// </summary>
        public NasOmsiFramework()
        {
            try
            {
                lock (TracerLock)
                {
                    // The counter is incremented under TracerLock so that frameworks built at once
                    // on several threads get distinct trace ids. The first instance gets 0.
                    this.traceId = tracerCount++;
                }

                this.Tracer = new ThreadSafeTracer("Nokia.Omsi.v20", System.Diagnostics.SourceLevels.Error, this.traceId);
                this.Tracer.TraceInformation("Omsi Framework version 2.0 initializing.");
              
                //Creating dynamic FCC library management object.
                this.nasLoader = new NasLoader(this.Tracer);

                this.Tracer.TraceInformation("Omsi Framework version 2.0 initialized.");
            }
            catch (Exception ex)
            {
                this.Tracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the common tracer object used by the framework.
        /// </summary>
        internal ThreadSafeTracer Tracer { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// The method returns the actual Omsi module wrapper instance for the version 2.0. 
        /// </summary>
        /// <returns>The Omsi module wrapper instance for the version 2.0.</returns>
        public OmsiModule GetModule()
        {
            return this.GetModule(0, string.Empty, string.Empty);
        }

        /// <summary>
        /// The method returns the actual Omsi module wrapper instance for the version 2.0. 
        /// </summary>
        /// <param name="omsiClientPort">OMSI client port used to create NAS URIs.</param>
        /// <param name="moduleEndpoint">Module service point.</param>
        /// <param name="extendedEndpoint">Extended service point.</param>
        /// <returns>The Omsi module wrapper instance for the version 2.0.</returns>
        public OmsiModule GetModule(ushort omsiClientPort, string moduleEndpoint, string extendedEndpoint)
        {
            try
            {
                // Only two forms are accepted. Either all three values are given, or all hold the
                // parameterless overload's defaults: port 0 and both endpoints empty.
                if (omsiClientPort > 0 &&
                    !string.IsNullOrEmpty(moduleEndpoint) &&
                    !string.IsNullOrEmpty(extendedEndpoint))
                {                    
                    nasLoader.LoadNas(omsiClientPort, moduleEndpoint, extendedEndpoint);
                }
                else if (omsiClientPort == 0 && moduleEndpoint == string.Empty && extendedEndpoint == string.Empty)
                {
                    // No parameters given: the NSL service file beside the assembly names the service points.
                    nasLoader.LoadNas();
                }
                else
                {
                    // Any mix lands here. For example, port 8080 with an empty extended endpoint
                    // does, and so does port 0 with null endpoints, since null does not equal the
                    // empty string.
                    throw new ArgumentException("Wrong parameters.");
                }

                // Both services get the same client port from the loader.
                this.module = new OmsiModule(this.Tracer, this.nasLoader.GetModuleEndpoint(), Convert.ToUInt16(this.nasLoader.ModuleClientServerPort()));
                this.extended = new OmsiExtended(this.module, this.nasLoader.GetExtendedEndpoint(), Convert.ToUInt16(this.nasLoader.ExtendedClientServerPort()), this.Tracer);
                
                // Init runs only after both wrappers exist, because the module is handed its
                // extended counterpart.
                this.module.Init(this.extended);
                return this.module;
            }
            catch (Exception)
            {
                // Any failure disposes whatever module, extended and loader exist, marks this
                // instance disposed and rethrows the original exception.
                this.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Gets the Omsi extended wrapper instance.
        /// </summary>
        /// <returns>The Omsi extended wrapper.</returns>
        public OmsiExtended GetOmsiExtended()
        {
            return this.extended;
        }

        /// <summary>
        /// The method which disposes the instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

                // Disposition has been handled, so no need for GC to re-process this.
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing method which disposes all used resource objects when called directly or via GC.
        /// </summary>
        /// <param name="disposing">The boolean value to check whether in the disposal state or not.</param>
        private void Dispose(bool disposing)
        {
            // The flag makes disposal run once. A second Dispose, or a Dispose after a failed
            // GetModule, does nothing.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // In case of disposing is called get rid of managed resources

                    if (this.module != null)
                    {
                        this.module.Dispose();
                    }

                    if (this.extended != null)
                    {
                        this.extended.Dispose();
                    }

                    if (this.nasLoader != null)
                    {
                        this.nasLoader.Dispose();
                    }
                }

                // No need to do further cleanup actions or disposal operations at the finalizer.
                this.disposed = true;
            }
        } 
        #endregion
    }
}
