/*
 * Holds commands in first-in-first-out queues keyed by priority and drains them on a background
 * task, highest priority first. Enqueue drops nulls, wraps a parallel batch of several commands
 * into one container command, files each item under its priority and starts Run. Run takes an
 * async lock so only one drain loop runs at a time, awaiting each dequeued command through the
 * processor's sequential path before taking the next. Suspend cancels the token source so
 * TryDequeue stops yielding commands; Resume replaces the source and restarts Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AsyncLockLib;
using CommandLib;
using LogInterfaceLib;

namespace ProcessorLib
{
  /// <summary>
  /// Interface CommandLib.ICommandProcessManager implementation
  ///</summary>
  internal class ProcessorQueue : ICommandProcessManager
  {
    private readonly Processor _processor;
    private readonly ILog _log;
    private readonly string _logPrefix;
    /// <summary>
    /// Keys are priorities; within one key, commands keep arrival order.
    /// </summary>
    private readonly Dictionary<int, Queue<ICommand>> _dctQueue = new Dictionary<int, Queue<ICommand>>();
    private CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// _lock serializes drain loops across Run calls, while _locker guards the dictionary shared by
    /// enqueuing threads and the drain task.
    /// </summary>
    private readonly AsyncLock _lock = new AsyncLock();
    private readonly object _locker = new object();

    internal ProcessorQueue(Processor processor, ILog log)
    {
      _processor = processor;
      _log = log;
      _logPrefix = $"{State.GetLogPrefix(this)} Processor \"{_processor.Id}\": ";
    }

    private void Run()
    {
      Task.Run(async () =>
      {
        // A later Run waits here until the current loop ends, then drains whatever is left, so
        // repeated calls do not process a command twice.
        using (await _lock.LockAsync()) // block re-enter
        {
          while (TryDequeue(out var command))
          {
            await _processor.SequentialAsync(command);
          }
        } // LockAsync unlock
      });
    }

    internal void Enqueue(bool isParallel, params ICommand[] orgCommands)
    {
      if (orgCommands == null || orgCommands.Length == 0)
      {
        return;
      }
      var commands = orgCommands.Where(c => c != null).ToArray();
      if (commands.Length == 0)
      {
        return;
      }

      var procList = new List<ICommand>();
      // a set of more than one command enqueued for parallel processing is wrapped into a single container command
      if (isParallel && commands.Count() > 1)
      {
        // A single command is never wrapped. Example: a parallel batch with priorities 1 and 3
        // becomes one container of priority 3, filed under key 3.
        procList.Add(new ParallelCommandsContainer(_processor, commands));
      }
      else
      {
        procList.AddRange(commands);
      }

      lock (_locker)
      {
        foreach (var command in procList)
        {
          if (!_dctQueue.TryGetValue(command.Priority, out var queue))
          {
            _dctQueue[command.Priority] = queue = new Queue<ICommand>();
            _log?.Debug($"{_logPrefix}Queue with Priority = {command.Priority} was created");
          }
          queue.Enqueue(command);
          _log?.Debug($"{_logPrefix}Command {command.Id} was enqueued");
        }
      }
      // Every enqueue triggers a drain, so no separate start call is needed.
      Run();
    } // Enqueue

    /// <summary>
    /// Suspend processing.
    /// </summary>
    public void Suspend()
    {
      _cts.Cancel();
    }

    /// <summary>
    /// Resume processing. Current and enqueued commands keep their priorities.
    /// </summary>
    public void Resume()
    {
      _cts.Dispose();
      _cts = new CancellationTokenSource();
      Run();
    } // Resume

    public bool IsRunning => !_cts.IsCancellationRequested;

    private bool TryDequeue(out ICommand command)
    {
      command = null;
      // Suspension is seen only between commands; a command already running finishes.
      if (_cts.Token.IsCancellationRequested)
      {
        return false;
      }
      lock (_locker)
      {
        // Keys are visited highest first, so priority 5 runs before priority 2 whatever the
        // arrival order.
        foreach (var key in _dctQueue.Keys.OrderByDescending(k => k))
        {
          var queue = _dctQueue[key];
          if (queue.Count == 0)
          {
            continue;
          }
          command = queue.Dequeue();
          if (command != null)
          {
            _log?.Debug($"{_logPrefix}Command {command.Id} was dequeued");
          }

          return true;
        }
      }
      return false;
    } // TryDequeue

    /// <summary>
    /// Clear the command queue
    /// </summary>
    public void Clear()
    {
      lock (_locker)
      {
        foreach (var key in _dctQueue.Keys)
        {
          var queue = _dctQueue[key];
          if (queue.Count == 0)
          {
            continue;
          }
          queue.Clear();
          _log?.Debug($"{_logPrefix}Queue with Priority = {key} was cleared");
        }
        _dctQueue.Clear();
        _log?.Debug($"{_logPrefix}All queues were destroyed");
      }
    } // Clear

  } // ProcessorQueue
} // ns
