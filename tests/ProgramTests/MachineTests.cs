using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using CommandLib;
using CommandsAssemblyLoaderLib;
using ConfigurationLib;
using MachineLib;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using SignalRBaseHubClientLib;
using SignalRHub;
using TcpHelperLib;
using TcpSvc;
using Xunit;
using static ProgramTests.TestLog;

namespace ProgramTests
{
    /// <summary>
    /// A Machine of testhost.config.json against TcpSvc's request handling and the stand-in hub, both on 127.0.0.1
    /// </summary>
    public class MachineTests : IDisposable
    {
        private readonly TcpHelper _tcpSvc = new TcpHelper(ProgramTcpSvc.ProcessRequest, "Tcp", null);
        private readonly WebApplication _hub = ProgramSignalRHub.Build(new Uri(new Configuration().Get("SignalR:url")).GetLeftPart(UriPartial.Authority));
        private readonly int _start = Lines().Length;

        public MachineTests()
        {
            _tcpSvc.Listen();
            _hub.Start();
        }

        public void Dispose()
        {
            _hub.StopAsync().Wait();
            _hub.DisposeAsync().AsTask().Wait();
            _tcpSvc.Stop();
        }

        private bool Logged(string text) => WaitFor(() => Lines().Skip(_start).Any(l => l.Contains(text)));

        [Fact]
        public void Machine_HandlesTcpAndSignalRStreams()
        {
            using (new Machine(0, "generalCommands", "streamHandlersCommands"))
            {
                Assert.True(Logged("Tcp Streaming: Received object of type ModelLib.Dto: DtoEventProvider "));
                Assert.True(Logged("[SignalR callback \"ReceiveMessage\"] user = Machine1, message = Dto 91 received"));
                Assert.True(Logged("SignalR Streaming: Received object of type ModelLib.Dto: DtoEventProvider "));
                Assert.True(Logged("[DtoHub] ProcessDto: DtoEventProvider "));
            }
        }

        [Fact]
        public void Machine_Dispose_UnregistersFromTcpSvcAndUnsubscribesFromHub()
        {
            using (new Machine(0, "generalCommands", "streamHandlersCommands"))
            {
                Assert.True(Logged("Tcp Streaming: Received object"));
                Assert.True(Logged("SignalR Streaming: Received object"));
            }

            Assert.True(Logged("[DtoHub] Unsubscribe: "));
            Assert.True(WaitFor(() => State.Instance.Get<HubClient>("Machine1:HubClient").Connection.State == HubConnectionState.Disconnected));
            Thread.Sleep(500);
            Func<int> streamed = () => Lines().Count(l => l.Contains("Received response on command \"Streaming\"") || l.Contains("[SignalR streaming callback]"));
            var before = streamed();
            Thread.Sleep(4500);
            Assert.Equal(before, streamed());
        }

        [Fact]
        public void CommandsAssemblyLoader_CreatesCommandsOfTheLoadedLibrary()
        {
            var general = new CommandsAssemblyLoader().Load(Path.Combine(Directory.GetCurrentDirectory(), "GeneralCommandsLib.dll"));
            var init = general.CreateCommand("InitCommand", "Machine9");
            Assert.Equal("InitCommand", init.Name);
            Assert.Equal("DeleteTcpClientCommand", general.CreateCommand("DeleteTcp", "Machine9").Name);
            Assert.Null(general.CreateCommand("NoSuchCommand"));
            Assert.NotSame(AssemblyLoadContext.Default, AssemblyLoadContext.GetLoadContext(init.GetType().Assembly));

            var streamHandlers = new CommandsAssemblyLoader().Load(Path.Combine(Directory.GetCurrentDirectory(), "StreamHandlersCommandsLib.dll"));
            var onTcp = streamHandlers.CreateCommand("OnTcpResponseCommand", new ResponseOnCommandRemoteCall { CommandId = "Streaming" });
            Assert.Equal("OnTcpResponseCommand", onTcp.Name);
            Assert.IsAssignableFrom<Command>(onTcp);

            streamHandlers.CreateCommand("OnTcpResponseCommand", new ResponseOnCommandRemoteCall { CommandId = "Streaming", Data = 5 }).Do();
            streamHandlers.CreateCommand("OnSignalRResponseCommand", "Streaming", null).Do();
            Assert.True(Logged("Tcp Streaming: ERROR - Received object of wrong type"));
            Assert.True(Logged("SignalR Streaming: ERROR - Received object of wrong type"));
        }
    }
}
