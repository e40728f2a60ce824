/*
 * Base class for commands. Each instance gets a creation timestamp and, by default, an id built
 * from its type name and a process-wide counter. Its state helpers read and write the shared State
 * singleton, so every command works against one common key-value store.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace CommandLib
{
    public abstract class Command : ICommand
    {
        #region Create command id
        static int _runningCount = 0;
        const int maxRunningCount = 1000000;
        public string Id { get; protected set; } = null;
        public string Name { get; } = null;

        const char logDelimChar = '*';
        protected readonly string _logPrefix;

        protected Command(bool assignId = true)
        {
            TimeStamp = DateTime.Now;
            if (!assignId)
                return;

            Name = GetType().Name;

            int curRunningCount;
            lock (typeof(Command))
            {
                // The counter wraps after 1000000, so ids repeat across cycles: the 1000000th
                // command gets suffix 1000000 and the next one gets 1 again.
                if (_runningCount >= maxRunningCount)
                    _runningCount = 0;
                curRunningCount = ++_runningCount;
            }

            Id = $"{Name}_{curRunningCount}";
            // For a class named SaveCmd the prefix is "[PCF, SaveCmd] ". When assignId is false,
            // Id, Name and this prefix all stay null.
            _logPrefix = State.GetLogPrefix(this);
        }
        #endregion

        #region Accomplish command
        public abstract void Do();
        #endregion

        #region Command properties
        public int Priority { get; set; }
        public bool IsProcessed { get; set; }
        public DateTime TimeStamp { get; set; }
        public Error Err { get; set; }
        public TimeSpan ProcessingLag { get; set; } = TimeSpan.Zero;
        #endregion // Command properties

        public override string ToString() => $"{logDelimChar}Command{logDelimChar}{logDelimChar}{GetType()}{logDelimChar}{JsonConvert.SerializeObject(this)}{logDelimChar}";

        #region Working with state
        public T[] GetAll<T>() => State.Instance.GetAllOfType<T>();

        public T Get<T>(string key) => State.Instance.Get<T>(key);

        public object this[string key]
        {
            set => State.Instance[key] = value;
        }
        #endregion
    }
}
