using System;

namespace Jpk.Desktop.Contracts
{
    public interface IMessenger
    {
        /// <summary>
        /// Calls every action registered for the message's type.
        /// </summary>
        void Send<TMessage>(TMessage message);
        void Register<TMessage>(object recipient, Action<TMessage> action);
        /// <summary>
        /// Removes every action the recipient registered.
        /// </summary>
        void Unregister(object recipient);
    }
}
