/*
 * Runs one complete client session against the module from start to finish. The framework supplies
 * the module, and the login sets up the session that every later call uses. After logging in, the
 * code lists the phone models and the connections. While listing the connections it remembers the
 * first one that has a phone attached. It reads that phone's details, and the session ends with a
 * logout inside the framework's using block.
 */
namespace Nokia.Omsi.Example
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Nokia.Omsi;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Framework.v20;
    using Nokia.Omsi.Module.v20;

    /// <summary>
    /// Logs in to the NSL that the service file beside the library names, lists the phone models and
    /// connections, reads the first connected phone's information and logs out.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The using block disposes the framework even when a call below throws, but the Logout
            // call on the normal path is then skipped.
            using (OmsiFramework framework = new OmsiFramework())
            {
                OmsiModule module = framework.GetModule();
                LoginParameters loginParameters = new LoginParameters();
                loginParameters.UserName = "example";
                loginParameters.Password = "example";
                loginParameters.ApplicationInfo = new ApplicationInfo("OMSI example", "1.0");
                loginParameters.CultureInfo = new CultureInfo("en-GB");
                // The calls below all run on the session opened here, so they must stay after this
                // call.
                module.Login(loginParameters);
                Console.WriteLine("Logged in to {0}, session {1}", framework.Location, module.SessionId);

                Console.WriteLine("Phone models:");
                foreach (PhoneModelInformation model in module.GetAllPhoneModels())
                {
                    Console.WriteLine("  {0} ({1})", model.ModelName, model.ConnectionHardware);
                }

                Console.WriteLine("Connections:");
                Connection connected = null;
                foreach (Connection connection in module.GetAllConnections())
                {
                    Console.WriteLine("  {0}: {1}, {2}", connection.Id, connection.Description, connection.IsConnected ? "connected" : "not connected");
                    // The ?? keeps the first connected connection and ignores any later ones. For
                    // example, with A not connected, B connected and C connected, the result is B.
                    connected = connected ?? (connection.IsConnected ? connection : null);
                }

                // When no connection has a phone, the code skips the read and goes straight to the
                // logout.
                if (connected != null)
                {
                    PhoneInformationResult result = new PhoneInfo(module, connected).Read(true);
                    Console.WriteLine("Phone on {0}:", connected.Id);
                    Console.WriteLine("  Model: {0}", result.PhoneInformation.ModelName);
                    Console.WriteLine("  Firmware: {0}", result.PhoneInformation.FirmwareVersion);
                    // Each version prints through FirmwareVersion.ToString, so a version 12.0 with
                    // id F1 shows as "12.0 (F1)".
                    Console.WriteLine("  Offered versions: {0}", string.Join(", ", result.UpdateInformation.FirmwareVersions.Select(version => version.ToString()).ToArray()));
                    Console.WriteLine("  Default version: {0}, update {1}", result.UpdateInformation.DefaultFirmwareVersion, result.UpdateInformation.FirmwareUpdateRecommended);
                }

                module.Logout();
                Console.WriteLine("Logged out.");
            }
        }
    }
}
