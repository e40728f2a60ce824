using System;
using System.Linq;
using System.Threading;
using LogLib;
using NLog;
using NLog.Targets;
using Xunit;

// the tests share State, the Dto provider and the ports of testhost.config.json
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProgramTests
{
    /// <summary>
    /// Reads what Log wrote to the memory target of testhost.nlog.config
    /// </summary>
    internal static class TestLog
    {
        public static string[] Lines()
        {
            _ = Log.Instance; // Log configures NLog when it is created
            var logs = LogManager.Configuration.FindTargetByName<MemoryTarget>("memory").Logs;
            lock (logs)
                return logs.ToArray();
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            for (var until = DateTime.Now.AddMilliseconds(timeoutMs); !condition(); Thread.Sleep(50))
                if (DateTime.Now > until)
                    return false;
            return true;
        }
    }
}
