/*
 * Receives one multicast stream, identified by group, stream id and reliability, through a single
 * receiver library object that all instances share, and passes each arriving message to every
 * registered listener. The constructor joins the group and opens a topic receiver. A static table
 * counts how many instances use each group: the shared receiver is created on the first join and
 * stopped once no group is joined. Closing, whether called directly, caused by the last listener
 * leaving, or caused by an end-of-stream or loss event, closes the topic receiver, leaves the
 * group and asks the owning factory to drop this instance from its cache. Loss and end-of-stream
 * events first tell every listener that the stream closed, passing an IOException.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

using com_ibm_rmm_receiver;

using IBM.XMS.Util;


namespace IBM.XMS.Comms.Multicast.RmmImpl
{
    class RMMReceiver : IMulticastReceiver, MessageListener
    {
        static private TraceComponent tc = Tr.Register(typeof(RMMReceiver), "XmsMulticast", null);
        /// <summary>
        /// Shared by all instances and set once in the static constructor; it wraps each received
        /// byte array before delivery.
        /// </summary>
        static private IByteBufferFactory bufferFactory_ = null;
        /// <summary>
        /// The one receiver library instance for the process: null until the first group join, and
        /// set back to null when the last group is left. Only touched under the type lock in
        /// JoinGroup and LeaveGroup.
        /// </summary>
        static private RMReceiver rmmReceiver_ = null;
        /// <summary>
        /// Counts distinct joined groups, not RMMReceiver instances; when it drops to zero the
        /// shared receiver is stopped.
        /// </summary>
        static private int rmmReceiverUseCount_ = 0;

        /// <summary>
        /// Maps a group address string to its GroupCounter; an entry exists only while at least one
        /// instance uses that group.
        /// </summary>
        static private Hashtable groups_ = new Hashtable();
        private class GroupCounter
        {
            /// <summary>
            /// Starts at 1 because a counter is created only by the join that first adds its group.
            /// </summary>
            internal int count = 1;
        }

        private String             multicastGroup_ = null;
        private String             streamId_ = null;
        private bool               isReliable_;
        /// <summary>
        /// Key under which the factory caches this instance; the factory reads it back through Id
        /// when purging.
        /// </summary>
        private StreamWrapper      id_;
        /// <summary>
        /// Lets Close release the topic receiver and leave the group only once, although several
        /// paths lead to Close.
        /// </summary>
        private bool               closed_ = false;
        private TopicR             topicR_ = null;
        private IList              listeners_ = null;
        private NameValueCollection properties_;
        private RMMFactory         rmmFactory_;

        static RMMReceiver()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Comms/Multicast/RmmImpl/RMMReceiver.cs, netClient, nn200, nn200-L140304 1.10.1.1");
            bufferFactory_ = ByteBufferFactory.Instance;
        }


        //-------------------------------------
        public RMMReceiver(NameValueCollection properties,
            String multicastGroup, String multicastInterface,
            String streamId, bool isReliable, Int32 dataPort,
            StreamWrapper id, RMMFactory factory)
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "RMMReceiver");
            if (tc.DebugEnabled)  Tr.Debug(tc, "RMMReceiver", multicastGroup, multicastInterface, streamId, isReliable, dataPort, id, factory);

            listeners_       = new ArrayList();
            multicastGroup_  = multicastGroup;
            streamId_        = streamId;
            isReliable_      = isReliable;
            id_              = id;
            rmmFactory_      = factory;
            properties_      = properties;

            // Must run before the topic receiver is created, because it makes sure the shared
            // receiver exists and has joined the group.
            JoinGroup(properties, multicastGroup, multicastInterface, dataPort);

            // Create the topic receiver
            topicR_ = rmmReceiver_.createTopicReceiver(streamId, isReliable);

            // Watch for events on the TopicReceiver and on each AccessPoint that it
            // opens.  We will handle Producer initiated connects as well, but
            // this event listener will catch problems like send failures.
            if (tc.DebugEnabled)  Tr.Debug(tc, "Create message listener for " + topicR_ + " " + isReliable_);
            // Registered only after every field is set, so callbacks never see a half-built
            // instance.
            topicR_.setMessageListener(this);

            if (tc.EntryEnabled)  Tr.Exit(tc, "RMMReceiver");
        }

        internal virtual StreamWrapper Id
        {
            get { return id_; }
        }

        /// <summary>
        /// Static and locked on the type because groups_, rmmReceiver_ and rmmReceiverUseCount_ are
        /// shared by all instances. Example: two receivers on group A and one on group B give
        /// counters A=2 and B=1, and a use count of 2.
        /// </summary>
        private static void JoinGroup(NameValueCollection rmmProps, String multicastGroup, String multicastInterface, Int32 dataPort)
        {
            lock (typeof(RMMReceiver))
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "JoinGroup");
                if (tc.DebugEnabled)  Tr.Debug(tc, "JoinGroup ", multicastGroup, multicastInterface, dataPort);
                
                GroupCounter gc = (GroupCounter)groups_[multicastGroup];
                if (gc != null)
                {
                    ++gc.count;
                    if (tc.DebugEnabled)  Tr.Debug(tc, "Already joined. Use count: " + gc.count);
                }
                else
                {
                    if (tc.DebugEnabled)  Tr.Debug(tc, "We are not joined to this group - joining now.");


                    // There is only one RMReceiver shared amongst all RMMReceivers
                    if (rmmReceiver_ == null)
                    {
                        // These values are written into the caller's property collection and
                        // matter only when the shared receiver is first created; later joins with
                        // a different port or interface reuse the existing receiver as it is.
                        rmmProps.Set("DataPort", Convert.ToString(dataPort));
                        rmmProps.Set("MulticastInterface", multicastInterface);
                        rmmReceiver_ = RMReceiver.getInstance(rmmProps, new RMMLogEventListener());
                    }

                    rmmReceiver_.joinMulticastGroup(multicastGroup);

                    // Mark us as joined
                    groups_.Add(multicastGroup, new GroupCounter());
                    // Rises only on a group's first join, since a repeat join just bumps that
                    // group's counter.
                    ++rmmReceiverUseCount_;
                    if (tc.DebugEnabled) Tr.Debug(tc, "RMMReceiver use count: " + rmmReceiverUseCount_);
                }
                if (tc.EntryEnabled)  Tr.Exit(tc, "JoinGroup");
            }
        }



        /// <summary>
        /// Undoes JoinGroup: the group's counter goes down, and at zero the group is left and the
        /// use count drops by one. Continuing the example, closing both A receivers leaves only B
        /// joined with a use count of 1; closing B then stops and discards the shared receiver, so
        /// the next join creates a new one.
        /// </summary>
        private static void LeaveGroup(String multicastGroup)
        {
            lock (typeof(RMMReceiver))
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "LeaveGroup");
                if (tc.DebugEnabled)  Tr.Debug(tc, "LeaveGroup ", multicastGroup);

                GroupCounter gc = (GroupCounter)groups_[multicastGroup];
                if (gc != null)
                {
                    --gc.count;
                    if (tc.DebugEnabled)  Tr.Debug(tc, "Use count is now: " + gc.count);
                    if (gc.count <= 0)
                    {
                        rmmReceiver_.leaveMulticastGroup(multicastGroup);
                        groups_.Remove(multicastGroup);

                        --rmmReceiverUseCount_;
                        if (tc.DebugEnabled)  Tr.Debug(tc, "RMMReceiver use count: " + rmmReceiverUseCount_);
                        if (rmmReceiverUseCount_ == 0)
                        {
                            rmmReceiver_.stop();
                            rmmReceiver_ = null;
                        }
                    }
                }
                else if (tc.DebugEnabled)  Tr.Debug(tc, "We are not joined to this group??");
                if (tc.EntryEnabled)  Tr.Exit(tc, "LeaveGroup");
            }
        }


        //-------------------------------------
        // IMulticastReceiver implementation
        //-------------------------------------
        public virtual void RegisterListener(IMulticastReceiveListener ml)
        {
            // Uses the same instance lock as onMessage, so a registration never interleaves with a
            // delivery loop.
            lock(this)
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "RegisterListener");
                if (tc.DebugEnabled)  Tr.Debug(tc, "RegisterListener", ml);

                listeners_.Add(ml);
                if (tc.EntryEnabled)  Tr.Exit(tc, "RegisterListener");
            }
        }


        //--------------------------
        public virtual void DeregisterListener(IMulticastReceiveListener ml)
        {
            lock(this)
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "DeregisterListener");
                if (tc.DebugEnabled)  Tr.Debug(tc, "DeregisterListener", ml);

                listeners_.Remove(ml);
                // Removing the last listener closes the receiver. Close takes this lock again,
                // which the reentrant monitor allows. Remove ignores a listener that is not in the
                // list, but Close still runs if the list is then empty.
                if (listeners_.Count == 0)
                    Close();
                if (tc.EntryEnabled)  Tr.Exit(tc, "DeregisterListener");
            }
        }

        //--------------------------
        public virtual void Close()
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "Close");

            lock (this)
            {
                if (! closed_)
                {
                    closed_ = true;

                    // Close RMM TopicReceiver
                    topicR_.close();
                    topicR_ = null;

                    // Leave multicast group
                    LeaveGroup(multicastGroup_);

                    // Runs last, inside the lock; unless the factory is itself closing, it removes
                    // this id from the factory's cache, so a later request for the same stream
                    // builds a new instance.
                    rmmFactory_.ClosedNotification(this);
                }
            }

            if (tc.EntryEnabled)  Tr.Exit(tc, "Close");
        }

        //-------------------------------------
        // MessageListener implementation
        //-------------------------------------
        public virtual void onMessage(byte[] msg)
        {
            lock (this)
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "OnMessage");
                if (tc.DebugEnabled)  Tr.Bytes(tc, msg);

                // Loop over listeners
                IEnumerator iter = listeners_.GetEnumerator();
                while (iter.MoveNext())
                {
                    IMulticastReceiveListener ml = (IMulticastReceiveListener)iter.Current;
                    if (tc.DebugEnabled)  Tr.Debug(tc, "Delivering message to ", ml);
                    // Made inside the loop, so each listener receives its own buffer object from
                    // the factory.
                    IByteBuffer msgBuf = bufferFactory_.Make(msg);
                    ml.OnMessage(msgBuf, this);
                }
                if (tc.EntryEnabled)  Tr.Exit(tc, "OnMessage");
            }
        }


        //-------------------------------------
        // MessageListener implementation
        //-------------------------------------
        public virtual void onEvent(Event e)
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "onEvent");
            if (tc.EventEnabled)
            {
                Tr.Event(tc, "EVENT type: " + e.getType() + ": " + e.getDescription());
                Tr.Event(tc, "Source: " + e.getSourceAddress() + ":" + e.getSourcePort());
                Tr.Event(tc, "Event fields: IntF: " + e.getIntField());
            }
            // END_OF_STREAM, UNRECOVERED_LOSS_DETECTED, LOSS_DETECTED and UANACK_DETECTED close
            // the consumer; NEW_PRODUCER is only traced; the other listed types, and any type not
            // listed, are ignored.
            switch (e.getType())
            {
            /* Means that the producer is closed. */
            case Event.END_OF_STREAM:
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Source address of transmiiter:", e.getSourceAddress());
                    Tr.Debug(tc, "Source port of transmitter:",    "" + e.getSourcePort());
                }
                CloseConsumerWithEvent(e);
                break;


            /* A gap has been detected, and recovery of a PGM Repair failed. This
             * means that the Consumer will not receive a datastream, so we should
             * close immediately. */
            case Event.UNRECOVERED_LOSS_DETECTED:
                CloseConsumerWithEvent(e);
                break;


            case Event.LOSS_DETECTED:
                // Any reported loss closes the consumer, whatever the packet count.
                if (tc.DebugEnabled)  Tr.Debug(tc, "Number of packets lost:", "" + e.getIntField());
                CloseConsumerWithEvent(e);
                break;


            /* UANACK = Unable to locate all messages potentially part of a ULW
             *          PDU to issue NACK retransmit requests. */
            case Event.UANACK_DETECTED:
                CloseConsumerWithEvent(e);
                break;

            /* This event means that a new Producer has just opened an AccessPoint to
             * this TopicReceiver. */
            case Event.NEW_PRODUCER:
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Source address of transmiiter:", e.getSourceAddress());
                    Tr.Debug(tc, "Source port of transmitter:",    "" + e.getSourcePort());
                    Tr.Debug(tc, "Stream tag:",                    e.getStreamTag());
                }
                break;

            case Event.APP_NACK_DETECTED:
            case Event.UNRECOVERED_PREFIX_LOSS_DETECTED:
            case Event.NEW_RSTREAM_DETECTED:
            case Event.CACHE_INITIALIZATION_STATE:
                break;
            }

            if (tc.EntryEnabled)  Tr.Exit(tc, "onEvent");
       }

        private void CloseConsumerWithEvent(Event ev)
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "CloseConsumerWithEvent", ev);

            // The event's text goes into the message so that listeners can see which event caused
            // the close.
            IOException e = new IOException("Multicast connection was lost: " + ev);

            CloseConsumerWithException(e);

            if (tc.EntryEnabled)  Tr.Exit(tc, "CloseConsumerWithEvent");
        }

        private void CloseConsumerWithException(Exception exception)
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "CloseConsumerWithException", exception);

            // Every listener is told before Close runs; clearing the list afterwards means later
            // messages are delivered to no one.
            foreach(IMulticastReceiveListener ml in listeners_)
            {
                ml.Closed(this, exception);
            }
            listeners_.Clear();
            // Releases the topic receiver and the group and notifies the factory; if the receiver
            // is already closed, it does nothing more.
            Close();
            
            if (tc.EntryEnabled)  Tr.Exit(tc, "CloseConsumerWithException");
        }
    }
}
