/*
 * Signals file storage failures with a message meant for display, optionally wrapping the
 * exception that caused them.
 */
using System;

namespace Jpk.Desktop
{
    public class StorageException : Exception
    {
        public StorageException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
