/*
 * Wraps a remote-call response: Do picks a handler by the response's CommandId and passes it the
 * response Data. The Streaming handler rebuilds a Dto from the payload's ClientId and Data members
 * through dynamic binding, then only logs it. Unrecognised command ids are ignored, and Do logs
 * any exception that escapes a handler.
 */
using System;
using System.Collections.Generic;
using CommandLib;
using TcpHelperLib;
using LogLib;

namespace StreamHandlersCommandsLib
{
    public class OnTcpResponseCommand : Command
    {
        private static readonly string _logPrefix;
        private readonly ResponseOnCommandRemoteCall _response;

        private static Dictionary<string, Action<ICommand, object>> _dctAction = new Dictionary<string, Action<ICommand, object>>()
        {
            { 
                "Streaming", 
                ( command, ob ) => 
                { 
                    ModelLib.Dto dto;
                    try
                    {
                        // Dynamic access accepts any payload object that has ClientId and Data
                        // members; a null payload, a missing member or a value that cannot be
                        // converted to string or int throws here, and the handler logs the error
                        // and returns without logging a Dto.
                        dto = new ModelLib.Dto()
                        {
                            ClientId = (string)((dynamic)ob).ClientId,
                            Data = (int)((dynamic)ob).Data
                        };
                    }
                    catch (Exception exc)
                    {
                        Log.Instance.Error($"[{_logPrefix}] Tcp Streaming: ERROR - Received object of wrong type", exc );
                        return;
                    }

                    Log.Instance.Info($"[{_logPrefix}] Tcp Streaming: Received object of type {dto.GetType()}: {dto.ClientId} {dto.Data}");
                }
            }
        };

        static OnTcpResponseCommand()
        {
            _logPrefix = typeof(OnTcpResponseCommand).Name;
        }

        public OnTcpResponseCommand(ResponseOnCommandRemoteCall response)
        : base(true)
        {
            _response = response;
        }

        public override void Do()
        {
            if (_dctAction.TryGetValue(_response.CommandId, out var func))
            {
                try
                {
                    func(this, _response.Data);
                }
                catch (Exception exc)
                {
                    Log.Instance.Error($@"Error in ""{Id}"", type ""{_response.Data.GetType()}"". ", exc);
                }
            }
        }
    }
}
