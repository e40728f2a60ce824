// Part of the stand-in SignalR hub (see Program.cs).
using System;
using System.Collections.Concurrent;
using System.Threading.Channels;
using System.Threading.Tasks;
using DtoProviderLib;
using LogLib;
using Microsoft.AspNetCore.SignalR;
using ModelLib;

namespace SignalRHub
{
    public class DtoHub : Hub
    {
        private static readonly ConcurrentDictionary<string, Subscriber> _subscribers = new ConcurrentDictionary<string, Subscriber>();

        public async Task ProcessDto(Dto dto)
        {
            Log.Instance.Info($"[DtoHub] ProcessDto: {dto.ClientId} {dto.Data}");
            await Clients.Caller.SendAsync("ReceiveMessage", dto.ClientId, $"Dto {dto.Data} received");
        }

        public ChannelReader<Dto> Subscribe()
        {
            Log.Instance.Info($"[DtoHub] Subscribe: {Context.ConnectionId}");
            var subscriber = _subscribers.GetOrAdd(Context.ConnectionId, _ => new Subscriber());
            DtoEventProvider.Instance.Add(subscriber);
            return subscriber.Channel.Reader;
        }

        public void Unsubscribe()
        {
            Log.Instance.Info($"[DtoHub] Unsubscribe: {Context.ConnectionId}");
            End(Context.ConnectionId);
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            End(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }

        private static void End(string connectionId)
        {
            if (!_subscribers.TryRemove(connectionId, out var subscriber))
                return;
            DtoEventProvider.Instance.Remove(subscriber);
            subscriber.Channel.Writer.TryComplete();
        }

        private class Subscriber : StreamingDataProviderLib.IClientProxy
        {
            public Channel<Dto> Channel { get; } = System.Threading.Channels.Channel.CreateUnbounded<Dto>();

            public void Notify(object data) => Channel.Writer.TryWrite((Dto)data);

            public bool IsValid => true;

            public bool IsEqual(StreamingDataProviderLib.IClientProxy clientProxy) => ReferenceEquals(this, clientProxy);
        }
    }
}
