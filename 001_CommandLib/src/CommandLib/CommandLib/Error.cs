/*
 * Holds a failure message and an optional exception attached to a command.
 */
using System;
using System.Linq.Expressions;

namespace CommandLib
{
    public class Error
    {
        public string Message { get; set; }
        public Exception Ex { get; set; }
    }
}
