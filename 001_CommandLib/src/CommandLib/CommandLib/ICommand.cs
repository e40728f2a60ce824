/*
 * Contract for a runnable command carrying identity, priority, processed flag, error, timestamp
 * and processing lag.
 */
using System;

namespace CommandLib
{
    public interface ICommand
    {
        string Id { get; }
        string Name { get; }

        int Priority { get; set; }
        bool IsProcessed { get; set; }

        void Do();
        Error Err { get; set; }
        DateTime TimeStamp { get; set; }
        TimeSpan ProcessingLag { get; set; }
    }
}
