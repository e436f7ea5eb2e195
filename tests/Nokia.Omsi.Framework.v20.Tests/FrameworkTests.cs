/*
 * Checks the lifetime rules of OmsiFramework and NasOmsiFramework without the shared fixture.
 * OmsiFramework loads NSL on the first GetModule, keeps handing out the same module, and counts
 * references across framework instances. After Dispose, every call throws.
 */
namespace Nokia.Omsi.Framework.v20.Tests
{
    using System;
    using Nokia.Omsi.Framework.v20;
    using Nokia.Omsi.Module.v20;
    using Xunit;

    public class FrameworkTests
    {
        [Fact]
        public void OmsiFrameworkLoadsTheNslFromTheServiceFileAndHandsOutItsInterfaces()
        {
            OmsiFramework framework = new OmsiFramework();
            Assert.False(framework.IsNslLoaded);

            // The first GetModule is what loads NSL, as the IsNslLoaded checks on either side
            // show.
            OmsiModule module = framework.GetModule();

            Assert.True(framework.IsNslLoaded);
            Assert.Same(module, framework.GetModule());
            Assert.NotNull(framework.GetOmsiExtended());
            Assert.NotNull(framework.GetDataPackageManagement());
            Assert.NotNull(framework.GetDownloadManager());
            // The count is shared across framework instances. A second framework raises it to 2,
            // and disposing that framework brings it back to 1.
            Assert.Equal(1, framework.GetNslReferenceCount());
            using (OmsiFramework second = new OmsiFramework())
            {
                second.GetModule();
                Assert.Equal(2, framework.GetNslReferenceCount());
            }

            Assert.Equal(1, framework.GetNslReferenceCount());
            framework.Dispose();
            // After Dispose, both getting the module and reading the count throw
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => framework.GetModule());
            Assert.Throws<ObjectDisposedException>(() => framework.GetNslReferenceCount());
        }

        [Fact]
        public void NasOmsiFrameworkWithoutParametersTakesTheServiceFileEndpoints()
        {
            // With no constructor arguments, the test expects GetModule and GetOmsiExtended to
            // succeed with no endpoints passed in.
            using (NasOmsiFramework framework = new NasOmsiFramework())
            {
                Assert.NotNull(framework.GetModule());
                Assert.NotNull(framework.GetOmsiExtended());
            }
        }

        [Fact]
        public void NasOmsiFrameworkRejectsWrongParameters()
        {
            // This combination of port 8000, a URL and a null third argument is rejected with
            // ArgumentException at GetModule.
            Assert.Throws<ArgumentException>(() => new NasOmsiFramework().GetModule(8000, "http://localhost:1/ModuleInterfaceSOAP", null));
        }
    }
}
