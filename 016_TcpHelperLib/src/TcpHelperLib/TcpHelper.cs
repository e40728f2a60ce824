using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ConfigurationLib;
using LogLib;
using SerializationLib;

namespace TcpHelperLib
{
    /// <summary>
    /// Function to be called on each chunk of bytes received; a non-null result is sent back on the same connection
    /// </summary>
    public delegate ProcessingResult ProcessingDlgt(DateTime timestamp, List<byte> receivedBytes, TcpClientWrapper clientWrapper, StateProperties stateProperties);

    /// <summary>
    /// TCP server (Listen, Stop) or client (Connect) on the host and port of a settings section
    /// </summary>
    public class TcpHelper
    {
        private const int BufferSize = 65536;
        private static readonly TimeSpan RetryPause = TimeSpan.FromSeconds(1);

        private readonly ProcessingDlgt _processing;
        private readonly StateProperties _stateProperties;
        private readonly IPEndPoint _endPoint;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private TcpListener _listener;

        public string Id { get; }

        /// <summary>
        /// TcpHelper constructor
        /// </summary>
        /// <param name="processing">Function to be called on received bytes</param>
        /// <param name="configName">Settings section with "host", "port" and optional "id"</param>
        /// <param name="stateProperties">Handed on to the processing function</param>
        public TcpHelper(ProcessingDlgt processing, string configName, StateProperties stateProperties = null)
        {
            _processing = processing;
            _stateProperties = stateProperties;

            var configuration = new Configuration();
            Id = configuration.Get($"{configName}:id") ?? configName;
            _endPoint = new IPEndPoint(IPAddress.Parse(configuration.Get($"{configName}:host")), configuration.Get<int>($"{configName}:port"));
        }

        /// <summary>
        /// Starts listening and returns at once; each new connection gets a greeting first
        /// </summary>
        public void Listen()
        {
            _listener = new TcpListener(_endPoint);
            _listener.Start();
            Log.Instance.Info($"[TcpHelper] \"{Id}\" listens on {_endPoint}");
            Task.Run(AcceptAsync);
        }

        /// <summary>
        /// Stops listening and closes the connections
        /// </summary>
        public void Stop()
        {
            _cts.Cancel();
            _listener?.Stop();
        }

        /// <summary>
        /// Connects to the server; IsConnected of the result says whether that worked
        /// </summary>
        public async Task<TcpClientWrapper> Connect()
        {
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(_endPoint.Address, _endPoint.Port);
            }
            catch (Exception e)
            {
                client.Dispose();
                Log.Instance.Warning($"[TcpHelper] \"{Id}\" failed to connect to {_endPoint}: {e.Message}");
                await Task.Delay(RetryPause);
                return new TcpClientWrapper(null);
            }

            var clientWrapper = new TcpClientWrapper(client);
            _ = ReceiveAsync(clientWrapper, null);
            return clientWrapper;
        }

        private async Task AcceptAsync()
        {
            try
            {
                while (true)
                {
                    var clientWrapper = new TcpClientWrapper(await _listener.AcceptTcpClientAsync(_cts.Token));
                    // the server speaks first: the client answers it
                    _ = ReceiveAsync(clientWrapper, $"Connected to {Id}");
                }
            }
            catch (Exception e)
            {
                if (!_cts.IsCancellationRequested)
                    Log.Instance.Error($"[TcpHelper] \"{Id}\" stopped accepting connections. ", e);
            }
        }

        private async Task ReceiveAsync(TcpClientWrapper clientWrapper, string greeting)
        {
            var buffer = new byte[BufferSize];
            try
            {
                if (greeting != null)
                    await clientWrapper.SendAsync(greeting);

                int count;
                while ((count = await clientWrapper.Stream.ReadAsync(buffer, _cts.Token)) > 0)
                {
                    var receivedBytes = buffer.Take(count).ToList();
                    Log.Instance.Debug($"[TcpHelper] \"{Id}\" received from {clientWrapper.RemoteEndPoint}: {receivedBytes.ToStr()}");

                    ProcessingResult result = null;
                    try
                    {
                        result = _processing(DateTime.Now, receivedBytes, clientWrapper, _stateProperties);
                    }
                    catch (Exception e)
                    {
                        Log.Instance.Error($"[TcpHelper] \"{Id}\" failed to process bytes from {clientWrapper.RemoteEndPoint}. ", e);
                    }

                    if (result != null)
                        await clientWrapper.SendAsync(result.BytesToSendBack);
                }
            }
            catch (Exception e)
            {
                if (!_cts.IsCancellationRequested)
                    Log.Instance.Warning($"[TcpHelper] \"{Id}\" lost connection to {clientWrapper.RemoteEndPoint}: {e.Message}");
            }
            finally
            {
                clientWrapper.Close();
            }
        }
    }
}
