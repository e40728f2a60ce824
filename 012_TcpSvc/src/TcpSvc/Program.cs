/*
 * Runs a TCP listener that reads each request's "Action" and "CommandId", runs the matching
 * handler from a lookup table and, when that handler returns data, sends the data back as a reply
 * tagged with the request's CommandId. The two handlers add or remove the calling connection with
 * the shared event provider, which can later push data to it through ClientProxy.Notify. Both
 * handlers return null, so neither produces a direct reply.
 */
using DtoProviderLib;
using LogLib;
using ModelLib;
using SerializationLib;
using StreamingDataProviderLib;
using System;
using System.Collections.Generic;
using TcpHelperLib;

namespace TcpSvc
{
    public class ProgramTcpSvc
    {
        static void Main(string[] args)
        {
            Log.Instance.Info("TcpSvc started");
            var tcpHelper = new TcpHelper(ProcessRequest, "Tcp", null);
            tcpHelper.Listen();
            Console.WriteLine("Press any key to quit...");
            Console.ReadKey();
            // Listening continues until a key is pressed in the console.
            tcpHelper.Stop();
        }

        internal static ProcessingResult ProcessRequest(
            DateTime timestamp,
            List<Byte> receivedBytes,
            TcpClientWrapper clientWrapper, StateProperties stateProperties)
        {
            var jCommandId = receivedBytes.JGetProperty<string>("CommandId");
            var action = receivedBytes.JGetProperty<string>("Action");

            // An action with no table entry returns null without calling any handler.
            if (!_dctFunction.TryGetValue(action, out var func))
                return null;

            object responseData = null;

            try
            {
                // A throwing handler is logged and leaves responseData null, giving the same null
                // result as a handler that has nothing to return.
                responseData = func(receivedBytes, clientWrapper);
            }
            catch (Exception e)
            {
                Log.Instance.Error($"Error in function \"{action}\". ", e);
            }

            if (responseData == null)
                return null;

            return new ProcessingResult
            {
                StringToSendBack = new ResponseOnCommandRemoteCall
                {
                    CommandId = jCommandId,
                    Data = responseData
                }.JSerialize()
            };
        }

        /// <summary>
        /// Each handler gets the raw request bytes and the connection it came on; keys must match
        /// the Action text exactly.
        /// </summary>
        private static readonly Dictionary<string, Func<List<byte>, TcpClientWrapper, object>> _dctFunction =
            new Dictionary<string, Func<List<byte>, TcpClientWrapper, object>>
            {
                {"RegisterClient",
                    (receivedBytes, tcw) =>
                    {
                        var clientId = receivedBytes.JGetProperty<string>("Args", "clientId");
                        // The proxy keeps this connection, so later notifications go to the same
                        // socket.
                        DtoEventProvider.Instance.Add(new ClientProxy {ClInfo = new ClientInfo {ClientId = clientId, Tcw = tcw}});
                        return null;
                    }
                },
                {"UnregisterClient",
                    (receivedBytes, tcw) =>
                    {
                        var clientId = receivedBytes.JGetProperty<string>("Args", "clientId");
                        // A new proxy is built for removal; it carries the same connection, which
                        // IsEqual compares by remote endpoint.
                        DtoEventProvider.Instance.Remove(new ClientProxy
                            {ClInfo = new ClientInfo {ClientId = clientId, Tcw = tcw}});
                        return null;
                    }
                }
            };
        
        private class ClientProxy : IClientProxy
        {
            public ClientInfo ClInfo { private get; set; }

            public void Notify(object data)
            {
                // Pushed messages carry the fixed CommandId "Streaming" instead of a request's id.
                ClInfo?.Tcw.SendAsync(new ResponseOnCommandRemoteCall
                {
                    CommandId = "Streaming",
                    Data = data
                }.JSerialize());
            }

            public bool IsEqual(IClientProxy clientProxy)
            {
                // ClientId plays no part in equality; only the connection's remote endpoint is
                // compared.
                return ClInfo != null &&
                       clientProxy is ClientProxy &&
                       ClInfo.Tcw.RemoteEndPoint == ((ClientProxy)clientProxy).ClInfo.Tcw.RemoteEndPoint;
            }

            public bool IsValid => true;
        }
    }

    public class ClientInfo
    {
        public string ClientId { get; set; }
        public TcpClientWrapper Tcw { get; set; }
    }
}
