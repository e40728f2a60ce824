/*
 * Carries a function name and a Dto, and on Do looks the name up in a static handler table. Its
 * one handler, Streaming, logs the Dto and forwards it by invoking ProcessDto on the hub client
 * kept in shared state under Machine1:HubClient, blocking until that call finishes. Unknown names
 * do nothing, and Do logs any exception a handler raises instead of rethrowing it.
 */
using CommandLib;
using LogLib;
using ModelLib;
using System;
using System.Collections.Generic;
using SignalRBaseHubClientLib;

namespace StreamHandlersCommandsLib
{
    public class OnSignalRResponseCommand : Command
    {
        private static readonly string _logPrefix;
        private readonly Dto _dto;
        private string _funcName;

        /// <summary>
        /// Handlers get the command and its payload as object, so each one checks the payload type
        /// itself.
        /// </summary>
        private static Dictionary<string, Action<ICommand, object>> _dctAction = new Dictionary<string, Action<ICommand, object>>()
        {
            {
                "Streaming",
                (command, ob) =>
                {
                    var dto = ob as Dto;
                    if (dto != null)
                    {
                        Log.Instance.Info($"[{_logPrefix}] SignalR Streaming: Received object of type {dto.GetType()}: {dto.ClientId} {dto.Data}");
                        // If no hub client is stored under that key, the null-conditional skips
                        // both the call and the wait.
                        var _ = State.Instance.Get<HubClient>("Machine1:HubClient")?.InvokeAsync("ProcessDto", dto).Result;
                    }
                    else
                    {
                        Log.Instance.Error($"[{_logPrefix}] SignalR Streaming: ERROR - Received object of wrong type", null);
                    }
                }
            }
        };

        static OnSignalRResponseCommand()
        {
            _logPrefix = typeof(OnSignalRResponseCommand).Name;
        }

        public OnSignalRResponseCommand(string funcName, Dto dto)
        : base(true)
        {
            _funcName = funcName;
            _dto = dto;
        }

        public override void Do()
        {
            if (_dctAction.TryGetValue(_funcName, out var func))
            {
                try
                {
                    func(this, _dto);
                }
                catch (Exception exc)
                {
                    Log.Instance.Error($@"Error in ""{Id}"", type ""{_dto.Data.GetType()}"". ", exc);
                }
            }
        }
    }
}
