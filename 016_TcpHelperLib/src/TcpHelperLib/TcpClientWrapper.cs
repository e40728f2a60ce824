using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SerializationLib;

namespace TcpHelperLib
{
    /// <summary>
    /// One TCP connection
    /// </summary>
    public class TcpClientWrapper
    {
        private readonly TcpClient _client;

        internal TcpClientWrapper(TcpClient client)
        {
            _client = client;
            // read once, so that it is the same object each time for this connection
            RemoteEndPoint = client?.Client.RemoteEndPoint;
        }

        public bool IsConnected => _client?.Connected ?? false;

        public EndPoint RemoteEndPoint { get; }

        internal NetworkStream Stream => _client.GetStream();

        public Task SendAsync(string s) => SendAsync(s.ToBytes());

        public Task SendAsync(byte[] bytes) => Stream.WriteAsync(bytes, 0, bytes.Length);

        internal void Close() => _client.Dispose();
    }
}
