using System;
using System.Collections;

using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// The core connection the API layer holds for a broker connection. It hands out producer and
    /// consumer sessions over the one ClientConnectionImpl, which does the protocol work. A broker
    /// has topics only: there are no queues, browsers, transactions or exception destinations.
    /// </summary>
    internal class CoreConnection : ISICoreConnection
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(CoreConnection),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;

        private ClientConnectionImpl clientConnection;
        private BaseConfig baseConfig;
        private ArrayList listeners = new ArrayList();
        private ArrayList dispatchers = new ArrayList();
        private bool closed;

        /// <summary>
        /// The broker's number for this client (ConnGrant), unique among its connections. It heads
        /// the message ids this connection hands out, which is how a message it published is
        /// recognised when it comes back.
        /// </summary>
        private int clientUniqueId;
        private int uniqueIdCount;
        private int temporaryCount;

        internal CoreConnection(ClientConnectionImpl clientConnection, BaseConfig baseConfig)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CoreConnection");

            this.clientConnection = clientConnection;
            this.baseConfig = baseConfig;
            // Set before Connect, because the connection grant is handed on through it.
            clientConnection.CoreConnection = this;

            if (tc.EntryEnabled) Tr.Exit(tc, "CoreConnection");
        }

        internal ClientConnectionImpl ClientConnection
        {
            get { return clientConnection; }
        }

        internal int ClientUniqueId
        {
            set { clientUniqueId = value; }
        }

        /// <summary>
        /// 24 bytes: zeros, the client's unique id at 16 and the number of this id at 20. A
        /// session counts its message ids up from this value in bytes 16 to 23, the part of a
        /// message id that travels, so ids of different connections and sessions do not meet.
        /// </summary>
        public byte[] CreateUniqueId()
        {
            CheckClosed();
            byte[] uniqueId = new byte[24];
            ArrayUtil.WriteInt(uniqueId, 16, clientUniqueId);
            lock (this)
            {
                ArrayUtil.WriteUShort(uniqueId, 20, (ushort)++uniqueIdCount);
            }
            return uniqueId;
        }

        /// <summary>
        /// True when the message id was made by this connection (see CreateUniqueId).
        /// </summary>
        internal bool IsLocalMid(byte[] mid)
        {
            return mid != null && mid.Length == 24 && ArrayUtil.ReadInt(mid, 16) == clientUniqueId;
        }

        public IOrderingContext CreateOrderingContext()
        {
            CheckClosed();
            SessionDispatcher dispatcher = new SessionDispatcher(baseConfig.enableClientFlowControl);
            lock (dispatchers)
            {
                dispatchers.Add(dispatcher);
            }
            return dispatcher;
        }

        public IProducerSession CreateProducerSession(ISIDestinationAddress destAddr, CoreDestinationType destType, IOrderingContext orderContext, String alternateUser)
        {
            CheckClosed();
            return new ProducerSession(this, destAddr);
        }

        public IProducerSession CreateProducerSession(ISIDestinationAddress destinationAddress, String discriminator, CoreDestinationType destinationType, IOrderingContext orderContext, String alternateUser)
        {
            CheckClosed();
            return new ProducerSession(this, destinationAddress);
        }

        public void Send(ISIBusMessage msg, ISITransaction transaction, ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, IOrderingContext orderContext, String alternateUser)
        {
            Send(msg);
        }

        /// <summary>
        /// Publishes a message; its topic is the message's discriminator.
        /// </summary>
        internal void Send(ISIBusMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Send");

            CheckClosed();
            clientConnection.Send(((IWmqiMessage)msg).Encode(clientConnection));

            if (tc.EntryEnabled) Tr.Exit(tc, "Send");
        }

        public IConsumerSession CreateConsumerSession(ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, ISelectionCriteria criteria, Reliability reliability, Boolean enableReadAhead, Boolean noLocal, Reliability unrecoverableReliability, Boolean bifurcatable, String alternateUser)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConsumerSession");

            CheckClosed();
            ConsumerSession consumer = new ConsumerSession(this, destinationAddress, null,
                criteria.Discriminator, criteria.SelectorString, noLocal,
                destinationAddress.MulticastEnabled, destinationAddress.ReliableMulticast,
                baseConfig.enableClientFlowControl);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateConsumerSession", consumer);
            return consumer;
        }

        /// <summary>
        /// Nothing to do: the broker creates a durable subscription when its first subscriber
        /// subscribes under the name (CreateConsumerSessionForDurableSubscription).
        /// </summary>
        public void CreateDurableSubscription(String subscriptionName, String durableSubscriptionHome, ISIDestinationAddress destinationAddress, ISelectionCriteria criteria, Boolean supportsMultipleConsumers, Boolean nolocal, String alternateUser)
        {
            CheckClosed();
        }

        /// <summary>
        /// Subscribes under the durable name; the broker creates the subscription or resumes the
        /// one of that name.
        /// </summary>
        public IConsumerSession CreateConsumerSessionForDurableSubscription(String subscriptionName, String durableSubscriptionHome, ISIDestinationAddress destinationAddress, ISelectionCriteria criteria, bool supportsMultipleConsumers, bool nolocal, Reliability reliability, bool enableReadAhead, Reliability unrecoverableReliability, Boolean bifurcatable, String alternateUser)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConsumerSessionForDurableSubscription", subscriptionName);

            CheckClosed();
            ConsumerSession consumer = new ConsumerSession(this, destinationAddress, subscriptionName,
                criteria.Discriminator, criteria.SelectorString, nolocal,
                destinationAddress.MulticastEnabled, destinationAddress.ReliableMulticast,
                baseConfig.enableClientFlowControl);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateConsumerSessionForDurableSubscription", consumer);
            return consumer;
        }

        public void DeleteDurableSubscription(String subscriptionName, String durableSubscriptionHome)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteDurableSubscription", subscriptionName);

            CheckClosed();
            clientConnection.DeleteDurableSubscription(subscriptionName);

            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteDurableSubscription");
        }

        /// <summary>
        /// A closed consumer's subscription ends at the broker (a durable one stays there,
        /// inactive) and is no longer matched here.
        /// </summary>
        internal void ConsumerClosed(ConsumerSession consumer)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ConsumerClosed");

            SubscriptionInfo found = null;
            lock (clientConnection.AllSubs.SyncRoot)
            {
                foreach (SubscriptionInfo subInfo in clientConnection.AllSubs.Values)
                {
                    if (subInfo.tsi == consumer) found = subInfo;
                }
            }
            if (found != null) clientConnection.Unsubscribe(found);

            if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerClosed");
        }

        /// <summary>
        /// A temporary topic lies under the connection's own prefix, so only this connection
        /// can use it. Queues (Distribution.One) do not exist on a broker.
        /// </summary>
        public ISIDestinationAddress CreateTemporaryDestination(Distribution distribution, String destinationPrefix)
        {
            CheckClosed();
            if (distribution == Distribution.One)
            {
                throw new SINotPossibleInCurrentConfigurationException();
            }
            int count;
            lock (this)
            {
                count = ++temporaryCount;
            }
            string name = clientConnection.TemporaryTopicPrefix + BaseConfig.SUBTOPIC_SEPARATOR + destinationPrefix + count;
            return SIDestinationAddressFactory.Instance.CreateSIDestinationAddress(name, false);
        }

        public void DeleteTemporaryDestination(ISIDestinationAddress destinationAddress)
        {
            CheckClosed();
        }

        public void AddConnectionListener(ISICoreConnectionListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void RemoveConnectionListener(ISICoreConnectionListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        public ISICoreConnectionListener[] ConnectionListeners
        {
            get
            {
                lock (listeners)
                {
                    return (ISICoreConnectionListener[])listeners.ToArray(typeof(ISICoreConnectionListener));
                }
            }
        }

        /// <summary>
        /// Tells the listeners that the link to the broker was lost.
        /// </summary>
        internal void CommsFailure(SIConnectionLostException exception)
        {
            foreach (ISICoreConnectionListener listener in ConnectionListeners)
            {
                listener.CommsFailure(this, exception);
            }
        }

        /// <summary>
        /// Closes the broker connection and stops the session dispatchers. Closing the client
        /// connection closes this one too, so a second call returns at once.
        /// </summary>
        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close");

            lock (this)
            {
                if (closed)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Close");
                    return;
                }
                closed = true;
            }

            clientConnection.Close();
            lock (dispatchers)
            {
                foreach (SessionDispatcher dispatcher in dispatchers)
                {
                    dispatcher.Close(null, true);
                }
                dispatchers.Clear();
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Close");
        }

        public String ResolvedUserId
        {
            get { return clientConnection.Credentials.UserId; }
        }

        public string MEName
        {
            get { return clientConnection.ConnectionInfo; }
        }

        public string MEUuid
        {
            get { return null; }
        }

        public String ApiLevelDescription
        {
            get { return "RTT " + baseConfig.majorVersion + "." + baseConfig.minorVersion; }
        }

        public Int64 ApiMajorVersion
        {
            get { return baseConfig.majorVersion; }
        }

        public Int64 ApiMinorVersion
        {
            get { return baseConfig.minorVersion; }
        }

        public byte[] InitialUniqueId
        {
            set { }
        }

        public Boolean IsEquivalentTo(ISICoreConnection rhs)
        {
            return rhs == this;
        }

        public ISICoreConnection CloneConnection()
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public ISIUncoordinatedTransaction CreateUncoordinatedTransaction()
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public ISIXAResource SIXAResource
        {
            get { throw new SINotPossibleInCurrentConfigurationException(); }
        }

        public ISIBusMessage ReceiveWithWait(ISITransaction transaction, Reliability unrecoverableReliability, ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, ISelectionCriteria criteria, Reliability reliability, int timeout, String alternateUser)
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public ISIBusMessage ReceiveNoWait(ISITransaction transaction, Reliability unrecoverableReliability, ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, ISelectionCriteria criteria, Reliability reliability, String alternateUser)
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public IDestinationConfiguration GetDestinationConfiguration(ISIDestinationAddress destinationAddress)
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public IBrowserSession CreateBrowserSession(ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, ISelectionCriteria criteria, String alternateUser)
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public void SendToExceptionDestination(ISIDestinationAddress address, ISIBusMessage message, int reason, String[] inserts, ISITransaction tran, string alternateUser)
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        public IBifurcatedConsumerSession CreateBifurcatedConsumerSession(long id)
        {
            throw new SINotPossibleInCurrentConfigurationException();
        }

        private void CheckClosed()
        {
            if (closed)
            {
                throw new SIConnectionUnavailableException(nls.FormatResString("CONNECTION_CLOSED_CWSWI0030"));
            }
        }
    }
}
