using System;

namespace ExponentialIdle
{
    /// <summary>
    /// Thrown by a layout pass that reaches a path it does not handle.
    /// </summary>
    public class InvalidCodePathException : Exception
    {
        public InvalidCodePathException(string message = null) : base(message)
        {
        }
    }
}
