namespace Nokia.Omsi.Framework
{
    using System;
    using System.IO;

    /// <summary>
    /// The namespaces of the NSL services.
    /// </summary>
    internal static class NslConsts
    {
        internal const string NSL_NAMESPACE_OMSI_MODULE_20 = "urn:http://www.omsi-forum.org/wsdl/2.0/module/";
        internal const string NSL_NAMESPACE_OMSI_EX_1 = "urn:http://www.omsi-forum.org/wsdl/extended/1.0/";
        internal const string NSL_NAMESPACE_DATAPACKAGE_MAN_1 = "urn:http://www.omsi-forum.org/wsdl/extended/datapackagemanagement/1.0/";
        internal const string NSL_NAMESPACE_DOWNLOAD_MANAGER_1 = "urn:http://www.omsi-forum.org/wsdl/extended/downloadmanager/1.0/";
        internal const string NSL_NAMESPACE_OMSI_CLIENT_20_ID = "urn:http://www.omsi-forum.org/wsdl/2.0/client/";
    }

    /// <summary>
    /// Where the NSL's service file is looked for.
    /// </summary>
    public enum LocationId
    {
        /// <summary>
        /// The folder that holds this library's assembly.
        /// </summary>
        AssemblyLocation
    }

    /// <summary>
    /// How the NSL is loaded.
    /// </summary>
    public enum LoadOptions
    {
        Default
    }

    /// <summary>
    /// How the NSL is unloaded.
    /// </summary>
    public enum UnloadOptions
    {
        OnlyUnload
    }

    /// <summary>
    /// The data of a startup progress event.
    /// </summary>
    public sealed class StartupProgressEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A folder that holds an NSL's service file.
    /// </summary>
    internal sealed class Location
    {
        private Location(Uri uri)
        {
            this.Uri = uri;
        }

        internal Uri Uri { get; private set; }

        internal static Location GetOmsiLocation(LocationId locationId)
        {
            switch (locationId)
            {
                case LocationId.AssemblyLocation:
                    // The code base, not the location: a host may run a shadow copy of the assembly.
                    string folder = Path.GetDirectoryName(new Uri(typeof(Location).Assembly.CodeBase).LocalPath);
                    return new Location(new Uri(folder + Path.DirectorySeparatorChar));
                default:
                    throw new ArgumentOutOfRangeException("locationId");
            }
        }
    }
}
