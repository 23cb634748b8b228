// Stand-in for the messaging engine (a server that can't be had): the per-connection objects a
// client opens on it - producer, consumer and browser sessions, and local transactions.
using System;
using System.Collections.Generic;
using System.Threading;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Engine
{
    internal abstract class EngineSession
    {
        public readonly short Id;
        public readonly EngineConnection Connection;

        protected EngineSession(short id, EngineConnection connection)
        {
            Id = id;
            Connection = connection;
        }
    }

    /// <summary>A producer bound to a queue or to a topic space with a discriminator.</summary>
    internal sealed class ProducerSession : EngineSession
    {
        public readonly QueueDestination Queue;
        public readonly TopicSpace Space;
        public readonly string Discriminator;

        public ProducerSession(short id, EngineConnection connection, QueueDestination queue,
                               TopicSpace space, string discriminator)
            : base(id, connection)
        {
            Queue = queue;
            Space = space;
            Discriminator = discriminator;
        }
    }

    /// <summary>
    /// A synchronous receive the engine holds until a message comes, the wait ends, or the
    /// consumer closes. The reply carries the request's number.
    /// </summary>
    internal sealed class ParkedReceive
    {
        public ushort RequestNumber;
        public IoPriority Priority;
        public int TransactionId;
        public Timer Timer;
    }

    /// <summary>
    /// A consumer on a queue or a subscription. Synchronous consumers receive with ReceiveSessMsg;
    /// asynchronous ones (after RegisterAsyncConsumerRequest) get pushed batches of locked
    /// messages, one batch per StartSessionRequest.
    /// </summary>
    internal sealed class ConsumerSession : EngineSession
    {
        public readonly MessageStore Store;
        public readonly Selection Filter;
        public readonly short UnrecoverableReliability;
        public readonly Subscription OwnedSubscription;

        public bool Started;
        public ParkedReceive Parked;

        public bool Async;
        public bool BatchRequested;
        public short ProxyQueueId;
        public int MaxBatchSize;
        public short BatchNumber;

        public ConsumerSession(short id, EngineConnection connection, MessageStore store, Selection filter,
                               short unrecoverableReliability, Subscription ownedSubscription)
            : base(id, connection)
        {
            Store = store;
            Filter = filter;
            UnrecoverableReliability = unrecoverableReliability;
            OwnedSubscription = ownedSubscription;
        }

        /// <summary>
        /// A message at or below the unrecoverable reliability is not acknowledged by the client
        /// (LockedMessageEnumerationImpl.IsRecoverable), so it is deleted when delivered.
        /// </summary>
        public bool IsRecoverable(StoredMessage m)
        {
            return m.Reliability > UnrecoverableReliability;
        }
    }

    /// <summary>A browse cursor over a queue: the messages already shown since the last reset.</summary>
    internal sealed class BrowserSession : EngineSession
    {
        public readonly MessageStore Store;
        public readonly Selection Filter;
        public readonly short ProxyQueueId;
        public readonly int HighQueueBytes;
        public readonly HashSet<long> Seen = new HashSet<long>();

        public BrowserSession(short id, EngineConnection connection, MessageStore store, Selection filter,
                              short proxyQueueId, int highQueueBytes)
            : base(id, connection)
        {
            Store = store;
            Filter = filter;
            ProxyQueueId = proxyQueueId;
            HighQueueBytes = highQueueBytes;
        }
    }

    /// <summary>
    /// A local transaction: the sends it holds back until commit, and the messages it has
    /// received or deleted, which commit removes and rollback puts back.
    /// </summary>
    internal sealed class LocalTransaction
    {
        public sealed class PendingSend
        {
            public QueueDestination Queue;
            public TopicSpace Space;
            public string Discriminator;
            public IJsMessage Message;
            public EngineConnection Origin;
        }

        public readonly int Id;
        public readonly List<PendingSend> Sends = new List<PendingSend>();
        public readonly List<KeyValuePair<MessageStore, StoredMessage>> Taken =
            new List<KeyValuePair<MessageStore, StoredMessage>>();

        public LocalTransaction(int id)
        {
            Id = id;
        }
    }
}
