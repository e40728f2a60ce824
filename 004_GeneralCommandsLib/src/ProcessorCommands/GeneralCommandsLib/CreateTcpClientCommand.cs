using CommandLib;
using LogLib;
using ProcessorLib;
using SerializationLib;
using System;
using System.Collections.Generic;
using System.Threading;
using TcpHelperLib;

namespace GeneralCommandsLib
{
    /// <summary>
    /// Command to create TCP client to communicate to another application/server
    /// </summary>
    public class CreateTcpClientCommand : Command
    {
        private readonly string _clientId;
        /// <summary>
        /// Set on the first received chunk and never reset here, so only that first chunk is
        /// treated as the server greeting.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// CreateTcpClientCommand command constructor
        /// </summary>
        /// <param name="clientId">TCP client identifier</param>
        public CreateTcpClientCommand(string clientId) : base(true)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// Method to execute command functionality
        /// </summary>
        public override void Do()
        {
            // ProcessingOfReceivedBytes is the callback for every chunk this connection receives.
            ConnectAsync(new TcpHelper(ProcessingOfReceivedBytes, "Tcp"));
        }

        /// <summary>
        /// Function to start TCP client connection
        /// </summary>
        /// <param name="tcpHelper">TCP client agent</param>
        private async void ConnectAsync(TcpHelper tcpHelper)
        {
            // Creating the TCP client if this software is working as a TCP client
            var tcpClientWrapper = await tcpHelper.Connect();
            if (tcpClientWrapper.IsConnected)
            {
                // DeleteTcpClientCommand reads the key ending in ":Client1", so it finds this
                // wrapper only when tcpHelper.Id is "Client1", e.g.
                // "Machine1:TcpClientWrapper:Client1".
                this[_clientId + ":" + tcpClientWrapper.GetType().Name + ":" + tcpHelper.Id] = tcpClientWrapper;
            }
            else
            {
                // A failed connect enqueues a fresh command, so connecting is retried until it
                // succeeds.
                Get<Processor>("machine:" + _clientId + "->MainProcessor")?.Enqueue(new CreateTcpClientCommand(_clientId));
            }
        }

        /// <summary>
        /// Function to be called on chunk of bytes received from the TCP-server
        /// </summary>
        /// <param name="timestamp">Timestamp when the bytes are received</param>
        /// <param name="receivedBytes">Received bytes</param>
        /// <param name="clientWrapper">TCP client instance</param>
        /// <param name="dctState">This application state</param>
        /// <returns></returns>
        private ProcessingResult ProcessingOfReceivedBytes(DateTime timestamp, List<byte> receivedBytes, TcpClientWrapper clientWrapper, StateProperties dctState)
        {
            // This is first call on the server with client name after ic client connection to TCP-server
            if (!_isConnected)
            {
                // The greeting is answered with a RegisterClient JSON message instead of being
                // parsed as a command response.
                _isConnected = true;
                Log.Instance.Info($"[{Name}] TCP Client \"{Id}\" is connected to Server {clientWrapper.RemoteEndPoint}: {receivedBytes.ToStr()}");
                return new ProcessingResult() {StringToSendBack = new { Action = "RegisterClient", Args = new { clientId = _clientId } }.JSerialize()};
            }

            var result = receivedBytes?.ToObject<ResponseOnCommandRemoteCall>();
            // Returning null sends nothing back to the server.
            if (result == null)
                return null;

            Log.Instance.Info($"Received response on command \"{result.CommandId}\"");
            // A caller waiting on this command registers an AutoResetEvent under
            // "command:<id>:AutoResetEvent"; without one, the response is handled as unsolicited.
            var areWait = Get<AutoResetEvent>("command:" + result.CommandId + ":AutoResetEvent");
            if (areWait != null)
            {
                // The result is stored before Set so the woken waiter can read it.
                this[$"command:{result.CommandId}:Result"] = result.Data;
                areWait.Set();
            }
            else
            {
                var processor = Get<Processor>($"machine:{_clientId}->MainProcessor");
                var commandCreator = Get<ICommandFactory>("machine:Machine1->CommandCreator[StreamHandlersCommandsLib]");
                processor?.Enqueue(commandCreator?.CreateCommand("OnTcpResponseCommand", result));
            }
            
            return null;
        }
    }
}
