/*
 * Builds a machine from configuration entries indexed by machine number. It reads the id, the
 * description and a directory of command libraries, loads each tagged library into a
 * CommandsAssemblyLoader kept in shared State, then creates a registered Processor and queues an
 * InitCommand taken from the first library. Dispose undoes this by running client-removal commands
 * from that same first library, clearing the State entries and disposing the processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandLib;
using CommandsAssemblyLoaderLib;
using ConfigurationLib;
using LogInterfaceLib;
using LogLib;
using ProcessorLib;

namespace MachineLib
{

    public class Machine : IDisposable
    {
        /// <summary>
        /// Library names in tag order, kept so Dispose can rebuild the State keys; the first entry
        /// is the general commands library.
        /// </summary>
        private readonly List<string> _lstDllNames;

        //________________________________________________________________________________

        public string Id { get; }
        public string Description { get; }
       
        //________________________________________________________________________________

        public Processor MainProcessor { get; }

        //________________________________________________________________________________

        public Machine(int machineNum, params string[] dllTagNames)
        {
            _lstDllNames = new List<string>();

            //-----

            Configuration configuration = new Configuration();
            
            Id = configuration.Get<string>($"Machines:{machineNum}:id");
            Description = configuration.Get<string>($"Machines:{machineNum}:description");

            // The configured directory is relative and is resolved to a full path before the
            // library files are combined with it.
            string dir = Configuration.GetFullPathByRelativePath(configuration.Get<string>($"Machines:{machineNum}:CommandsLibs:dir"));

            //-----

            CommandsAssemblyLoader firstCommandsAssemblyLoader = null;

            // With no tags, no loader is made and Enqueue at the end receives null.
            for (int i = 0; i < dllTagNames.Length; ++i)
            {
                //-----
                var dllName = configuration.Get<string>($"Machines:{machineNum}:CommandsLibs:{dllTagNames[i]}");

                // For example, dir "C:\libs" and dllName "General" give "C:\libs\General.dll".
                var dllFullName = System.IO.Path.Combine(dir, dllName + ".dll");

                //-----

                var commandsAssemblyLoader =
                    (CommandsAssemblyLoader)(State.Instance["machine:" + Id + "->" + "CommandCreator[" + dllName + "]"] = new CommandsAssemblyLoader());

                // The loader is stored in State before Load runs, under a key such as
                // "machine:M1->CommandCreator[General]" for Id "M1".
                commandsAssemblyLoader.Load(dllFullName);

                if (i == 0)
                    firstCommandsAssemblyLoader = commandsAssemblyLoader;

                _lstDllNames.Add(dllName);
            }

            //-----

            var key = "machine:" + Id + "->" + "MainProcessor";

            // The processor is registered in State under its own key, and this class's exception
            // handler is passed to it.
            MainProcessor = (Processor)(State.Instance[key] =
                new Processor(key, LogLib.Log.Instance, CommandExecutionExceptionHandler));

            MainProcessor?.Enqueue(firstCommandsAssemblyLoader?.CreateCommand("InitCommand", Id));
        }

        //________________________________________________________________________________

        public void Dispose()
        {
            // tell the servers that this client is gone, through the general commands library
            var generalCommands = State.Instance.Get<ICommandFactory>("machine:" + Id + "->CommandCreator[" + _lstDllNames.FirstOrDefault() + "]");
            // The null-conditional chain skips a step when the factory or the created command is
            // null.
            generalCommands?.CreateCommand("DeleteTcpClientCommand", Id)?.Do();
            generalCommands?.CreateCommand("DeleteSignalRClientCommand", Id)?.Do();

            State.Instance["machine:" + Id + "->MainProcessor"] = null;

            foreach (var s in _lstDllNames)
                State.Instance["machine:" + Id + "->CommandCreator[" + s + "]"] = null;

            // The processor is disposed last, after its State entry is cleared.
            MainProcessor?.Dispose();
        }

        //________________________________________________________________________________

        protected virtual void CommandExecutionExceptionHandler(ICommand command, Exception e)
        {
            // Only IncorrectStateException is absorbed here; any other exception is rethrown.
            if (e is IncorrectStateException exception)
            {
                var i = exception.ErrorNumber;

                foreach (var propertyKey in exception.Properties)
                {
                    var o = State.Instance.Get<object>(propertyKey);
                }
            }
            else
                throw e;
        }
    }

}
