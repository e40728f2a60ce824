/*
 * Contract for creating a command from a type-name pattern and constructor arguments.
 */
namespace CommandLib
{
    public interface ICommandFactory
    {
        ICommand CreateCommand(string typeNamePattern, params object[] args);
    }
}
