using System;

namespace Jpk
{
    /// <summary>
    /// Thrown when a file's header does not name a form code and schema version.
    /// </summary>
    public class InvalidFormException : Exception
    {
        public InvalidFormException(string message) : base(message)
        {
        }
    }
}
