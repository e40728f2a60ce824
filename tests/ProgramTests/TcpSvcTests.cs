using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SerializationLib;
using TcpHelperLib;
using TcpSvc;
using Xunit;

namespace ProgramTests
{
    public class TcpSvcTests
    {
        [Fact]
        public async Task TcpSvc_StreamsDtoEventsToRegisteredClientUntilUnregistered()
        {
            var server = new TcpHelper(ProgramTcpSvc.ProcessRequest, "Tcp", null);
            server.Listen();
            try
            {
                var received = new BlockingCollection<string>();
                var client = new TcpHelper((timestamp, bytes, clientWrapper, state) => { received.Add(bytes.ToStr()); return null; }, "Tcp");
                var connection = await client.Connect();
                Assert.True(connection.IsConnected);
                Assert.True(received.TryTake(out var greeting, 5000));
                Assert.StartsWith("Connected to ", greeting);

                await connection.SendAsync(new { Action = "Unknown", Args = new { clientId = "test" } }.JSerialize());
                Assert.False(received.TryTake(out _, 500));

                await connection.SendAsync(new { Action = "RegisterClient", Args = new { clientId = "test" } }.JSerialize());
                Assert.True(received.TryTake(out var streamed, 5000));
                Assert.StartsWith("{\"CommandId\":\"Streaming\",\"Data\":{\"ClientId\":\"DtoEventProvider\",\"Data\":", streamed);

                await connection.SendAsync(new { Action = "UnregisterClient", Args = new { clientId = "test" } }.JSerialize());
                Thread.Sleep(500);
                while (received.TryTake(out _)) { }
                Assert.False(received.TryTake(out _, 3000));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
