/*
 * Declares one method that runs an Action through a dispatcher.
 */
using System;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IDispatcher
    {
        void Run(Action action);
    }
}
