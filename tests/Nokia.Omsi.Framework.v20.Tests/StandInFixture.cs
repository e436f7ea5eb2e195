namespace Nokia.Omsi.Framework.v20.Tests
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Module.v20;
    using Nokia.Omsi.StandIn;
    using Xunit;

    /// <summary>
    /// The NSL stand-in, started in-process on a free port with the tests' phones file.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public StandInFixture()
        {
            this.StandIn = NslStandIn.Start("phones.xml", 0);
        }

        public NslStandIn StandIn { get; private set; }

        public void Dispose()
        {
            this.StandIn.Stop();
        }

        /// <summary>
        /// Gets a module as a caller does through <see cref="NasOmsiFramework"/>, logged in to the stand-in.
        /// </summary>
        public Session Login()
        {
            // Each Login gets its own framework, and disposing the returned Session disposes that
            // framework.
            NasOmsiFramework framework = new NasOmsiFramework();
            OmsiModule module = framework.GetModule(FreePort(), this.StandIn.Url, this.StandIn.Url);
            module.Login(LoginParameters("tester"));
            return new Session(framework, module);
        }

        public static LoginParameters LoginParameters(string userName)
        {
            // ModuleTests checks both the "fi-FI" culture and the "Tests" application name given
            // here.
            return new LoginParameters { UserName = userName, Password = "secret", CultureInfo = new CultureInfo("fi-FI"), ApplicationInfo = new ApplicationInfo("Tests", "1.0") };
        }

        public static ushort FreePort()
        {
            // Port 0 makes the OS choose a free loopback port. The listener is stopped straight
            // away so the port can be reused, and only its number is returned.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// xUnit creates one StandInFixture for every class marked with this collection name and
    /// disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("NSL stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// A logged-in module; disposing it logs out and disposes the framework.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly NasOmsiFramework framework;

        public Session(NasOmsiFramework framework, OmsiModule module)
        {
            this.framework = framework;
            this.Module = module;
        }

        public OmsiModule Module { get; private set; }

        public Connection Connection(string id)
        {
            // Single throws if no connection, or more than one, has the id.
            return this.Module.GetAllConnections().Single(connection => connection.Id == id);
        }

        public PhoneIdentifier PhoneId(Connection connection)
        {
            // Reads without update information, so it also works for a phone that has no firmware
            // on offer.
            return new PhoneInfo(this.Module, connection).Read(false).PhoneInformation.PhoneId;
        }

        public void Dispose()
        {
            // Tests that already logged out or shut down leave SessionId empty, and then only the
            // framework is disposed.
            if (!string.IsNullOrEmpty(this.Module.SessionId))
            {
                this.Module.Logout();
            }

            this.framework.Dispose();
        }
    }
}
