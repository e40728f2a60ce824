/*
 * Contract for pausing and resuming command processing.
 */
namespace CommandLib
{
    public interface ICommandProcessManager
    {
        void Suspend();

        void Resume();
    
    }
}
