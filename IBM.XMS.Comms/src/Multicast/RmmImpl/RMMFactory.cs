using System;
using System.Collections;
using System.Collections.Specialized;

using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast.RmmImpl
{
    /// <summary>
    /// Hands out receivers keyed by group, stream, reliability and data port, and stream receivers
    /// keyed by protocol type, reusing cached instances so each key has at most one live object.
    /// </summary>
    class RMMFactory : MulticastFactory
    {
        static private TraceComponent tc = Tr.Register(typeof(RMMFactory), "XmsMulticast", null);

        static RMMFactory()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Comms/Multicast/RmmImpl/RMMFactory.cs, netClient, nn200, nn200-L140304 1.9.1.1");
        }
        /// <summary>
        /// Once set, GetReceiver returns null and ClosedNotification stops removing entries from
        /// the cache.
        /// </summary>
        private bool closed_;
        private Hashtable receivers_ = new Hashtable();
        private Hashtable streamReceivers_ = new Hashtable();

        //-------------------------------------
        // MulticastFactory implementation
        //-------------------------------------
        public override IMulticastReceiver GetReceiver(NameValueCollection properties,
            String groupAddress, String multicastInterface,
            String streamId, bool isReliable, Int32 dataPort)
        {
            lock(this)
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "GetReceiver");
                if (tc.DebugEnabled)  Tr.Debug(tc, "GetReceiver", groupAddress, streamId, "" + isReliable, "" + dataPort);
                IMulticastReceiver retVal = null;
                // After Close has run, callers get null here rather than a new receiver.
                if (! closed_)
                {
                    // Work out the receiver's unique ID
                    StreamWrapper receiverID = new StreamWrapper(groupAddress, streamId, isReliable, dataPort);
                    if (tc.DebugEnabled)  Tr.Debug(tc, "Searching for receiver with ID: " + receiverID);

                    // To save object churn (in C++ we could always instantiate an object),
                    // see if there is a receiver with this ID, if not then create one.
                    retVal = (IMulticastReceiver)receivers_[receiverID];
                    // Two calls with the same group, stream, reliability and port share one
                    // receiver, so listeners from both callers are registered on the same object.
                    if (retVal == null)
                    {
                        if (tc.DebugEnabled)  Tr.Debug(tc, "No receiver was available, creating a new one.");
                        retVal = new RMMReceiver(properties,
                            groupAddress, multicastInterface,
                            streamId, isReliable, dataPort,
                            receiverID, this);
                        // Add rather than indexer assignment: a duplicate key would throw, which
                        // the lookup above rules out while the lock is held.
                        receivers_.Add(receiverID, retVal);
                    }
                }
                if (tc.DebugEnabled)  Tr.Debug(tc, "GetReceiver returning ", retVal);
                if (tc.EntryEnabled)  Tr.Exit(tc, "GetReceiver");

                return retVal;
            }
        }


        //-------------------------------------

        // Get a receiver for the incoming stream.
        //-------------------------------------
        public override IMulticastStreamReceiver GetStreamReceiver(NameValueCollection properties)
		{
            if (tc.EntryEnabled)  Tr.Entry(tc, "GetStreamReceiver");

            // Build up a unique ID for the particular StreamReceiver we want to use
            String protocolType = properties["ProtocolType"];
            // A missing ProtocolType shares one cached stream receiver under the key "none".
            if (protocolType==null) protocolType="none";

            // To save object churn (in C++ we could always instantiate an object),
            // see if there is a streamReceiver with this ID, if not then create one.
            RMMStreamReceiver retVal = (RMMStreamReceiver)streamReceivers_[protocolType];
            // One whose last user closed it is stopped, and a new one takes its place.
            if (retVal == null || retVal.Stopped)
            {
                retVal = new RMMStreamReceiver(properties);
                streamReceivers_[protocolType] = retVal;
            }
            // Every call counts as a new user, including the first one that created the receiver.
            retVal.IncrementUsageCount();

            if (tc.EntryEnabled)  Tr.Exit(tc, "GetStreamReceiver");
			return retVal;
		}


        //-------------------------------------
        public override void Close()
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "Close");

            lock (this)
            {
                // Ensure we only do this once
                if (closed_)
                {
                    if (tc.EntryEnabled)  Tr.Exit(tc, "Close");
                    return;
                }
                // Only the flag is set under the lock, so the receivers below are closed outside
                // it.
                closed_ = true;
            }

            // Close all RMMReceivers and RMMStreamReceivers that we own

            IEnumerator rIter = receivers_.Values.GetEnumerator();
            // Each receiver's Close calls back into ClosedNotification; because closed_ is already
            // true, that callback leaves receivers_ untouched and this enumeration is not
            // disturbed.
            while (rIter.MoveNext())
            {
                IMulticastReceiver receiver = (IMulticastReceiver)rIter.Current;
                receiver.Close();
            }

            IEnumerator sIter = streamReceivers_.Values.GetEnumerator();
            while (sIter.MoveNext())
            {
                IMulticastStreamReceiver streamReceiver = (IMulticastStreamReceiver)sIter.Current;
                streamReceiver.Close();
            }

            if (tc.EntryEnabled)  Tr.Exit(tc, "Close");
        }

        // Called by RMMReceivers when they close, so that we can purge them from our cache
        internal virtual void ClosedNotification(RMMReceiver mr)
        {
            // Runs on the receiver's thread while it holds its own lock, so this takes the factory
            // lock second.
            lock(this)
            {
                if (tc.EntryEnabled)  Tr.Entry(tc, "ClosedNotification", mr);
                if (! closed_)
                {
                    // Removing the entry lets a later GetReceiver with the same ID build a fresh
                    // receiver instead of returning a closed one.
                    receivers_.Remove(mr.Id);
                }
                if (tc.EntryEnabled)  Tr.Exit(tc, "ClosedNotification");
            }
        }
    }
}
