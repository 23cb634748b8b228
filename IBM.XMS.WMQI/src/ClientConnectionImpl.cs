using System;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// Client side of one broker connection: authenticates, checks the protocol version, matches
    /// tracked requests to their replies, and delivers incoming messages to subscriptions. Most
    /// shared state is guarded by the instance lock; feature exchange has its own lock.
    /// </summary>
    internal class ClientConnectionImpl : IClientConnection, ICommsConnection
    {
        /// <summary>
        /// Starting size of the tracking tables. They double when full and never shrink, so this
        /// caps nothing.
        /// </summary>
        private const int NUM_OUTREQS = 8;
        //TR variables
        private static readonly TraceComponent tc = Tr.Register(typeof(ClientConnectionImpl), "XmsWmqi", "IBM.XMS.NLS.CWSWIMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;

        private IByteBufferFactory bufferFactory = ByteBufferFactory.Instance;
        private Hashtable allDurableSubs = new Hashtable();

        //map of subscription ids to their holders.
        private Hashtable allSubs = new Hashtable();
        //keep track of req nums.
        private int[] outReqs;
        //map track ids to their response holders.  Entries with IDs between
        //1 and the number of tracked messages we have sent are fixed and represent responses. 
        private object[] responseHolders;

        //wait/notify lock for feature exchange
        private Object featureLock = new Object();

        private MinimalMatchMaker match = new MinimalMatchMaker();

        //VARIABLES USED IN THE CONNECTIONIMPL CODE
        private RTTOutgoing rttOutgoing;
        private System.Exception lastException;
        private bool connectionDropped = true;
        private string temporaryTopicPrefix;
        private string clientId;
        private string publisherId;
        private Credentials credentials;
        private ConnectionProperties connProps;
        private CoreConnection coreConnection;
        private IConversation conversation;
        private bool isInFeatureExchange;
        private IWmqiTable multicastFeature;
        private bool haltExecution;
        private bool isActive;
        private Multicast.ConnectionMulticastSupport multicastSupport;
        private Security security;
        private BaseConfig baseConfig;
        private ConnectionMonitor connectionMonitor;
        private long rwr;
        private long rwfm;
        private int maxWindowSize;

        public void Connect()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Connect");

            try
            {

                // Both tracking tables are rebuilt on each Connect, so tracking numbers from an
                // earlier connection are no longer valid.
                outReqs = new int[NUM_OUTREQS];
                responseHolders = new object[NUM_OUTREQS];


                rttOutgoing = new RTTOutgoing(this, match);

                RTTIncoming rttIn = new RTTIncoming(this, rttOutgoing, match);
                conversation = new ConversationImpl(connProps, rttIn, baseConfig);
                // The returned version holds the major number in bits 16-23 and the minor number
                // in bits 0-7. For example 0x00010002 gives major 1, minor 2.
                int version = security.Authorize(conversation, credentials, baseConfig.authTimeout);

                //The client sends its version number in the Connect token and the server replies with the
                //same version number on the ConnectionUpdate token.  The client and the server therefore
                //must both support the same version number.  If not the connection will fail.
                baseConfig.majorVersion = ((version >> 16) & 0xff);
                baseConfig.minorVersion = ((version >> 0) & 0xff);
                // Both numbers must equal the built-in constants exactly. A server one minor
                // version ahead is refused just like an older one.
                if (baseConfig.majorVersion != BaseConfig.MAJOR_VERSION || baseConfig.minorVersion != BaseConfig.MINOR_VERSION)
                {
                    String invalidVersionMsg = nls.FormatResString("INVALID_VERSION_CWSWI0000", new object[] { baseConfig.majorVersion, baseConfig.minorVersion });
                    throw new SIAuthenticationException(invalidVersionMsg);
                }

                //Store additional client information
                ICompHandshake comp =
               (ICompHandshake)IBM.XMS.Formats.MFP.CompHandshakeFactory.GetInstance(ConnectionType.WMQI);
                comp.CompStartHandshake(this, version);

                //we've authorized, and authorized messages have been sent by the security
                //plugin.  Time to start the conversation delivery thread so that it can process
                //and dispatch the server response messages.
                conversation.Activate();

                lock (this)
                {
                    // Blocks until GotConnection sets the prefix. The wait has no timeout, so if
                    // the grant never arrives Connect stays here.
                    while (temporaryTopicPrefix == null)
                    {
                        Monitor.Wait(this);
                    }
                }

                rttOutgoing.StartDelivery();
                if (baseConfig.multicastEnabled)
                {
                    // Set before the query is sent so that WaitForFeature waits for the reply
                    // rather than returning at once.
                    isInFeatureExchange = true;
                    rttOutgoing.QueryMulticastFeature();
                }

                connectionMonitor = new ConnectionMonitor(this, rttOutgoing, baseConfig);
            }
            catch (SocketException soe)
            {
                /* 259845 */
                String msg = nls.FormatResString("CONNECTION_FAILED_CWSWI0001", new object[] { });
                throw new SIConnectionUnavailableException(msg, soe);
            }
            catch (Exception ex)
            {
                FFDCFilter.ProcessException(ex, "IBM.XMS.WMQI.ClientConnectionImpl.Connect", "XMS_WMQI_3", this);
                throw ex;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Connect");
        }

        internal ClientConnectionImpl(Security security, ConnectionProperties connProps, Credentials credentials, BaseConfig baseConfig)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClientConnectionImpl");
            this.security = security;
            this.connProps = connProps;
            this.credentials = credentials;
            this.baseConfig = baseConfig;

            isActive = true;

            if (tc.EntryEnabled) Tr.Exit(tc, "ClientConnectionImpl");
        }

        /// <summary>
        /// getter and setter for coreconnection
        /// </summary>
        public ISICoreConnection CoreConnection
        {
            get { return coreConnection; }
            set { coreConnection = (CoreConnection)value; }
        }

        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close");
            isActive = false;

            // This flag is cleared when SetException ends the connection, so a dropped link is not
            // sent a disconnect.
            if (connectionDropped)
            {                             // d140403
                rttOutgoing.Disconnect();   // d140403
            }

            if ( connectionMonitor != null ) { connectionMonitor.Stop(); connectionMonitor = null; }
            if (coreConnection != null) { coreConnection.Close(); coreConnection = null; }
            if (conversation != null) { conversation.Close(); conversation = null; }
            if (multicastSupport != null) { multicastSupport.Close(); multicastSupport = null; }

            if (tc.EntryEnabled) Tr.Exit(tc, "Close");
        }

        public byte[] TrmHandshakeExchange(byte[] data)
        {
            /* Not implemented */
            return null;
        }
        public byte[] MfpHandshakeExchange(byte[] data)
        {
            /* Not implemented */
            return null;
        }
        public void SendMFPSchema(byte[] data)
        {
            /* Not implemented */
        }

        public byte[] RequestMFPSchemata(byte[] data)
        {
            /* Not implemented */
            return null;
        }

        public object UniqueLinkObject { get { return null; } }

        public string ConnectionInfo { get { return connProps.EndPoint.ToString(); } }

        public object MetaData { get { return null; } }


        /// <summary>
        /// Sends each buffer in list order. Every element must be a byte array or the cast throws.
        /// </summary>
        internal void Send(IList bufs)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Send");
            for (int i = 0; i < bufs.Count; i++)
            {
                byte[] buf = (byte[])bufs[i];
                conversation.Send(bufferFactory.Make(buf));
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Send");
        }

        /// <summary>
        /// Returns the lowest free tracking number of 1 or more and marks it pending with -1. Slot
        /// 0 is never handed out. When every slot is taken, both tables double, so with 8 slots the
        /// next number is 8 and the tables grow to 16.
        /// </summary>
        internal int GetTrackingNumber()
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "GetTrackingNumber");

            int track;

            lock (this)
            {
                for (track = 1; track < outReqs.Length; track++)
                {
                    if (outReqs[track] == 0)
                        break;
                }
                if (track == outReqs.Length)
                {
                    int[] outReqs2 = new int[outReqs.Length * 2];
                    Array.Copy(outReqs, 0, outReqs2, 0, outReqs.Length);
                    outReqs = outReqs2;
                    object[] holders2 = new object[responseHolders.Length * 2];
                    Array.Copy(responseHolders, 0, holders2, 0, responseHolders.Length);
                    responseHolders = holders2;
                }
                outReqs[track] = -1;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetTrackingNumber", track);
            return track;
        }

        internal void CheckException()
        {
            if (lastException != null)
            {
                Close();
            }
        }

        /// <summary>
        /// Waits until PostTrack replaces the -1 marker or an exception is recorded. It then
        /// returns the posted value and frees the slot for reuse.
        /// </summary>
        internal int WaitFor(int track)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WaitFor");

            int retval;
            lock (this)
            {
                while (outReqs[track] == -1 && lastException == null)
                {
                    try { Monitor.Wait(this); }
                    catch (System.Exception) { }
                }
                // If an error ended the wait, this closes the connection. The returned value is
                // then still -1.
                this.CheckException();
                retval = outReqs[track];
                outReqs[track] = 0;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "WaitFor");
            return retval;
        }

        /// <summary>
        /// A negative id means the server refused the subscription. The request's holder is then
        /// left in place and nothing is registered.
        /// </summary>
        internal void CompleteSubscribe(int id, IWmqiSubscribeReply msg, bool reactivate)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CompleteSubscribe");

            if (id < 0)
            {
                if (tc.DebugEnabled) { Tr.Debug(tc, "Subscription failed.", id); }
                if (tc.EntryEnabled) Tr.Exit(tc, "CompleteSubscribe");
                return;
            }

            SubscriptionInfo info = (SubscriptionInfo)responseHolders[msg.Track];
            info.subid = id;

            // When multicast is on, the registration below is skipped entirely. This includes the
            // tmin, reconnect id, durable catch-up and reactivation handling.
            if (baseConfig.multicastEnabled)
            {
                //Set the flags that indicate whether this was a multicast subscription
                CompleteMulticastSubscribe(info, msg);
                if (tc.EntryEnabled) Tr.Exit(tc, "CompleteSubscribe");
                return;
            }


            if (info.subMode != SubscriptionMode.BestEffort)
            {
                // Reactivating a durable or other non-best-effort subscription is refused here.
                if (reactivate)              // F172610
                {  /* 273941 */
                    String nlsMessage = nls.FormatResString("REACTIVATE_SUBSCRIPTION_CWSWI0020", new object[] { });
                    throw new System.NotSupportedException(nlsMessage);
                }

                IWmqiTable tmins = msg.TminsTable;

                for (int i = 0; i < tmins.Count; i++)
                {
                    info.tmin.Set((long)tmins[i, WmqiTableOffsets.TminsPubEnd], (long)tmins[i, WmqiTableOffsets.TminsTmin]);
                }

                if (info.subMode == SubscriptionMode.Durable)
                {
                    /* Fix bug# IY23061 */
                    info.reconnId = msg.ReconnId;
                }
                //start stop renewed
                if (info.subMode == SubscriptionMode.Durable)
                {
                    IWmqiTable t = msg.StartTimeTable;

                    for (int i = 0; i < t.Count; i++)
                        info.delivered.Set((long)t[i, WmqiTableOffsets.StartTimePubEnd], (long)t[i, WmqiTableOffsets.StartTimeStamp]);
                }
                //start stop renewed ends

            }

            // Adding a duplicate reconnect id or subscription id to either table throws
            // ArgumentException.
            if (info.subMode == SubscriptionMode.Durable)
            {
                info.InitializeCatchup();
                allDurableSubs.Add(info.reconnId, info);
            }

            allSubs.Add(info.subid, info);
            info.active = true;
            /* End 252483 & 259009 */

            if (tc.EntryEnabled) Tr.Exit(tc, "CompleteSubscribe");
        }

        /// <summary>
        /// The server process a multicast request and updates the wmqiSubscribeReply
        /// with the results of the request.  Do necessary cleanup and register the subscription
        /// for multicast support
        /// </summary>
        /// <param name="subInfo"></param>
        /// <param name="msg"></param>
        private void CompleteMulticastSubscribe(SubscriptionInfo subInfo, IWmqiSubscribeReply msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CompleteMulticastSubscribe");

            // The original match entry is removed before the multicast topics are added, so the
            // subscription is not matched twice.
            if (msg.MulticastEnabled)
            {
                SubscriptionInfo updatedSub = subInfo;

                //Remove the old subscription based on the original temp destination
                match.RemoveSubscription(subInfo); //need to remove as this has been updated now

                //Update the subscription information held in the SubscriptionInfo
                //object on this client
                updatedSub.multicastEnabled = true;
                IWmqiTable mtt = msg.TopicsTable;
                if (mtt != null)
                {
                    for (int i = 0; i < mtt.Count; i++)
                    {
                        updatedSub.AddMulticastTopic(new Multicast.RTTMulticastTopic((Array)mtt[i]));
                        // The requested reliable flag is only narrowed using the first topic's
                        // column 4. Every topic's column 4 is then overwritten with that combined
                        // value.
                        if (i == 0) updatedSub.multicastReliable = (((bool)mtt[i, WmqiTableOffsets.MulticastTableReliable]) && updatedSub.multicastReliable);
                        mtt[i, WmqiTableOffsets.MulticastTableReliable] = updatedSub.multicastReliable;
                    }

                    //register the subscription with the multicast support, this starts
                    //processing multicast messages for this subscription
                    multicastSupport.RegisterTopics(updatedSub);
                }
            }
            else
            {
                subInfo.multicastEnabled = false;
                subInfo.multicastReliable = false;
            }
            // Registration runs whether or not the server accepted multicast, so the subscription
            // is always recorded and marked active.
            allSubs.Add(subInfo.subid, subInfo);
            subInfo.active = true;
            if (tc.EntryEnabled) Tr.Exit(tc, "CompleteMulticastSubscribe");
        }

        internal void PostTrack(int track, int val)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PostTrack");

            lock (this)
            {
                outReqs[track] = val;
                // PulseAll because several WaitFor callers may share the lock. Each one checks its
                // own slot.
                Monitor.PulseAll(this);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "PostTrack");
        }

        internal void NewMessageForClient(SubscriptionInfo subInfo, RTTMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewMessageForClient");

            msg.subInfo = subInfo;

            // Once one consumer refuses a message, every later message on this connection is
            // dropped and the connection is failed.
            if (haltExecution)
            {
                return;
            }

            if (!((ConsumerSession)subInfo.tsi).NewMessage(msg, true)) haltExecution = true;
            if (haltExecution) SetException(new SIConnectionUnavailableException());

            if (tc.EntryEnabled) Tr.Exit(tc, "NewMessageForClient");
        }

        internal void DeliverUntargeted(SubscriptionInfo subInfo, RTTMessage m)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeliverUntargeted");

            bool deliveryRequired = true;
            IWmqiMessage wmqiMsg = m.wmqiMessage;
            bool persistent = wmqiMsg.Persistent;

            //If the message is persistent, check whether it's already in our prehistory.
            if (persistent)
            {
                long pubendId = wmqiMsg.PubendId;
                // Persistent messages are checked against the subscription's catch-up state for
                // their pubend, so ones it already holds are not delivered twice.
                deliveryRequired = subInfo.GetCatchup(pubendId);
            }

            if (deliveryRequired)
            {
                m.subInfo = subInfo;
                m.targetted = false;
                NewMessageForClient(subInfo, m);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "DeliverUntargeted");
        }

        internal void NewMulticastMessage(ArrayList subscriptions, IWmqiMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewMulticastMessage");

            foreach (SubscriptionInfo subInfo in subscriptions)
            {
                // Each subscription gets its own RTTMessage wrapper around its own copy, because
                // delivery sets per-subscription fields on it and each session decodes its body.
                RTTMessage rttMsg = new RTTMessage((IWmqiMessage)msg.Received);
                if (match.DoesThisMatch(this, subInfo, rttMsg))
                {
                    rttMsg.subInfo = subInfo;
                    NewMessageForClient(subInfo, rttMsg);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "NewMulticastMessage");
        }

        /// <summary>
        /// Only the first exception is kept and wakes the waiting threads. Later calls do nothing.
        /// </summary>
        internal void SetException(Exception e)
        {
            if (tc.EventEnabled) { Tr.Exception(tc, e); }
            bool firstException = false;
            lock (this)
            {
                if (lastException == null)
                {
                    lastException = e;
                    firstException = true;
                    Monitor.PulseAll(this);
                }

                // [f177729] Ensure an exception causes the connection to be terminated
                // in order to stop all subsequent API calls.
                if (firstException)
                {
                    // Runs only while the connection is active, so Close is not repeated after a
                    // normal close.
                    if (isActive)
                    {
                        isActive = false;
                        connectionDropped = false;          // d140403

                        IDictionaryEnumerator dictEnum = allSubs.GetEnumerator();

                        while (dictEnum.MoveNext())
                        {
                            SubscriptionInfo subInfo = (SubscriptionInfo)dictEnum.Value;
                            if (multicastSupport != null)
                                multicastSupport.DeregisterAllTopics(subInfo);
                        }

                        Close();
                    }
                }

            }
            lock (featureLock)
            {
                Monitor.PulseAll(featureLock);
            }
        }

        /// <summary>
        /// Calls that would not change the window are ignored. An advertisement is sent only when
        /// the freed space reaches at least half of maxWindowSize. For example, with a maximum of
        /// 100, rwfm+limit-rwr must be 50 or more.
        /// </summary>
        public void AdvanceRecvWindow(int limit)
        {
            if (!baseConfig.enableClientFlowControl) return;

            long nextRwfm;

            lock (this)
            {
                if (rwfm + limit == rwr) return;
                nextRwfm = (rwfm + limit) - rwr;

                // With maxWindowSize at 0 or below, advertisements are never sent.
                if (maxWindowSize > 0 && (nextRwfm * 2) >= maxWindowSize)
                {
                    rttOutgoing.SendFreeWindowAdvertisement(rwr + 1, nextRwfm);
                    rwr += nextRwfm;
                }
            }
        }

        public void SetMaxWindowSize(int v)
        {
            lock (this)
            {
                maxWindowSize = v;
            }
        }

        internal void GotConnection(IWmqiConnGrantMessage connGrantMsg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GotConnection");

            // The prefix is written before the pulse, and Connect treats a non-null prefix as a
            // completed handshake.
            temporaryTopicPrefix =
                BaseConfig.TEMP_TOPIC_PREFIX + connGrantMsg.Server + BaseConfig.SUBTOPIC_SEPARATOR + connGrantMsg.Connection;
            coreConnection.ClientUniqueId = connGrantMsg.Client;
            clientId = connGrantMsg.ClientId;
            publisherId = connGrantMsg.PublisherId;

            lock (this)
            {
                Monitor.Pulse(this);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GotConnection");
        }

        /// <summary>
        /// Called when the Server pushes an update with a new set of multicast topics
        /// </summary>
        /// <param name="topics"></param>
        internal void UpdateTopics(IWmqiTable topics)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UpdateTopics");

            //If topics is null, the update was probably for a different type
            //of feature that this client does not support.  There is no need
            //to start listening on a destination if the topics are null
            if (topics != null)
            {
                Multicast.RTTMulticastTopic[] newTopics = new Multicast.RTTMulticastTopic[topics.Count];
                for (int i = 0; i < topics.Count; i++)
                {
                    newTopics[i] = new Multicast.RTTMulticastTopic((Array)topics[i]);
                }

                multicastSupport.UpdateTopics(newTopics);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UpdateTopics");
        }

        internal void WaitForFeature(String featureName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WaitForFeature");

            lock (featureLock)
            {
                bool found = false;
                // Exits when the named feature is listed, the exchange ends or the connection fails.
                // The feature list is checked before each wait, so the wake-up from the Features
                // setter or SetException is needed to re-check it.
                while (isInFeatureExchange && !found && lastException == null)
                {
                    if (multicastFeature != null)
                        for (int i = 0; i < multicastFeature.Count; i++)
                        {
                            if (featureName.Equals(multicastFeature[i, 0]))
                            {
                                found = true;
                                break;
                            }
                        }
                    try { Monitor.Wait(featureLock); }
                    catch (System.Exception) { }
                }

                this.CheckException();

            }
            if (tc.EntryEnabled) Tr.Exit(tc, "WaitForFeature");
        }

        internal IWmqiTable Features
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "setFeatures");

                lock (featureLock)
                {
                    // Ends the exchange and creates the multicast support even when the feature
                    // table is null. The waiter is woken even if that creation fails.
                    multicastFeature = value;
                    isInFeatureExchange = false;
                    try { multicastSupport = new Multicast.ConnectionMulticastSupport(this, multicastFeature); }
                    finally { Monitor.PulseAll(featureLock); }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "setFeatures");
            }
        }

        internal SubscriptionInfo Subscribe(ConsumerSession consumer, ISIDestinationAddress destAddr, String durableSubName, String topic,
                                            String selector, bool multicastEnabled, bool reliableMulticast)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Subscribe");

            SubscriptionInfo info = new SubscriptionInfo();
            /* Fix bug# PK01282 */
            bool jmsDurable = durableSubName == null ? false : true;
            info.topic = topic;
            info.selector = selector;
            info.subMode = jmsDurable ? SubscriptionMode.Durable : SubscriptionMode.BestEffort;
            info.reconnId = null;
            info.isJMSdurable = jmsDurable;
            info.appName = durableSubName;
            info.tsi = consumer;
            info.multicastReliable = reliableMulticast;

            int track = GetTrackingNumber();
            // The holder must be stored before the request goes out, because CompleteSubscribe
            // looks it up by tracking number.
            responseHolders[track] = info; /* Bug# PK09370 */
            rttOutgoing.Subscribe(track, info, multicastEnabled, reliableMulticast);
            if (tc.EntryEnabled) Tr.Exit(tc, "Subscribe");
            return info;
        }

        /// <summary>
        /// Ends a subscription: it is no longer matched or registered here, and the broker is told
        /// unless the connection has already ended.
        /// </summary>
        internal void Unsubscribe(SubscriptionInfo info)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Unsubscribe");

            match.RemoveSubscription(info);
            lock (this)
            {
                allSubs.Remove(info.subid);
                if (info.reconnId != null) allDurableSubs.Remove(info.reconnId);
            }
            if (multicastSupport != null) multicastSupport.DeregisterAllTopics(info);
            if (isActive) rttOutgoing.Unsubscribe(info);

            if (tc.EntryEnabled) Tr.Exit(tc, "Unsubscribe");
        }

        internal void DeleteDurableSubscription(String durableSubName)
        {
            rttOutgoing.DeleteDurableSubscription(durableSubName);
        }

        internal void ResetConnectionMonitor()
        {
            if (connectionMonitor != null) connectionMonitor.Reset();
        }

        internal Credentials Credentials { get { return credentials; } }
        internal Hashtable AllSubs { get { return allSubs; } }
        internal bool IsActive { get { return isActive; } }
        internal string TemporaryTopicPrefix { get { return temporaryTopicPrefix; } }
        internal bool IsIPv6 { get { return false; } }
        internal ConnectionProperties ConnectionProperties { get { return connProps; } }
    }
}
