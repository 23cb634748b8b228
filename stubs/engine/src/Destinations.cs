// Stand-in for the messaging engine (a server that can't be had): the destinations it holds in
// memory - queues, topic spaces with their subscriptions - and the messages on them.
using System;
using System.Collections.Generic;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.SIB.Engine
{
    /// <summary>
    /// A message held on a queue or a subscription. Owner is null while the message is available,
    /// a ConsumerSession while it is locked by an asynchronous delivery, and a LocalTransaction
    /// while it is received or deleted under a transaction that has not ended.
    /// </summary>
    internal sealed class StoredMessage
    {
        public long Value;
        public IJsMessage Message;
        public int Priority;
        public EngineConnection Origin;
        public int Redelivered;
        public object Owner;

        public StoredMessage(long value, IJsMessage message, EngineConnection origin)
        {
            Value = value;
            Message = message;
            Priority = message.Priority;
            Origin = origin;
        }

        public short Reliability
        {
            get { return (short)Message.Reliability; }
        }
    }

    /// <summary>
    /// The messages of one queue or subscription, in delivery order (higher priority first, then
    /// arrival), and the consumers attached to it.
    /// </summary>
    internal abstract class MessageStore
    {
        public readonly string Name;
        public readonly List<StoredMessage> Messages = new List<StoredMessage>();
        public readonly List<ConsumerSession> Consumers = new List<ConsumerSession>();

        protected MessageStore(string name)
        {
            Name = name;
        }

        public void Put(StoredMessage m)
        {
            int i = Messages.Count;
            while (i > 0 && Messages[i - 1].Priority < m.Priority)
            {
                i--;
            }
            Messages.Insert(i, m);
        }

        /// <summary>The first message not locked that the selection (null: any) selects.</summary>
        public StoredMessage FirstAvailable(Selection selection)
        {
            foreach (StoredMessage m in Messages)
            {
                if (m.Owner == null && Selection.Selects(selection, m.Message))
                {
                    return m;
                }
            }
            return null;
        }

        public StoredMessage Find(long value)
        {
            foreach (StoredMessage m in Messages)
            {
                if (m.Value == value)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>Puts a locked message back for delivery; it is delivered again later.</summary>
        public void Unlock(StoredMessage m)
        {
            m.Owner = null;
            m.Redelivered++;
        }
    }

    internal sealed class QueueDestination : MessageStore
    {
        /// <summary>The connection that made this temporary queue; null for a defined queue.</summary>
        public readonly EngineConnection Creator;

        public QueueDestination(string name, EngineConnection creator) : base(name)
        {
            Creator = creator;
        }
    }

    internal sealed class TopicSpace
    {
        public readonly string Name;
        public readonly EngineConnection Creator;
        public readonly List<Subscription> Subscriptions = new List<Subscription>();

        public TopicSpace(string name, EngineConnection creator)
        {
            Name = name;
            Creator = creator;
        }
    }

    /// <summary>
    /// The messages published on a topic space whose discriminator matches this subscription's
    /// topic. A non-durable one lives as long as its consumer; a durable one is kept by name and
    /// home until it is deleted.
    /// </summary>
    internal sealed class Subscription : MessageStore
    {
        public readonly TopicSpace Space;
        public readonly string Topic;
        public readonly string Selector;
        public readonly Selection Selection;
        public readonly bool NoLocal;
        public readonly string DurableKey;

        /// <summary>The connection whose publications a no-local subscription does not get.</summary>
        public EngineConnection Owner;

        /// <summary>The multicast stream its consumer gets its messages on; null: none.</summary>
        public string Stream;

        public Subscription(TopicSpace space, string topic, string selector, bool noLocal,
                            string durableKey, EngineConnection owner)
            : base(space.Name + ":" + topic)
        {
            Space = space;
            Topic = topic ?? "";
            Selector = selector;
            Selection = Selection.Parse(selector);
            NoLocal = noLocal;
            DurableKey = durableKey;
            Owner = owner;
        }

        /// <summary>Whether a message published with this discriminator belongs on the subscription.</summary>
        public bool Matches(string discriminator, IJsMessage message)
        {
            return Topic == (discriminator ?? "") && Selection.Selects(Selection, message);
        }
    }
}
