/*
 * Funnels log calls through one shared Log, which checks the NLog level and drops empty messages
 * on the caller's thread, then queues each accepted message on a Processor as a LogCommand. When a
 * command's Do runs, it writes to NLog at its level. A shared Pending counter is raised when a
 * command is built and lowered after it writes, which lets process exit wait for the queue to
 * drain.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CommandLib;
using LogInterfaceLib;
using NLog;
using NLog.Web;
using ProcessorLib;

namespace LogLib
{
  public class Log : ILog
  {
    /// <summary>
    /// The initializer runs once during type initialization, so all callers share one Log.
    /// </summary>
    public static Log Instance { get; } = _instance ?? (_instance = new Log());

    private static Log _instance;
    private readonly NLog.ILogger _nlogger;
    private readonly Processor _processor;

    private Log()
    {
      // on exit, let the processor write what is queued before NLog shuts down
      AppDomain.CurrentDomain.ProcessExit += (sender, e) => SpinWait.SpinUntil(() => LogCommand.Pending == 0, 2000);

      #region NLOG

      // The config name is the entry module name up to its first dot, so "App.dll" gives
      // "App.nlog.config", resolved against the current directory.
      var nlogConfigFileName = Assembly.GetEntryAssembly().ManifestModule.ToString().Split('.')[0] + ".nlog.config";
      if (!File.Exists(nlogConfigFileName)) { throw new Exception($"ERROR in Log ctor: NLog configutation file {nlogConfigFileName} does not exist"); }

      _nlogger = NLogBuilder.ConfigureNLog(nlogConfigFileName).GetCurrentClassLogger();

      #endregion // NLOG

      _processor = new Processor($"processor:{nameof(Log)}", null, null);
    }

    public void Fatal(string message, Exception e = null)
    {
      if (_nlogger.IsFatalEnabled && !string.IsNullOrEmpty(message))
      {
        // When e is null it interpolates as empty, leaving a trailing space.
        _processor.Enqueue(new LogCommand("Fatal", $"{message} {e}", _nlogger));
      }
    }
    public void Error(string message, Exception e = null)
    {
      if (_nlogger.IsErrorEnabled && !string.IsNullOrEmpty(message))
      {
        _processor.Enqueue(new LogCommand("Error", $"{message} {e}", _nlogger));
      }
    }
    public void Warning(string message)
    {
      if (_nlogger.IsWarnEnabled && !string.IsNullOrEmpty(message))
      {
        _processor.Enqueue(new LogCommand("Warn", message, _nlogger));
      }
    }
    public void Info(string message)
    {
      if (_nlogger.IsInfoEnabled && !string.IsNullOrEmpty(message))
      {
        _processor.Enqueue(new LogCommand("Info", message, _nlogger));
      }
    }
    public void Trace(string message)
    {
      if (_nlogger.IsTraceEnabled && !string.IsNullOrEmpty(message))
      {
        _processor.Enqueue(new LogCommand("Trace", message, _nlogger));
      }
    }
    public void Debug(string message)
    {
      if (_nlogger.IsDebugEnabled && !string.IsNullOrEmpty(message))
      {
        _processor.Enqueue(new LogCommand("Debug", message, _nlogger));
      }
    }
  }
  public class LogCommand : Command
  {
    private readonly string _level;
    private readonly NLog.ILogger _nlogger;
    private readonly string _message;

    /// <summary>
    /// A command that is built but never run keeps this above zero, so exit waits the full two
    /// seconds.
    /// </summary>
    internal static int Pending;

    public LogCommand(string level, string message, NLog.ILogger nlogger) : base(false)
    {
      _level   = level;
      _nlogger = nlogger;
      _message = message;
      Interlocked.Increment(ref Pending);
    }

    public override void Do()
    {
      switch (_level)
      {
        case "Fatal": _nlogger.Fatal(_message); break;
        case "Error": _nlogger.Error(_message); break;
        case "Warn":  _nlogger.Warn (_message); break;
        case "Info":  _nlogger.Info (_message); break;
        case "Trace": _nlogger.Trace(_message); break;
        // A level string matching no case writes nothing but still reaches the decrement.
        case "Debug": _nlogger.Debug(_message); break;
      }
      Interlocked.Decrement(ref Pending);
    }
  }
}
