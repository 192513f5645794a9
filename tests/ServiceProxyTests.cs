/*
 * Starts and stops a service process through a LoginFixture made outside any class fixture, and
 * checks Login's argument checks on a proxy that is never started.
 */
using System;
using System.Windows.Forms;
using Telmelia.Lk.Api.Ui;
using Xunit;

namespace Telmelia.Lk.Api.Tests
{
    public class ServiceProxyTests
    {
        [Fact]
        public void StartLoginAndStopRunTheServiceProcess()
        {
            var login = new LoginFixture();
            // Single needs exactly one running service process, so one left over from an earlier
            // test fails this assertion.
            Assert.Single(Service.Running());
            Assert.Equal("Projects", login.LoginScope.Infos[0].Name);

            login.Dispose();
            Assert.True(login.Proxy.IsDisposed);
            Assert.True(Service.Stopped());
        }

        [Fact]
        public void LoginRefusesAnEmptyProgramModeAndAZeroWindowHandle()
        {
            using (var form = new Form())
            {
                var proxy = new ServiceProxy(Service.Installation);
                Assert.Throws<ArgumentException>(() => proxy.Login(string.Empty, form.Handle.ToInt64()));
                Assert.Throws<ArgumentNullException>(() => proxy.Login("Standard", 0));
            }
        }
    }
}
