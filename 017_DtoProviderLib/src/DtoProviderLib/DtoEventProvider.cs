using System;
using System.Threading;
using ModelLib;
using StreamingDataProviderLib;

namespace DtoProviderLib
{
    /// <summary>
    /// Streaming data provider that produces a fresh Dto event every few seconds
    /// </summary>
    public class DtoEventProvider : StreamingDataProvider<Dto>
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);

        public static DtoEventProvider Instance { get; } = new DtoEventProvider();

        private readonly Timer _timer; // held, so that the timer is not collected
        private int _count;

        private DtoEventProvider()
        {
            _timer = new Timer(_ => Current = new Dto { ClientId = nameof(DtoEventProvider), Data = Interlocked.Increment(ref _count) }, null, Period, Period);
        }
    }
}
