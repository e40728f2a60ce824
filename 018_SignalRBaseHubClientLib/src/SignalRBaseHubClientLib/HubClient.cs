using System;
using System.Threading.Tasks;
using ConfigurationLib;
using LogLib;
using Microsoft.AspNetCore.SignalR.Client;

namespace SignalRBaseHubClientLib
{
    /// <summary>
    /// SignalR client of the hub whose URL is in a settings section
    /// </summary>
    public class HubClient : IDisposable
    {
        private const string StreamMethod = "Subscribe";
        private static readonly TimeSpan RetryPause = TimeSpan.FromSeconds(1);

        private readonly string _url;

        public HubConnection Connection { get; }

        /// <summary>
        /// HubClient constructor
        /// </summary>
        /// <param name="configName">Settings section with the hub's "url"</param>
        public HubClient(string configName)
        {
            _url = new Configuration().Get($"{configName}:url");
            Connection = new HubConnectionBuilder().WithUrl(_url).Build();
        }

        /// <summary>
        /// Starts the connection and returns this client, or throws after a short pause
        /// </summary>
        public async Task<HubClient> StartConnectionAsync()
        {
            try
            {
                await Connection.StartAsync();
                return this;
            }
            catch (Exception e)
            {
                Log.Instance.Warning($"[HubClient] failed to connect to {_url}: {e.Message}");
                await Task.Delay(RetryPause);
                throw;
            }
        }

        /// <summary>
        /// Invokes a hub method and returns its result
        /// </summary>
        public Task<object> InvokeAsync(string method, params object[] args) => Connection.InvokeCoreAsync<object>(method, args);

        /// <summary>
        /// Reads the hub's stream, calling back for each item until the stream ends
        /// </summary>
        public async Task SubscribeAsync<T>(Action<T> onItem)
        {
            await foreach (var item in Connection.StreamAsync<T>(StreamMethod))
                onItem(item);
        }

        public void Dispose() => Connection.DisposeAsync().AsTask().Wait();
    }
}
