/*
 * The exception log that App's Report and the view models write to.
 */
using System;

namespace Jpk.Desktop.Client.Contracts
{
    public interface ILogger
    {
        void LogException(Exception exception);
    }
}
