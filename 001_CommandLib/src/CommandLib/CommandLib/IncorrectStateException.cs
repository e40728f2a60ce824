/*
 * Exception carrying a numeric error code and related property names; it passes no message to the
 * base Exception.
 */
using System;

namespace CommandLib
{
    public class IncorrectStateException : Exception
    {
        public int ErrorNumber { get; }

        public string[] Properties { get; }

        public IncorrectStateException(int errorNumber, params string[] properties)
        {
            ErrorNumber = errorNumber;
            Properties = properties;
        }
    }

}
