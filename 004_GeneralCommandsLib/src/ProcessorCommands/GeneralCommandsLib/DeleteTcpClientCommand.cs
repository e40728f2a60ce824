using CommandLib;
using SerializationLib;
using TcpHelperLib;

namespace GeneralCommandsLib
{
    /// <summary>
    /// Command to send bytes to TCP-server that this client is gone
    /// </summary>
    public class DeleteTcpClientCommand : Command
    {
        private readonly string _clientId;

        /// <summary>
        /// DeleteTcpClientCommand command constructor
        /// </summary>
        /// <param name="clientId">TCP client identifier</param>
        public DeleteTcpClientCommand(string clientId) : base(true)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// Method to execute command functionality
        /// </summary>
        public override void Do()
        {
            // Sending byte array message thru TCP-connection to the server when this software is stopping
            var tcpClient = Get<TcpClientWrapper>(_clientId + ":" + nameof(TcpClientWrapper) + ":Client1");
            // The UnregisterClient message mirrors the RegisterClient greeting; SendAsync is not
            // awaited, so Do can return before the bytes are sent.
            tcpClient?.SendAsync(new ProcessingResult(){StringToSendBack = new { Action = "UnregisterClient", Args = new { clientId = _clientId } }.JSerialize() }.BytesToSendBack);
        }
    }
}
