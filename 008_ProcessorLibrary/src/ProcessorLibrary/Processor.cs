using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CommandLib;
using LogInterfaceLib;

namespace ProcessorLib
{
  public class Processor : IDisposable
  {
    #region private methods

    private readonly ConcurrentDictionary<Type, TimeSpan> _cdctTimeSpan = new ConcurrentDictionary<Type, TimeSpan>();

    /// <summary>
    /// Execute each command in parallel loop
    /// </summary>
    /// <param name="commands"></param>
    /// <returns></returns>
    private Task ProcessAsync(params ICommand[] commands)
    {
      // Parallel.ForEach runs inside Task.Run so the loop does not occupy the calling thread; the
      // task completes once every command has returned.
      return commands == null ? null : Task.Run(() => Parallel.ForEach(commands, OnCommand));  // try to avoid deadlock by using own thread
    }

    private void OnCommand(ICommand command)
    {
      // Commands already processed or already failed are skipped, so enqueuing one again does not
      // run it again.
      if (command == null || command.IsProcessed || command.Err != null)
      {
        return;
      }
      var msg = $"COMMAND Type: \"{command.GetType()}\", Id:\"{command.Id}\", Priority: {command.Priority} ";
      _log?.Debug($"{_logPrefix}{msg} - BEGIN.");

      try
      {
        command.Do();   // EXECUTE COMMAND
        
        // Set only after Do returns normally; the finally block records lag only for such
        // commands.
        command.IsProcessed = true;
        _log?.Debug($"{_logPrefix}{msg} - END.");
      }
      catch (Exception ex)
      {
        command.Err = new Error { Ex = ex };
        _log?.Error($"{_logPrefix}{msg} produced the following exception: ", ex);
        try
        {
          _actionOnException?.Invoke(command, ex);
        }
        catch (Exception e)
        {
          var msgEx = $"{_logPrefix}Exception in exception handler for command \"{command.Id}\".";
          _log?.Fatal(msgEx, e);
          // Rethrowing leaves Parallel.ForEach with an exception and faults the task that awaits
          // it.
          throw new Exception(msgEx, e);
        }
      }
      finally
      {
        if (command.IsProcessed)
        {
          var now = DateTime.Now;
          // Lag is the time from TimeStamp to completion, e.g. done 2 s after TimeStamp gives 2 s;
          // TimeStamp then becomes the completion time.
          command.ProcessingLag = now - command.TimeStamp;
          command.TimeStamp = now;
          SetMaxProcessingLag(command.GetType(), command.ProcessingLag);
        }
        _log?.Debug($"{_logPrefix}{command}");
      }
    }

    /// <summary>
    /// Begins asynchronous execution of commands one after another in the given order.
    /// </summary>
    /// <param name="commands">command to process</param>
    internal Task SequentialAsync(params ICommand[] commands)
    {
      return Task.Run(async () =>
      {
        if (commands == null)
        {
          return;
        }

        foreach (var command in commands)
        {
          // Each command is awaited before the next starts, which keeps the given order.
          await ProcessAsync(command);
        }
      });
    }

    internal Task ParallelAsync(params ICommand[] commands)
    {
      return Task.Run(async () => await ProcessAsync(commands));
    }

    #endregion

    #region private data 

    private ProcessorQueue _procQueue;

    private readonly Action<ICommand, Exception> _actionOnException;

    private readonly ILog _log;
    private readonly string _logPrefix;
    #endregion private data
    #region public interface

    public string Id { get; }

    /// <summary>
    /// Create processor with its queue; enqueued commands are processed sequentially in the order of their priorities.
    /// </summary>
    /// <param name="id">Unique identifier that can be used for search in State Dictionary</param>
    /// <param name="log">Log object</param>
    /// <param name="actionOnException">Action to execute when exception occurs while command processing</param>
    public Processor(string id, ILog log = null, Action<ICommand, Exception> actionOnException = null)
    {
      Id = id;
      _log = log;
      _logPrefix = State.GetLogPrefix(this);
      _actionOnException = actionOnException;
      // ProcessorQueue reads Id for its log prefix, so Id must be assigned before this line.
      _procQueue = new ProcessorQueue(this, log);
      log?.Info($"{_logPrefix}Ctor: Processor \"{Id}\" started.");
    }

    /// <summary>
    /// Method to enqueue commands sequentially
    /// </summary>
    public void Enqueue(params ICommand[] commands)
    {
      _procQueue.Enqueue(false, commands);
    }

    /// <summary>
    /// Method to enqueue commands in parallel - no any additional level of parallelism for a single command
    /// </summary>
    public void EnqueueParallel(params ICommand[] commands)
    {
      _procQueue.Enqueue(true, commands);
    }

    /// <summary>
    /// Suspend processing
    /// </summary>
    public void Suspend()
    {
      _procQueue.Suspend();
    }

    /// <summary>
    /// Resume processing. Current and enqueued commands keep their priorities.
    /// </summary>
    public void Resume()
    {
      _procQueue.Resume();
    }

    public bool IsRunning => _procQueue.IsRunning;

    /// <summary>
    /// Release the processor and clear its queue
    /// </summary>
    public void Dispose()
    {
      State.Instance[Id] = null;
      // Waiting commands are dropped; a command already dequeued is not stopped.
      _procQueue.Clear();
      _procQueue = null;
    }

    public TimeSpan GetMaxProcessingLag(Type commandType)
    {
      // Types with no successfully processed command report TimeSpan.Zero.
      return _cdctTimeSpan.TryGetValue(commandType, out var ts) ? ts : TimeSpan.Zero;
    }

    private void SetMaxProcessingLag(Type commandType, TimeSpan ts)
    {
      // Only a larger lag replaces the stored one: stored 3 s and new 2 s keeps 3 s.
      if (_cdctTimeSpan.TryGetValue(commandType, out var t) && t > ts)
      {
        return;
      }
      _cdctTimeSpan[commandType] = ts;
    }
    #endregion
  } // Processor 
} // ns
