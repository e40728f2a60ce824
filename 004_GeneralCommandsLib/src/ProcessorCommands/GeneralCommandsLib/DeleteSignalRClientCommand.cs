using CommandLib;
using SignalRBaseHubClientLib;

namespace GeneralCommandsLib
{
    /// <summary>
    /// Function to shut down a client on SignalR server
    /// </summary>
    public class DeleteSignalRClientCommand : Command
    {
        private readonly string _clientId;

        /// <summary>
        /// DeleteSignalRClientCommand command constructor
        /// </summary>
        /// <param name="clientId"></param>
        public DeleteSignalRClientCommand(string clientId) : base(true)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// Method to execute command functionality
        /// </summary>
        public override void Do()
        {
            // Finishing our client to SignalR server
            var signalRClient = Get<HubClient>(_clientId + ":" + nameof(HubClient));
            // Wait blocks until the Unsubscribe call completes; if no client is registered under
            // this key, nothing is sent.
            signalRClient?.InvokeAsync("Unsubscribe").Wait();
        }
    }
}
