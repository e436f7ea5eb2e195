/*
 * Drives ModuleMessageRouter directly, with no server. Each test registers an operation under a
 * new Guid and hands the router a wire-format result, as an incoming callback would. It then waits
 * for the converted Nokia.Omsi.Data object or expects the result call itself to throw. The router
 * is built with tracing turned off.
 */
namespace Nokia.Omsi.Framework.v20.Tests
{
    using System;
    using System.Diagnostics;
    using Nokia.Omsi.Internal.Messaging;
    using Nokia.Omsi.Internal.Messaging.Module.v20;
    using Nokia.Omsi.Internal.Utils;
    using Xunit;
    using Wire = Nokia.Omsi.Internal.Messaging.DataTypes;

    public class ModuleMessageRouterTests
    {
        /// <summary>
        /// Shared by the tests as the offered list: two versions, fw1 and fw2.
        /// </summary>
        private static readonly Wire.FirmwareVersion[] Offered =
        {
            new Wire.FirmwareVersion { firmwareVersionID = "fw1", version = "1.0" },
            new Wire.FirmwareVersion { firmwareVersionID = "fw2", version = "2.0" }
        };

        /// <summary>
        /// A known id picks the matching offered version as the default, while an empty id leaves
        /// DefaultFirmwareVersion null.
        /// </summary>
        [Theory]
        [InlineData("fw2", "fw2")]
        [InlineData("", null)]
        public void RecoveryUpdateInformationPicksTheDefaultFromTheOfferedVersions(string defaultId, string expectedDefaultId)
        {
            using (ModuleMessageRouter router = CreateRouter())
            {
                // The operation must be registered before the result arrives so the router has
                // something to complete.
                Guid actionId = Register<Nokia.Omsi.Data.UpdateInformation>(router);

                router.GetRecoveryUpdateInformationResult(actionId, new Wire.UpdateInformation { firmwareVersions = Offered, defaultFirmwareVersionID = defaultId, firmwareUpdateRecommended = 1 });

                Nokia.Omsi.Data.UpdateInformation result = router.WaitGetRecoveryUpdateInformationResult(actionId);
                Assert.Equal(new[] { "fw1", "fw2" }, Array.ConvertAll(result.FirmwareVersions, version => version.FirmwareVersionID));
                Assert.Equal(expectedDefaultId, result.DefaultFirmwareVersion == null ? null : result.DefaultFirmwareVersion.FirmwareVersionID);
                // A firmwareUpdateRecommended value of 1 maps to
                // FirmwareUpdateRecommended.Recommended.
                Assert.Equal(FirmwareUpdateRecommended.Recommended, result.FirmwareUpdateRecommended);
            }
        }

        [Fact]
        public void DefaultFirmwareThatIsNotOfferedIsRejected()
        {
            using (ModuleMessageRouter router = CreateRouter())
            {
                Guid actionId = Register<Nokia.Omsi.Data.UpdateInformation>(router);

                // A default id missing from the offered list is rejected. With no list at all,
                // even "fw1" is rejected.
                Assert.Throws<ArgumentException>(() => router.GetRecoveryUpdateInformationResult(actionId, new Wire.UpdateInformation { firmwareVersions = Offered, defaultFirmwareVersionID = "fw3" }));
                Assert.Throws<ArgumentException>(() => router.GetRecoveryUpdateInformationResult(actionId, new Wire.UpdateInformation { defaultFirmwareVersionID = "fw1" }));
            }
        }

        [Fact]
        public void PhoneModelWithoutAnImageIsListed()
        {
            using (ModuleMessageRouter router = CreateRouter())
            {
                Guid actionId = Register<System.Collections.Generic.IList<Nokia.Omsi.Data.PhoneModelInformation>>(router);

                // The wire model carries no modelImage.
                router.GetAllPhoneModelsResult(actionId, new[] { new Wire.PhoneModelInformation { modelName = "Nokia 6300", supportedFunctions = new Wire.FunctionSupport() } });

                // A missing image becomes a null ModelImage rather than an error.
                Assert.Null(router.WaitGetAllPhoneModelsResult(actionId)[0].ModelImage);
            }
        }

        private static ModuleMessageRouter CreateRouter()
        {
            // SourceLevels.Off silences the tracer for these tests.
            return new ModuleMessageRouter(new ThreadSafeTracer("Tests", SourceLevels.Off, 0), "http://localhost:1/ModuleInterfaceSOAP", 0);
        }

        /// <summary>
        /// Registers parameters carrying only the action id, with no progress delegate or async
        /// result. T must match the type the router's matching Wait method returns.
        /// </summary>
        private static Guid Register<T>(ModuleMessageRouter router)
        {
            Guid actionId = Guid.NewGuid();
            router.Operations.RegisterOperation(new MessageRoutingParameters<T>(actionId));
            return actionId;
        }
    }
}
