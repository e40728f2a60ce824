/*
 * Scans an assembly for types implementing ICommand and caches a compiled creator under each short
 * type name. It then builds commands by matching a name fragment against those names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLib
{
    public class MultipleCommandCreator : ICommandFactory
    {
        public MultipleCommandCreator(Assembly assm)
        {
            if (assm == null)
                throw new Exception("No Assembly in MultipleCommandCreator ctor");
            foreach (var t in assm.GetTypes().Where(t => t.InheritsFrom(typeof(ICommand))))
                try
                {
                    // Types whose creator cannot be built are skipped, such as abstract Command,
                    // which has only a protected constructor.
                    _dctCommandCreator[t.Name] = CommandCreator.GetObjCreator(t);
                }
                catch
                {
                    // ignored
                }
        }

        readonly Dictionary<string, CommandCreator.CommandCreatorDlgt> _dctCommandCreator = new Dictionary<string, CommandCreator.CommandCreatorDlgt>();

        public ICommand CreateCommand(string commandNamePattern, params object[] args)
        {
            // Matching is by substring and takes the first key in enumeration order, so "Save" may
            // match "SaveCmd" or "AutoSaveCmd". When nothing matches, the method returns null.
            string key = _dctCommandCreator.Keys.FirstOrDefault(k => k.Contains(commandNamePattern));
            if (key == null || !_dctCommandCreator.TryGetValue(key, out var commandCreator))
                return null;

            return commandCreator(args);
        }

        public delegate ICommand SfmEventCreatorDlgt(params object[] args);
    }
}
