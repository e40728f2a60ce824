using System;

namespace LogInterfaceLib
{
    public interface ILog
    {
        void Fatal(string message, Exception e = null);
        void Error(string message, Exception e = null);
        void Warning(string message);
        void Info(string message);
        void Trace(string message);
        void Debug(string message);
    }
}
