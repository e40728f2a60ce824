using System.Linq;
using CommandLib;

namespace ProcessorLib
{
  internal class ParallelCommandsContainer : Command
  {
    private readonly ICommand[] _commands;
    private readonly Processor _processor;
    private readonly bool _isEmpty;

    /// <summary>
    /// Override CommandLib.Command.Do. Executes the contained commands in parallel and waits until all of them are done.
    /// </summary> 
    public override void Do()
    {
      // _commands stays null for an empty set, so returning here keeps Do from passing null on.
      if (_isEmpty)
      {
        return;
      }
      _processor.ParallelAsync(_commands).Wait();
    }

    /// <summary>
    /// Constructor of command that executes set of commands in parallel.
    /// All commands get the highest priority found in the set.
    /// </summary>
    /// <param name="processor">Processor the command is going to be enqueued in</param>
    /// <param name="commands">Commands to be executed in parallel</param>
    internal ParallelCommandsContainer(Processor processor, params ICommand[] commands) : base(true)
    {
      _isEmpty = true;
      _processor = processor;
      if (commands == null || commands.Length == 0)
      {
        return;
      }
      _isEmpty = false;
      // The container takes the highest member priority and gives it to every member, e.g.
      // priorities 1, 5, 3 all become 5.
      Priority = commands.OrderByDescending(c => c.Priority).First().Priority;
      _commands = commands;
      foreach (var command in _commands)
      {
        command.Priority = Priority;
      }
    } // ctor
  } // ParallelCommands
} // ns
