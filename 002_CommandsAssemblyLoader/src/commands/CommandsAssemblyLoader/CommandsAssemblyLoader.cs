using System;
using System.Reflection;
using System.Linq;
using System.Security.Cryptography;
using CommandLib;
using System.Runtime.Loader;

namespace CommandsAssemblyLoaderLib
{
    public class CommandsAssemblyLoader : AssemblyLoadContext, ICommandFactory
    {
        private ICommandFactory _commandFactory;
        private MultipleCommandCreator _commandCreator;

        protected override Assembly Load(AssemblyName assemblyName)
        {
            return null;     // let default do its thing
        }

        public CommandsAssemblyLoader Load(string dllPath)
        {
            Assembly loadedAssembly = new CommandsAssemblyLoader().LoadFromAssemblyPath(dllPath);

            _commandCreator = new MultipleCommandCreator(loadedAssembly);

            Type factoryType = loadedAssembly.GetTypes().FirstOrDefault(t => t.GetInterface("ICommandFactory") == typeof(ICommandFactory));
            if (factoryType != null)
            {
                _commandFactory = Activator.CreateInstance(factoryType) as ICommandFactory;
            }

            return this;
        }
        
        public ICommand CreateCommand(string typeNamePattern, params object[] args)
            => _commandFactory?.CreateCommand(typeNamePattern, args) ?? _commandCreator?.CreateCommand(typeNamePattern, args);
    }
}
