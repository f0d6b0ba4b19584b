/*
 * Base for messages that carry an optional sender and target; both stay null unless given to a
 * constructor, and only derived classes can change them later.
 */
namespace Jpk.Desktop.Messaging
{
    public class MessageBase
    {
        #region Constructors

        public MessageBase()
        {
        }

        public MessageBase(object sender)
        {
            this.Sender = sender;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so Sender is set before Target.
        /// </summary>
        public MessageBase(object sender, object target)
            : this(sender)
        {
            this.Target = target;
        }

        #endregion

        #region Properties

        public object Sender { get; protected set; }

        public object Target { get; protected set; }

        #endregion
    }
}
