/*
 * Starts the API service as a separate process, connects to it over a local named pipe and shuts
 * it down again. Start has ServiceRunTimeStarter pick or copy the service executable and launches
 * it. Login and Stop both need a started process: they poll the pipe with pings until the service
 * answers or 20 seconds pass. Stop asks the service to shut down and kills the process if that
 * fails. Disposing the proxy calls Stop.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

using Telmelia.Lk.Api.Core;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Ui
{
    public class ServiceProxy : Disposable
    {
        #region private Fields
        private readonly string _installationPath;
        private readonly string _args;
        /// <summary>
        /// Null until Start runs and again after a successful Stop; every member that talks to the
        /// service depends on it.
        /// </summary>
        private Process _serviceProcess;
        #endregion

        #region Constructors

        public ServiceProxy(string installationPath, string args = "")
        {
            if (string.IsNullOrEmpty(installationPath))
            {
                throw new ArgumentException("installationPath");
            }

            _installationPath = installationPath;
            _args = args;
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            Stop();
            base.Dispose(true);
        }

        #endregion

        #region Internal Script

        private IApiService GetAvailableService()
        {
            if (_serviceProcess == null)
            {
                throw new Exception("Service process not initialized.");
            }

            IApiService service = null;
            // Starts out unsuccessful, so if the loop times out without any ping the check below
            // throws.
            BaseResponse responseCheck = new CoreObjectResponse() { Success = false };

            var startTime = DateTime.Now;

            // Retries every 200 ms for up to 20 seconds, but only while the pipe endpoint does not
            // exist yet; any other exception propagates, and the first ping that returns ends the
            // loop whether it succeeded or not.
            do
            {
                if (_serviceProcess == null)
                {
                    Thread.Sleep(200);
                    continue;
                }

                try
                {
                    // A new channel factory is built on each attempt.
                    service = GetServiceLocal();
                    responseCheck = service.Ping();
                }
                catch (EndpointNotFoundException)
                {
                    Thread.Sleep(200);
                    continue;
                }
                break;

            } while ((DateTime.Now - startTime).TotalMilliseconds < 20000);



            if (!responseCheck.Success)
            {
                throw new Exception("Service process not available.");
            }

            return service;
        }

        public void Start()
        {
            var serviceTempPath = new ServiceRunTimeStarter(_installationPath).LocalizeFiles();

            // The installation path is quoted so spaces survive, e.g. "C:\My App" with args "/x"
            // gives "\"C:\My App\" /x".
            string args = "\"" + _installationPath + "\"";
            if (_args.Length > 0)
            {
                args += " " + _args;
            }

            // Set in this process's environment before the service starts, so the started process
            // can learn which application launched it.
            Environment.SetEnvironmentVariable("APIv3StarterApp", System.Windows.Forms.Application.ExecutablePath, EnvironmentVariableTarget.Process);

            ProcessStartInfo startInfo = new ProcessStartInfo(serviceTempPath) { UseShellExecute = true, Arguments = args };
            _serviceProcess = Process.Start(startInfo);
        }

        public void Stop()
        {
            if (_serviceProcess == null)
            {
                return;
            }

            // Blocks for up to 20 seconds while waiting for the service to answer.
            var service = GetAvailableService();
            BaseResponse baseResponse = new AsyncServiceCall().WrapAsync(() => service.Shutdown());
            if (!baseResponse.Success)
            {
                // After a failed shutdown the process is killed and the field is left set, so a
                // later Stop tries again.
                _serviceProcess.Kill();
                throw new Exception(baseResponse.ErrorMessage);
            }

            _serviceProcess.Dispose();
            _serviceProcess = null;
        }

        private IApiService GetServiceLocal()
        {
            var serverAddress = new Uri("net.pipe://localhost/telmelia/lk/api/service");
            // The pipe has no security, size limits set to the maximum so large messages pass,
            // streamed transfer and a send timeout of almost a day for long operations.
            var binding = new NetNamedPipeBinding()
            {
                SendTimeout = new TimeSpan(23, 59, 59),
                TransferMode = TransferMode.Streamed,
                OpenTimeout = new TimeSpan(0, 1, 0),
                CloseTimeout = new TimeSpan(0, 1, 0),
                ReceiveTimeout = new TimeSpan(0, 10, 0),
                ReaderQuotas = new XmlDictionaryReaderQuotas()
                {
                    MaxDepth = int.MaxValue,
                    MaxStringContentLength = int.MaxValue,
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue
                },
                MaxReceivedMessageSize = int.MaxValue,
                Security =
                {
                    Mode = NetNamedPipeSecurityMode.None
                }
            };

            ChannelFactory<IApiService> channelFactory = new ChannelFactory<IApiService>(binding, new EndpointAddress(serverAddress));
            channelFactory.Open();
            return channelFactory.CreateChannel();
        }

        public LoginScopeUi Login(string programMode, long uiHandle)
        {
            if (string.IsNullOrEmpty(programMode))
            {
                throw new ArgumentException("programMode");
            }

            // A zero handle is rejected.
            if (uiHandle == 0)
            {
                throw new ArgumentNullException("uiHandle");
            }

            var service = GetAvailableService();
            CoreObjectResponse coreObjectResponse = new AsyncServiceCall().WrapAsync(() => service.Login(new LoginRequestBase() {
                Verbose = true,
                ProgramMode = programMode,
                InstallationPath = _installationPath,
                UiHandle = uiHandle
            }));
            if (coreObjectResponse.Success)
            {
                // The returned scope uses the same channel that passed the ping.
                return new LoginScopeUi(service, coreObjectResponse.NewCoreObjectId);
            }

            throw new Exception("Creating LoginScope failed: " + coreObjectResponse.ErrorMessage);
        }

        #endregion
    }
}
