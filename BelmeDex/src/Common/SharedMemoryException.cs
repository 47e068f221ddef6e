/*
 * Serializable exception type for shared-memory errors, carrying a message and optionally an inner
 * exception.
 */
using System;

namespace BelmeDex.Common
{
    [Serializable]
    public class SharedMemoryException : ApplicationException
    {
        public SharedMemoryException() : base()
        {
        }
        public SharedMemoryException(string message)
            : base(message)
        {
        }
        public SharedMemoryException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
