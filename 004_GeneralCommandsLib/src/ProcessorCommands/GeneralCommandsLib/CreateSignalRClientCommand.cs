using CommandLib;
using LogLib;
using ModelLib;
using ProcessorLib;
using SignalRBaseHubClientLib;
using System;
using System.Threading.Tasks;

namespace GeneralCommandsLib
{
    /// <summary>
    /// Command to create client on SignalR hub server of this application
    /// </summary>
    public class CreateSignalRClientCommand : Command
    {
        private readonly string _clientId;

        /// <summary>
        /// CreateSignalRClientCommand command constructor
        /// </summary>
        /// <param name="clientId">Client identifier</param>
        public CreateSignalRClientCommand(string clientId) : base(true)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// Method to execute command functionality
        /// </summary>
        public override void Do()
        {
            // ConnectAsync is async void, so Do returns at its first await and never sees whether
            // the connection succeeded; retries are handled inside it.
            ConnectAsync();
        }

        /// <summary>
        /// Method to start connection from this client to the SignalR hub server
        /// </summary>
        private async void ConnectAsync()
        {
            // Any exception while connecting, registering the callback or streaming lands in the
            // catch, which enqueues a new command with the same client id, so attempts repeat
            // until one completes.
            try
            {
                // Creating the SignalR client if this software is working as a SignalR client
                var hubClient = new HubClient("SignalR");
                using (var signalRClient = await hubClient.StartConnectionAsync())
                {
                    // DeleteSignalRClientCommand looks the client up as clientId + ":" +
                    // nameof(HubClient), so this key has to resolve to the same string.
                    this[_clientId + ":" + signalRClient.GetType().Name] = signalRClient;

                    // registering callback function from SignalR
                    signalRClient.Connection.On("ReceiveMessage", new[] { typeof(string), typeof(string) }, (args, state) =>
                    {
                        // Carriage returns and line feeds are stripped so a received value cannot
                        // split the log entry; a non-string argument becomes null.
                        for (int i = 0; i < args.Length; i++)
                            args[i] = (args[i] as string)?.Replace("\r", string.Empty).Replace("\n", string.Empty);
                        // The handler is registered with two string types, so args holds exactly
                        // the user and the message.
                        Log.Instance.Info($"[SignalR callback \"ReceiveMessage\"] user = {args[0]}, message = {args[1]}");
                        return Task.CompletedTask;
                    }, null);

                    // streaming data from the SignalR client to the SignalR server as asynchronous streaming:
                    // client -> server
                    await signalRClient.InvokeAsync("ProcessDto", new Dto(){ ClientId = _clientId, Data = 91 });
                    // client <- server
                    await signalRClient.SubscribeAsync<Dto>(arg =>
                    {
                        Log.Instance.Info($"[SignalR streaming callback] arg.Data = {arg.Data}");
                        // For client id "Machine1" the key is "machine:Machine1->MainProcessor".
                        var processor = Get<Processor>("machine:" + _clientId + "->MainProcessor");
                        var commandCreator = Get<ICommandFactory>("machine:Machine1->CommandCreator[StreamHandlersCommandsLib]");
                        processor?.Enqueue(commandCreator?.CreateCommand("OnSignalRResponseCommand", "Streaming", arg));
                   });
                }
            }
            catch
            {
                // Attempt to start again until it's connected.
                Get<Processor>("machine:" + _clientId + "->MainProcessor")?.Enqueue(new CreateSignalRClientCommand(_clientId));
            }
        }
    }
}
