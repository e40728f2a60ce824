/*
 * Builds commands by name: each key maps to a lambda that casts the positional arguments and
 * constructs that command, and an unknown name returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using CommandLib;
using TcpHelperLib;
using ModelLib;

namespace StreamHandlersCommandsLib
{
    public class CommandFactory : ICommandFactory
    {
        /// <summary>
        /// Arguments must arrive in the order and types these casts expect; a missing or
        /// wrong-typed argument throws while the command is being created.
        /// </summary>
        private readonly Dictionary<string, Func<object[], ICommand>> _dctCommand = new Dictionary<string, Func<object[], ICommand>>()
        {
            
            {
                "OnTcpResponseCommand", args => new OnTcpResponseCommand((ResponseOnCommandRemoteCall)args[0])
            },
            {
                "OnSignalRResponseCommand", args => new OnSignalRResponseCommand((string)args[0], (Dto)args[1])
            }
        };

        public ICommand CreateCommand(string typeNamePattern, params object[] args)
        {
            if (!_dctCommand.TryGetValue(typeNamePattern, out var func)) return null;

            return func(args);
        }
    }
}
