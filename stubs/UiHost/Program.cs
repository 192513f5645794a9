// Stand-in for the Lk application's API service host (Telmelia.Lk.Api.Service.UiHost.exe), which
// cannot be had here: it hosts IApiService on the named pipe that ServiceProxy connects to.
using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Service.UiHost
{
    /// <summary>
    /// Hosts the service until Shutdown; its first argument is the installation folder.
    /// </summary>
    public static class Program
    {
        #region Fields

        private const string PublicPipe = @"telmelia\lk\api\service";
        private const string InnerPipe = @"telmelia\lk\api\inner";

        #endregion

        #region Main

        public static void Main(string[] args)
        {
            // Mono's named-pipe listener writes a line to the console for each connection.
            Console.SetOut(TextWriter.Null);
            var service = new ApiService(args.Length > 0 ? args[0] : Environment.CurrentDirectory);
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue };
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IApiService), binding, new Uri("net.pipe://localhost/telmelia/lk/api/service"), new Uri("net.pipe://localhost/telmelia/lk/api/inner"));
            host.Open();
            new Thread(Relay) { IsBackground = true }.Start();

            service.Stopping.WaitOne();
            host.Close();
        }

        #endregion

        #region Relay

        /// <summary>
        /// Owns the public pipe and hands each connection on to the service's inner pipe; Mono's own
        /// listener resets a connection that comes right after the previous reply.
        /// </summary>
        private static void Relay()
        {
            var pipe = NewPublicPipe();
            while (true)
            {
                pipe.WaitForConnection();
                var connected = pipe;
                pipe = NewPublicPipe();
                Task.Run(() => Serve(connected));
            }
        }

        private static NamedPipeServerStream NewPublicPipe()
        {
            return new NamedPipeServerStream(PublicPipe, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        /// <summary>
        /// Mono's inner listener closes and reopens its pipe between connections, and drops one that
        /// comes in just then; such a connection is made again and sent what the client has sent, while
        /// the client is still there.
        /// </summary>
        private static void Serve(NamedPipeServerStream outer)
        {
            var gate = new object();
            var sent = new MemoryStream();
            var inner = ConnectInner(sent);
            var client = Task.Run(() =>
            {
                var buffer = new byte[4096];
                int count;
                while ((count = outer.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (gate)
                    {
                        sent.Write(buffer, 0, count);
                        try
                        {
                            inner.Write(buffer, 0, count);
                        }
                        catch (Exception)
                        {
                            // The next connection is sent this too.
                        }
                    }
                }
            });

            int first;
            while ((first = ReadFirst(inner)) < 0 && !client.IsCompleted)
            {
                lock (gate)
                {
                    inner.Dispose();
                    inner = ConnectInner(sent);
                }
            }

            using (outer)
            using (inner)
            {
                if (first >= 0)
                {
                    outer.WriteByte((byte)first);
                    inner.CopyTo(outer);
                }
            }
        }

        private static NamedPipeClientStream ConnectInner(MemoryStream sent)
        {
            var inner = new NamedPipeClientStream(".", InnerPipe, PipeDirection.InOut);
            inner.Connect();
            sent.WriteTo(inner);
            return inner;
        }

        /// <summary>
        /// The service's first byte, or -1 when it dropped the connection.
        /// </summary>
        private static int ReadFirst(Stream inner)
        {
            try
            {
                return inner.ReadByte();
            }
            catch (IOException)
            {
                return -1;
            }
        }

        #endregion
    }
}
