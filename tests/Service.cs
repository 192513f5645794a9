using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telmelia.Lk.Api.Ui;
using Xunit;

// The service listens on one fixed pipe, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telmelia.Lk.Api.Tests
{
    /// <summary>
    /// The stand-in's installation folder from the build, and its running processes.
    /// </summary>
    public static class Service
    {
        public static readonly string Installation = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../build/install"));

        /// <summary>
        /// The command lines of the running service processes.
        /// </summary>
        public static string[] Running()
        {
            return Directory.GetDirectories("/proc").Select(folder =>
            {
                try
                {
                    return File.ReadAllText(Path.Combine(folder, "cmdline"));
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }).Where(commandLine => commandLine.Contains("Telmelia.Lk.Api.Service.UiHost.exe")).ToArray();
        }

        /// <summary>
        /// Waits up to 10 seconds for the service processes to end.
        /// </summary>
        public static bool Stopped()
        {
            for (var wait = 0; wait < 100 && Running().Any(); wait++)
            {
                Thread.Sleep(100);
            }

            return !Running().Any();
        }
    }

    /// <summary>
    /// One service of the build's installation, started and logged in with a real window.
    /// </summary>
    public class LoginFixture : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly ServiceProxy Proxy;
        public readonly LoginScopeUi LoginScope;

        public LoginFixture() : this(Service.Installation)
        {
        }

        internal LoginFixture(string installation)
        {
            // A service that is still ending would remove the pipe of the new one.
            Assert.True(Service.Stopped());
            Proxy = new ServiceProxy(installation);
            Proxy.Start();
            LoginScope = Proxy.Login("Standard", Form.Handle.ToInt64());
        }

        public void Dispose()
        {
            Proxy.Dispose();
            Form.Dispose();
        }
    }
}
