using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using CommandLib;
using ProcessorLib;
using Xunit;
using static ProgramTests.TestLog;

namespace ProgramTests
{
    public class ProcessorTests
    {
        private class RecordCommand : Command
        {
            private readonly ConcurrentQueue<string> _done;
            private readonly string _tag;
            private readonly Barrier _together;

            public RecordCommand(ConcurrentQueue<string> done, string tag, int priority, Barrier together = null)
            {
                _done = done;
                _tag = tag;
                _together = together;
                Priority = priority;
            }

            public override void Do()
            {
                if (_together != null && !_together.SignalAndWait(2000))
                    throw new TimeoutException("not run together");
                _done.Enqueue(_tag);
            }
        }

        private class OverlapCommand : Command
        {
            public static int Running;
            public static int MaxRunning;
            public static int Done;

            public override void Do()
            {
                var running = Interlocked.Increment(ref Running);
                if (running > MaxRunning)
                    MaxRunning = running;
                Thread.Sleep(50);
                Interlocked.Decrement(ref Running);
                Interlocked.Increment(ref Done);
            }
        }

        private class ThrowCommand : Command
        {
            public override void Do() => throw new InvalidOperationException("thrown");
        }

        [Fact]
        public void Processor_RunsByPriority_ParallelSetTogether_AfterResume()
        {
            var done = new ConcurrentQueue<string>();
            var processor = new Processor("processor:test");
            processor.Suspend();
            Assert.False(processor.IsRunning);

            var together = new Barrier(2);
            processor.Enqueue(new RecordCommand(done, "low", 1), new RecordCommand(done, "high", 5));
            processor.EnqueueParallel(new RecordCommand(done, "a", 2, together), new RecordCommand(done, "b", 7, together));
            Thread.Sleep(300);
            Assert.Empty(done);

            processor.Resume();
            Assert.True(processor.IsRunning);
            Assert.True(WaitFor(() => done.Count == 4));
            Assert.Equal(new[] { "a", "b" }, done.Take(2).OrderBy(s => s));
            Assert.Equal(new[] { "high", "low" }, done.Skip(2));
            Assert.True(processor.GetMaxProcessingLag(typeof(RecordCommand)) >= TimeSpan.FromMilliseconds(300));
            Assert.Equal(TimeSpan.Zero, processor.GetMaxProcessingLag(typeof(ThrowCommand)));
        }

        [Fact]
        public void Processor_RunsEnqueuedCommandsOneAfterAnother()
        {
            ThreadPool.SetMinThreads(16, 16); // room for runners that a broken lock would let in together
            var processor = new Processor("processor:test");
            for (int i = 0; i < 10; ++i)
                processor.Enqueue(new OverlapCommand());

            Assert.True(WaitFor(() => OverlapCommand.Done == 10));
            Assert.Equal(1, OverlapCommand.MaxRunning);
        }

        [Fact]
        public void Processor_ThrowingCommand_GetsErrAndHandlerIsCalled()
        {
            ICommand failed = null;
            Exception caught = null;
            var done = new ConcurrentQueue<string>();
            var processor = new Processor("processor:test", null, (c, e) => { failed = c; caught = e; });
            var thrower = new ThrowCommand();

            processor.Enqueue(thrower, new RecordCommand(done, "next", 0));

            Assert.True(WaitFor(() => done.Count == 1));
            Assert.Same(thrower, failed);
            Assert.IsType<InvalidOperationException>(caught);
            Assert.Same(caught, thrower.Err.Ex);
            Assert.False(thrower.IsProcessed);
        }

        [Fact]
        public void Processor_Dispose_DropsQueuedCommands()
        {
            var done = new ConcurrentQueue<string>();
            var processor = (Processor)(State.Instance["processor:test"] = new Processor("processor:test"));
            processor.Suspend();
            processor.Enqueue(new RecordCommand(done, "queued", 0));

            processor.Dispose();

            Assert.Null(State.Instance.Get<Processor>("processor:test"));
            Thread.Sleep(300);
            Assert.Empty(done);
        }
    }
}
