using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using IBM.XMS.Comms;
using IBM.XMS.Comms.Multicast;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI.Multicast
{
    /// <summary>
    /// This class does the multicast stuff for the ClientConnection.
    /// It registers and deregisters topics with the underlying 
    /// multicast infrastructure and directs incoming multicast messages
    /// to the appropriate subscription objects on the connection
    /// </summary>
    internal class ConnectionMulticastSupport :
        IMulticastStreamReceiveListener
    {
        private static TraceComponent tc = Tr.Register(typeof(ConnectionMulticastSupport),
            "XmsWmqi",
            "IBM.XMS.NLS.CWSWIMessages");

        private IMulticastStreamReceiver streamReceiver;

        private static WmqiMessageFactory messageFactory = WmqiMessageFactory.Instance;

        private ClientConnectionImpl connection;

        /// A hashtable RTTMulticastTopic keyed to topic string. This is 
        /// almost identical to the topicmap in the broker multicast 
        /// publication table.
        private Hashtable multicastTopics;

        /// A Hashtable of SubscriptionInfo objects keyed by the registering
        /// topic which was used to register that subscription. The 
        /// SubscriptionInfo objects hold a list of the multicast topices
        /// in use to receive messages for this subscription
        private Hashtable topicToSusbcriptions;

        /// A hashtable of hashtables that is keyed by partition Label hold a
        /// hashtable of RTTMulticastTopic keyed on topic for all the child
        /// topics of that partition
        private Hashtable partitionTopics;

        /// The address of the multicast interface on this machine to use
        /// for receiving multicast
        private IPAddress brokerMulticastInterface;

        /// <summary>
        /// Create a ConnectionMulticastSupport object for the connection
        /// with the required description of the multicast structures.
        /// </summary>
        /// <param name="connection">
        /// the ClientConnectionImpl that we service for
        /// </param>
        /// <param name="multicastFeature">
        /// the mutlicast MQMD feature from the control message that
        /// describes the multicast structures and connection parameters
        /// </param>
        public ConnectionMulticastSupport(
            ClientConnectionImpl connection,
            IWmqiTable multicastFeature)
        {
            // Stays null until one of the branches below resolves an address; it then overrides
            // any MulticastInterface value GetMulticastConfig copied in from the broker feature.
            string localAddress = null;

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ConnectionMulticastSupport");
            }

            this.connection = connection;
            multicastTopics = new Hashtable();
            topicToSusbcriptions = new Hashtable();
            partitionTopics = new Hashtable();

            string address;

            // This must run before localAddress is written into the config, because it also sets
            // brokerMulticastInterface, which RegisterTopic and DeregisterTopic pass to the stream
            // receiver. If multicastFeature is null the result is null, and the indexer assignment
            // below would then throw.
            NameValueCollection multicastConfig =
                GetMulticastConfig(multicastFeature);

            if (connection.ConnectionProperties.LocalAddress != null)
            {
                string localAddressConn = connection.ConnectionProperties.LocalAddress;

                // Splitting on '(' ',' and ')' keeps only the text before the first bracket or
                // comma. For example, "host(1414)" and "host,1414" both give "host".
                string[] splits = localAddressConn.Split(new char[] { '(', ',', ')' });

                address = splits.GetValue(0).ToString().Trim();

                // An address given as only a port, such as "(1414)", leaves an empty host part,
                // so the machine host name is used instead.
                if (!string.IsNullOrEmpty(address))
                {
                    localAddress = InternetProtocol.GetIPAddress(address).ToString();
                }
                else
                {
                    localAddress = InternetProtocol.GetIPAddress(System.Net.Dns.GetHostName()).ToString();
                }
            }
            else
            {
                localAddress = InternetProtocol.GetIPAddress(System.Net.Dns.GetHostName()).ToString();
            }

            // The address of the connection's own local interface replaces the broker-supplied
            // interface, so the receiver binds to the same interface the connection uses.
            multicastConfig["MulticastInterface"] = localAddress;

           
            // The receiver is created only after the config is complete, because the factory reads
            // the whole collection when it builds the receiver.
            streamReceiver = MulticastFactory.Instance.GetStreamReceiver(
                multicastConfig
                );
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ConnectionMulticastSupport");
            }
        }

        /// <summary>
        /// Register all the topics that we're interested in on
        /// this subscription. This may duplicate some topics already
        /// registered on other subscriptions - in this case
        /// we add the topic to our registry of topics, but don't
        /// re-register with the multicast receiver
        /// </summary>
        /// <param name="subInfo"></param>
        public virtual void RegisterTopics(
            SubscriptionInfo subInfo)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RegisterTopics");
            }

            if (subInfo.MulticastTopics != null)
            // Register each topic that was handed to us in the
            // command reply
            {

                // Each topic goes through RegisterTopic, which adds it to the per-topic
                // subscription list. Topics already known from other subscriptions are still
                // passed to the stream receiver if they are enabled.
                foreach (RTTMulticastTopic atopic in subInfo.MulticastTopics.Values)
                {
                    RegisterTopic(subInfo, atopic);
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "RegisterTopics");
            }
        }

        /// <summary>
        /// Register a topic with the multicast infrastructure for the given
        /// subscription. This means we keep a list of subscriptions for the
        /// topic as well as registering with the multicast handler which will
        /// give us the traffic back if we don't know any subscriptions for it
        /// but we do want the message e.g. a root publish
        /// </summary>
        /// <param name="subInfo">
        /// The subscription which we are registering for
        /// </param>
        /// <param name="topic">
        /// The multicast topic object
        /// </param>
        public virtual void RegisterTopic(
            SubscriptionInfo subInfo,
            RTTMulticastTopic topic)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RegisterTopic");
            }

            ArrayList subs = null;

            // first find the list of subscriptions for the topic registered
            // by this subscription, if the subcription list isn't registered
            // then if is a partition entry in the partitionTopics table
            // then we can ignore the partition label and go on with the
            // child topic
            if (topicToSusbcriptions.ContainsKey(topic.Topic))
            {
                subs = (ArrayList)
                    topicToSusbcriptions[topic.Topic];
            }
            else
            {
                subs = new ArrayList();
                topicToSusbcriptions.Add(
                    topic.Topic, subs);
            }

            // If we have a partition label the we may need to issue a
            // SubReq on this topic if nobody else has subscribed yet
            // We stash the associations for the Parition even though
            // we aren't doing a SubReq for it

            if (topic.PartitionLabel != null)
            {
                // If a partition child already has a key when it is registered, it is flagged for
                // rekeying. UpdateTopics clears this flag again when the topic is disabled.
                if (topic.key != null)
                {
                    topic.rekey = true;
                }

                Hashtable childTopics;
                if (partitionTopics.ContainsKey(
                    topic.PartitionLabel))
                {
                    childTopics = (Hashtable)
                        partitionTopics[topic.PartitionLabel];
                }
                else
                {
                    childTopics = new Hashtable();
                    partitionTopics.Add(
                        topic.PartitionLabel, childTopics);
                }

                // The indexer is used instead of Add, so registering the same child from a second
                // subscription replaces the entry rather than throwing on a duplicate key.
                childTopics[topic.Topic] = topic;
            }


            // If there isn't already and interest on this topic then
            // add this subscription to the subscription list as normal

            if (subs.IndexOf(subInfo) < 0)
            {
                lock (subs)
                {
                    subs.Add(subInfo);
                }
            }

            // OK - now we know that a message for this topic should be given
            // to the consumers on the list of connections for it, we need to
            // register a downcall to ourselves to process any multicast
            // messages that we get delivered via the multicast receiver
            // This call should return immediately to the caller - however
            // we should be prepared to receive concurrent calls from any
            // of the i/o threads which correspond the group addresses and
            // ports for the multicast topics

            if (!multicastTopics.ContainsKey(topic.Topic))
            {
                multicastTopics.Add(topic.Topic, topic);
            }
            else if (topic.Enabled)
            {
                RTTMulticastTopic knownTopic = (RTTMulticastTopic)multicastTopics[topic.Topic];
                if (!knownTopic.Enabled)
                {
                    multicastTopics[topic.Topic] = topic;
                }
            }

            // Disabled topics are recorded in the tables but never registered with the receiver.
            // They produce no traffic until UpdateTopics enables them.
            if (topic.Enabled)
            {
                streamReceiver.RegisterTopic(topic, brokerMulticastInterface, this, connection.IsIPv6, topic.HasQop);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "RegisterTopic");
            }
        }

        /// <summary>
        /// Deregister a topic with the multicast infrastructure for the given
        /// subscription. This means removing it from the list of subscriptions
        /// for the topic in Hashtable refered to by topicToSusbcriptions
        /// and possibly remove the topic from the array list referred to
        /// by MulticastUnsubFilters in the given connection if it isn't being
        /// used by anyone else. Finally we deregister with the multicast
        /// handler - which means that its gone
        /// </summary>
        /// <param name="subInfo">
        /// The subscription to deregister for
        /// </param>
        /// <param name="topic">
        /// the topic to deregister
        /// </param>
        public virtual void DeregisterTopic(
            SubscriptionInfo subInfo,
            RTTMulticastTopic topic)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "DeregisterTopic");
            }

            // The receiver deregistration happens first for enabled topics. RegisterTopic passes
            // the topic to the receiver once per subscription and the receiver counts each, so
            // this removes only this subscription's registration.
            if (topic.Enabled)
            {
                streamReceiver.DeregisterTopic(this, brokerMulticastInterface, topic, connection.IsIPv6);
            }

            // Remove the subscription from the the topic to sub mapping
            int subCount = 0;

            if (topicToSusbcriptions.ContainsKey(
                topic.Topic))
            {
                ArrayList subs = (ArrayList)topicToSusbcriptions[
                    topic.Topic];

                lock (subs)
                {
                    if (subs.IndexOf(subInfo) > -1)
                    {
                        subs.Remove(subInfo);
                    }
                    // The count is read inside the lock so that it matches the list after the
                    // removal. A topic with no entry in the table also leaves the count at zero.
                    subCount = subs.Count;
                }
            }

            // if the subscription count is zero then remove the child topic
            // even if the partitionLabel is view only it should still be in
            // the topic table


            if (subCount == 0)
            {
                // Table entries are removed only when no subscription is left for the topic
                // string. Partition children are removed from their partition's child table as
                // well.
                if (topic.PartitionLabel != null)
                {
                    if (partitionTopics.ContainsKey(topic.PartitionLabel))
                    {
                        Hashtable atopic = (Hashtable)partitionTopics[topic.PartitionLabel];
                        atopic.Remove(topic.Topic);
                    }
                }
                    if (multicastTopics.ContainsKey(topic.Topic))
                    {
                        multicastTopics.Remove(topic.Topic);
                    }
                
            }


            // This always runs, even when the topic had no table entry. DeregisterAllTopics relies
            // on it to shrink the subscription's topic set, otherwise its loop would not end.
            subInfo.DeleteMulticastTopic(topic);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "DeregisterTopic");
            }
        }

        /// <summary>
        /// Deregister all the topics that we're interested in on
        /// this subscription. This may remove registrations with
        /// the multicast receiver and cause unreceived messages
        /// </summary>
        /// <param name="subInfo"></param>
        public virtual void DeregisterAllTopics(
            SubscriptionInfo subInfo)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "DeregisterAllTopics");
            }

            if (subInfo.MulticastTopics != null)
            // Deregister each topic that was handed to us in the
            // command reply
            //
            // We can't use an enumerator here as we can delete
            // through it ourselves (which screws it up
            // so we just pick off the first one over and over
            {
                // The enumerator is fetched again after every deregistration because
                // DeregisterTopic removes the current entry, which invalidates the old enumerator.
                // The loop ends once the set is empty.
                var iter = subInfo.MulticastTopics.Values.GetEnumerator();
                while (iter.MoveNext())
                {
                    RTTMulticastTopic atopic = (RTTMulticastTopic)iter.Current;
                    DeregisterTopic(subInfo, atopic);
                    iter = subInfo.MulticastTopics.Values.GetEnumerator();
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "DeregisterAllTopics");
            }
        }

        /// <summary>
        /// This method processes changes to the topics passed back in a
        /// Subscription Update and introduces or removes topics based on
        /// the update. if the update sets a new group address
        /// and the topics are in use then we drop the current subscriptions
        /// and get a new one
        /// </summary>
        /// <param name="topics">
        /// An array of RTTMulticastTopic objects
        /// </param>
        public virtual void UpdateTopics(
            RTTMulticastTopic[] topics)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "UpdateTopics");
            }

            // Each entry in the update is one of three cases: a known topic being disabled, a
            // known topic changing its QoS, reliability or group address, or a topic not seen
            // before.
            for (int pos = 0; pos < topics.Length; pos++)
            {
                if (multicastTopics.ContainsKey(topics[pos].Topic))
                {
                    if (!topics[pos].Enabled)
                    {
                        RTTMulticastTopic topic = (RTTMulticastTopic)multicastTopics[topics[pos].Topic];
                        lock (topic)
                        {
                            topic.rekey = false;
                            if (topicToSusbcriptions.ContainsKey(topics[pos].Topic))
                            {
                                ArrayList subs = (ArrayList)
                           topicToSusbcriptions[topics[pos].Topic];
                                // The list is copied before iterating because DeregisterTopic
                                // removes items from it during the loop.
                                foreach (SubscriptionInfo subInfo in new ArrayList(subs))
                                {
                                    DeregisterTopic(subInfo, topic);
                                }
                            }
                        }
                        // A topic without a partition label is treated as a partition root. Its
                        // children, stored under its topic string in partitionTopics, are torn
                        // down with it.
                        if (topic.PartitionLabel == null)
                        // and the partition label is null - ie this is the
                        // parition root topic then we have to deregister
                        // all the child topics too
                        {
                            if (partitionTopics.ContainsKey(topics[pos].Topic))
                            {
                                Hashtable subs = (Hashtable)
                                    partitionTopics[topic.Topic];

                                // The values are copied because DeregisterTopic removes children
                                // from this same table while the loop runs.
                                foreach (RTTMulticastTopic childTopic in new ArrayList(subs.Values))
                                {
                                    lock (childTopic)
                                    {
                                        childTopic.rekey = false;
                                        if (topicToSusbcriptions.ContainsKey(childTopic.Topic))
                                        {
                                            ArrayList childSubs = (ArrayList)
                                                topicToSusbcriptions[childTopic.Topic];
                                            foreach (SubscriptionInfo subInfo in new ArrayList(childSubs))
                                            {
                                                DeregisterTopic(subInfo, childTopic);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        RTTMulticastTopic topic = (RTTMulticastTopic)multicastTopics[topics[pos].Topic];
                        lock (topic)
                        {
                            // The stored QoS is taken from the update only when one side carries a
                            // QoS, where a QoS value of 1 means none. Reliability is always taken
                            // from the update.
                            if (topics[pos].HasQop || topic.HasQop)
                            {
                                topic.qop = topics[pos].qop;
                            }
                            topic.Reliable = topics[pos].Reliable;
                            // A new group address forces a deregister and re-register for each
                            // subscription, so the receiver joins the new group. A disabled topic
                            // is enabled instead of deregistered, because it was never registered
                            // with the receiver.
                            if (topic.GroupAddress != topics[pos].GroupAddress)
                            {
                                if (topicToSusbcriptions.ContainsKey(topic.Topic))
                                {
                                    ArrayList subs = (ArrayList)topicToSusbcriptions[topic.Topic];
                                    foreach (SubscriptionInfo subInfo in new ArrayList(subs))
                                    {
                                        if (topic.Enabled)
                                        {
                                            DeregisterTopic(subInfo, topic);
                                        }
                                        else
                                        {
                                            topic.Enabled = true;
                                        }
                                        topic.GroupAddress = topics[pos].GroupAddress;
                                        // DeregisterTopic deleted the topic from the subscription,
                                        // so it is added back before RegisterTopic re-records it.
                                        subInfo.AddMulticastTopic(topic);
                                        RegisterTopic(subInfo, topic);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                    // We don't know this topic from before
                    //
                    // This might be an issue if the multicast receiver
                    // was running when we had no subscriptions and
                    // then got a subscription back from a subreq
                    // unless it also inits the multicast receiver
                    //
                    // We need to notify the multicast receiver that
                    // there is a new topic available to it
                    //
                {if (topics[pos].Enabled)
                    {
                        if (topics[pos].HasQop)
                        {
                            // A new topic that carries a QoS is flagged for rekeying before it is
                            // registered.
                            topics[pos].rekey = true;
                        }
                        if (topics[pos].PartitionLabel == null)
                            // If the partition label is null then
                            // this is a new partition that we don't 
                            // know and we have to search through all
                            // the patterns in the connection
                            //
                            // topics will only ever be one element
                            // in this case because if the topic is
                            // part of a partitioning then the
                            // group address will be the same for
                            // all partition entries
                            //
                            // topics[0] in this case is the partition
                            // itself
                        {
                            // A new partition root is matched against every subscription's parsed
                            // topic pattern, using '/' as the level separator. Only matching
                            // subscriptions register it.
                            foreach (SubscriptionInfo subInfo in connection.AllSubs)
                            {

                                object[][] topicPattern = subInfo.parsedTopic;

                                if (TopicHandler.TopicMatch(
                                    topicPattern,
                                    topics[pos].Topic,
                                    '/'))
                                {
                                    subInfo.AddMulticastTopic(
                                        topics[pos]);
                                    RegisterTopic(
                                        subInfo,
                                        topics[pos]);
                                }
                            }
                        }
                        else if (
                            topics[pos].PartitionLabel != null &&
                            topicToSusbcriptions.ContainsKey(
                                topics[pos].PartitionLabel))
                            // We have a new child topic for a Partition
                            // that is already subscribed so find the list
                            // of subscriptions and add this to them
                        {
                            ArrayList subs = (ArrayList)
                                topicToSusbcriptions[topics[pos].PartitionLabel];

                            foreach (SubscriptionInfo subInfo in subs)
                            {
                                subInfo.AddMulticastTopic(
                                    topics[pos]);
                                RegisterTopic(
                                    subInfo,
                                    topics[pos]);
                            }
                        }
                    }
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "UpdateTopics");
            }
        }

        /// <summary>
        /// Called by the multicast handler to deliver a message on
        /// a topic. We need to find all the subscriptions appropriate
        /// for the topic and then pass it on via the daemon multiplexing
        /// function
        /// </summary>
        /// <param name="topic">
        /// The topic which was delivered with the message
        /// </param>
        /// <param name="message">
        /// The byte buffer holding the message data
        /// </param>
        public virtual void OnMessage(
            string topic,
            IByteBuffer message)
        {

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "OnMessage");
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "OnMessage topic = " + topic);
            }

            // if IPv6 this shortens topics to be the same as
            // received in IPv4.So matching works in common code.
            // The IPv6 prefix is stripped so the topic string matches the IPv4-style keys used in
            // multicastTopics and topicToSusbcriptions. The Length > 6 test keeps Substring(0, 6)
            // in range.
            if (connection.IsIPv6 &&
                topic.Length > 6)
            {
                if (topic.Substring(0, 6).Equals("IPv6//"))
                {
                    try
                    {
                        topic = topic.Substring(6);
                    }
                    catch (Exception ex)
                    {
                        FFDCFilter.ProcessException(
                                           ex,
                                           GetType().FullName,
                                           "XMS_WMQI_4",
                                           this,
                                           new object[] { topic, message });
                        connection.SetException(ex);
                    }
                }
            }

            // Messages for topics that are not in the table are dropped without any error.
            if (multicastTopics.ContainsKey(
                topic))
            {
                RTTMulticastTopic mTopic = (RTTMulticastTopic)multicastTopics[
                    topic];

                // The lock serialises delivery for each topic against UpdateTopics, which takes
                // the same lock, because receiver I/O threads call this method concurrently.
                lock (mTopic)
                {
                    try
                    {
                        // First read out a wmqi message from the byte buffer
                        IWmqiMessage msg = (IWmqiMessage)
                            messageFactory.CreateInboundWmqiMessage(
                                message.ByteArray,
                                message.Position,
                                message.NumberRemaining);

                        // Find the list of subscriptions to notify
                        if (topicToSusbcriptions.ContainsKey(topic))
                        {
                            ArrayList subs = (ArrayList)topicToSusbcriptions[topic];

                            connection.NewMulticastMessage(
                                subs,
                                msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        FFDCFilter.ProcessException(
                            ex,
                            GetType().FullName,
                            "XMS_WMQI_5",
                            this,
                            new object[] { topic, message });
                        connection.SetException(ex);
                    }
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "OnMessage");
            }
        }

        /// <summary>
        /// Close the ConnectionMulticastSupport, we need to deregister from the
        /// multicast handler, otherwise it will retain our pointer as 
        /// a callback and we will get messages that will break things
        /// </summary>
        public virtual void Close()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Close");
            }
            // Closing the receiver drops this object as a callback. Without it, messages could
            // keep arriving after the connection is gone.
            streamReceiver.Close();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Close");
            }
        }

        /// <summary>
        /// The receiver calls this when it closes, and closing the connection here follows the
        /// receiver's shutdown.
        /// </summary>
        public void Closed(IMulticastReceiver multicastReceiver)
        {
            connection.Close();
        }

        internal NameValueCollection GetMulticastConfig(IWmqiTable multicastFeature)
        {
            if (multicastFeature != null)
            {
                NameValueCollection multicastConfig =
                    new NameValueCollection();

                // DataPort is always set, even when the feature has no such parameter, in which
                // case it holds null. The other parameters are set only when present.
                multicastConfig["DataPort"] =
                    RTTUtil.GetFeatureParam(multicastFeature,
                                            "MULTICAST",
                                            "MULTICAST_DATA_PORT");

                String param = RTTUtil.GetFeatureParam(
                    multicastFeature,
                    "MULTICAST",
                    "MULTICAST_PACKET_BUFFERS");

                if (param != null)
                {
                    multicastConfig["PacketBuffers"] = param;
                }

                param = RTTUtil.GetFeatureParam(
                    multicastFeature,
                    "MULTICAST",
                    "MULTICAST_SOCKET_BUFFER_SIZE_KBYTE");

                if (param != null)
                {
                    multicastConfig["SocketBufferSizeKbytes"] = param;
                }
                param = RTTUtil.GetFeatureParam(
                    multicastFeature,
                    "MULTICAST",
                    "MULTICAST_MAX_MEMORY_ALLOWED_K_BYTES");

                if (param != null)
                {
                    multicastConfig["MaxMemoryAllowedKBytes"] = param;
                }

                param = RTTUtil.GetFeatureParam(
                    multicastFeature,
                    "MULTICAST",
                    "MULTICAST_PROTOCOL_TYPE");

                if (param != null)
                {
                    multicastConfig["ProtocolType"] = param;
                }
                else
                {
                    // The protocol type defaults to "PTP/UDP" when the broker does not supply one.
                    multicastConfig["ProtocolType"] = "PTP/UDP";
                }
                // Look for multicast interface property.  If set then use it as our
                // interface rather than searching all interfaces
                //

                String brokerInterface;
                // The interface parameter is chosen by the connection's address family, so an IPv6
                // connection never picks up an IPv4 interface.
                if (connection.IsIPv6)
                {
                    brokerInterface = RTTUtil.GetFeatureParam(
                    multicastFeature,
                    "MULTICAST",
                    "MULTICAST_MULTICAST_IPV6INTERFACE");
                }
                else
                {
                    brokerInterface = RTTUtil.GetFeatureParam(
                    multicastFeature,
                    "MULTICAST",
                    "MULTICAST_MULTICAST_INTERFACE");
                }

                if (brokerInterface == null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "brokerInterface is null");
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "brokerInterface = " + brokerInterface);
                    }
                }

                // The literal "None" means the same as an absent interface and leaves
                // brokerMulticastInterface null. Any other value must parse as an IP address or
                // IPAddress.Parse throws.
                if (brokerInterface == null || brokerInterface == "None")
                {
                    brokerMulticastInterface = null;
                }
                else
                {
                    brokerMulticastInterface = IPAddress.Parse(brokerInterface);
                }

                if (brokerMulticastInterface == null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "brokerMulticastInterface is null");
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "brokerMulticastInterface = " + brokerMulticastInterface.ToString());
                    }
                }

                // The raw string is copied even when it is "None". The constructor later
                // overwrites this key with the local address.
                if (brokerInterface != null)
                {
                    multicastConfig["MulticastInterface"] = brokerInterface;
                }

                return multicastConfig;
            }
            return null;
        }
    }

    /// <summary>
    /// This holds one topic entry from a broker reply. The array must contain, in order: topic,
    /// partition label, group address, enabled, reliable, qop, key and timestamp. Each element is
    /// cast to the matching type, so a wrong type throws InvalidCastException.
    /// </summary>
    internal class RTTMulticastTopic : MulticastTopic
    {
        internal RTTMulticastTopic(Array atopic)
        {

            Topic = (string)atopic.GetValue(WmqiTableOffsets.MulticastTableTopic);
            PartitionLabel = (string)atopic.GetValue(WmqiTableOffsets.MulticastTablePartitionLabel);
            GroupAddress = (string)atopic.GetValue(WmqiTableOffsets.MulticastTableGroupAddress);
            Enabled = (bool)atopic.GetValue(WmqiTableOffsets.MulticastTableEnabled);
            Reliable = (bool)atopic.GetValue(WmqiTableOffsets.MulticastTableReliable);
            qop = (byte)atopic.GetValue(WmqiTableOffsets.MulticastTableQop);
            key = (byte[])atopic.GetValue(WmqiTableOffsets.MulticastTableKey);
            timeStamp = (long)atopic.GetValue(WmqiTableOffsets.MulticastTableTimeStamp);
            rekey = false;


        }

        
        internal byte[] key;

        internal bool rekey;

        internal byte qop;

        /// <summary>
        /// A qop value of 1 means no QoS, and any other value counts as having one.
        /// </summary>
        internal bool HasQop 
        {
            get { return (qop != 1); }
        }        

        internal long timeStamp;
    }
}
