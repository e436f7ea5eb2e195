/*
 * Covers module-level behavior against the shared NslStandIn: login and logout, listing phone
 * models and connections, the PhoneConnected event and Shutdown. Most tests log in through the
 * fixture. The first builds its own NasOmsiFramework so it can subscribe to login progress before
 * Login runs.
 */
namespace Nokia.Omsi.Framework.v20.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Framework.v20;
    using Nokia.Omsi.Module.v20;
    using Xunit;

    [Collection("NSL stand-in")]
    public class ModuleTests
    {
        private readonly StandInFixture standIn;

        public ModuleTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void LoginRaisesProgressAndLogoutEndsTheSession()
        {
            using (NasOmsiFramework framework = new NasOmsiFramework())
            {
                // A free local port comes from the fixture, and the NslStandIn's URL is passed for
                // both endpoint arguments, as StandInFixture.Login does.
                OmsiModule module = framework.GetModule(StandInFixture.FreePort(), this.standIn.StandIn.Url, this.standIn.StandIn.Url);
                List<ProgressEventArgs> progress = new List<ProgressEventArgs>();
                // Subscribed before Login, since the progress is raised during it.
                module.LoginProgressEvent += (sender, e) => progress.Add(e);

                module.Login(StandInFixture.LoginParameters("tester"));

                Assert.False(string.IsNullOrEmpty(module.SessionId));
                // At least one activity name includes the "fi-FI" culture given in the login
                // parameters.
                Assert.Contains(progress, e => e.ProgressReport.ActivityName.Contains("fi-FI"));
                Assert.Equal("Tests", framework.GetOmsiExtended().ApplicationInfo.Name);
                // Logging in again while a session is open throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => module.Login(StandInFixture.LoginParameters("tester")));

                module.Logout();

                Assert.True(string.IsNullOrEmpty(module.SessionId));
                // Once logged out, SessionId is empty and calls that need a session throw
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => module.GetAllConnections());
            }
        }

        [Fact]
        public void PhoneModelsAndConnectionsComeFromTheModule()
        {
            using (Session session = this.standIn.Login())
            {
                IList<PhoneModelInformation> models = session.Module.GetAllPhoneModels();
                IList<Connection> connections = session.Module.GetAllConnections();

                // Models are listed in this order. Only the first supports self test.
                Assert.Equal(new[] { "Nokia E7-00", "Nokia 6300" }, models.Select(model => model.ModelName));
                Assert.True(models[0].SupportedFunctions.SelfTestSupported);
                Assert.False(models[1].SupportedFunctions.SelfTestSupported);
                Assert.Equal("Serial", models[1].ConnectionHardware);
                // Connection "C" starts disconnected, and the test below restores that state for
                // the other tests.
                Assert.Equal(new[] { "A:True", "B:True", "C:False" }, connections.Select(connection => connection.Id + ":" + connection.IsConnected));
                Assert.Equal("E7 on A", connections[0].Description);
            }
        }

        [Fact]
        public void PluggingAPhoneInRaisesPhoneConnected()
        {
            using (Session session = this.standIn.Login())
            {
                PhoneConnectedEventArgs received = null;
                ManualResetEvent raised = new ManualResetEvent(false);
                // The event may arrive on another thread, so the handler stores the args and
                // signals a wait handle.
                session.Module.PhoneConnected += (sender, e) =>
                {
                    received = e;
                    raised.Set();
                };

                Assert.True(this.standIn.StandIn.SetConnected("C", true));
                // The finally block unplugs "C" again even if an assertion fails, so the shared
                // NslStandIn keeps "C:False" for other tests.
                try
                {
                    Assert.True(raised.WaitOne(TimeSpan.FromSeconds(10)));
                    Assert.Equal("C", received.Connection.Id);
                    Assert.True(received.Connection.IsConnected);
                    Assert.True(session.Connection("C").IsConnected);
                }
                finally
                {
                    this.standIn.StandIn.SetConnected("C", false);
                }
            }
        }

        [Fact]
        public void ShutdownEndsTheSession()
        {
            using (Session session = this.standIn.Login())
            {
                // Shutdown clears SessionId, which also lets Session.Dispose skip its Logout.
                session.Module.Shutdown(TimeSpan.FromSeconds(5));

                Assert.True(string.IsNullOrEmpty(session.Module.SessionId));
                Assert.Throws<InvalidOperationException>(() => session.Module.GetAllPhoneModels());
            }
        }
    }
}
