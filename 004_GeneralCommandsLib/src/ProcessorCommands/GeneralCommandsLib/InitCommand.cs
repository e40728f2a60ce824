using CommandLib;
using ProcessorLib;

namespace GeneralCommandsLib
{
    /// <summary>
    /// Command to init external data connections to remote applications/servers
    /// </summary>
    public class InitCommand : Command
    {
        private readonly string _clientId;

        /// <summary>
        /// InitCommand command constructor
        /// </summary>
        public InitCommand(string clientId) : base(true)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// Method to execute command functionality
        /// </summary>
        public override void Do()
        {
            // If no processor is registered under this key, neither client is created; both
            // commands are enqueued in one EnqueueParallel call.
            Get<Processor>("machine:" + _clientId + "->MainProcessor")?.EnqueueParallel(
                // Creating TCP client to communicate with TCP server
                new CreateTcpClientCommand(_clientId),
                // Creating SignalR client to communicate with SignalR server
                new CreateSignalRClientCommand(_clientId));
        }
    }
}
