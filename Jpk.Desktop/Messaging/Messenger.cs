/*
 * In-process publish and subscribe. Register records a recipient, a message type and an action in
 * one list. Send copies the matching entries under a lock and calls each action in registration
 * order, and Unregister drops every entry of a recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Messaging
{
    /// <summary>
    /// Delivers each message to the actions registered for its exact type, on the sender's thread.
    /// </summary>
    public class Messenger : IMessenger
    {
        /// <summary>
        /// Shared by all threads and guarded by locking on itself; it holds strong references, so a
        /// recipient stays reachable until Unregister.
        /// </summary>
        private readonly List<Registration> registrations = new List<Registration>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (registrations)
            {
                registrations.Add(new Registration(recipient, typeof(TMessage), action));
            }
        }

        public void Unregister(object recipient)
        {
            lock (registrations)
            {
                // Matches by reference, so only the same object that was given to Register is
                // removed.
                registrations.RemoveAll(x => x.Recipient == recipient);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Registration[] receivers;

            // Actions run outside the lock, so a handler may register, unregister or send.
            lock (registrations)
            {
                // Matches on TMessage, the compile-time type, so Send<MessageBase>(m) reaches only
                // MessageBase registrations, not the registrations for m's runtime type.
                receivers = registrations.Where(x => x.MessageType == typeof(TMessage)).ToArray();
            }

            // An exception thrown by one action stops the actions after it from running.
            foreach (var receiver in receivers)
            {
                ((Action<TMessage>)receiver.Action)(message);
            }
        }

        private class Registration
        {
            public object Recipient { get; }
            public Type MessageType { get; }
            public Delegate Action { get; }

            public Registration(object recipient, Type messageType, Delegate action)
            {
                Recipient = recipient;
                MessageType = messageType;
                Action = action;
            }
        }
    }
}
