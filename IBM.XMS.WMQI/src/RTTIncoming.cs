using System;
using System.Collections;

using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// Every message the broker sends on the connection arrives here, on the conversation's
    /// listener thread. It is decoded and handed on: the connection grant and the feature exchange
    /// answer complete Connect, replies complete the request waiting on their tracking number,
    /// publications go to the matching subscriptions, and pings are answered. A message that is
    /// not understood is answered with NotUnderstood.
    /// </summary>
    internal class RTTIncoming : IReceiveListener
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(RTTIncoming),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;

        private ClientConnectionImpl connection;
        private RTTOutgoing rttOutgoing;
        private MinimalMatchMaker match;
        private WmqiMessageFactory messageFactory = WmqiMessageFactory.Instance;

        internal RTTIncoming(ClientConnectionImpl connection, RTTOutgoing rttOutgoing, MinimalMatchMaker match)
        {
            this.connection = connection;
            this.rttOutgoing = rttOutgoing;
            this.match = match;
        }

        /// <summary>
        /// The buffer holds one whole segment from offset 0: the 6-byte header (magic, length of
        /// the rest) followed by the message.
        /// </summary>
        public void OnNewData(IByteBuffer data, IConversation conversation, object state)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "OnNewData");

            byte[] bytes = data.ByteArray;
            int length = 6 + ArrayUtil.ReadInt(bytes, 2);

            // Anything from the broker shows the link is alive.
            connection.ResetConnectionMonitor();

            try
            {
                HandleMessage((IWmqiMessage)messageFactory.CreateInboundWmqiMessage(bytes, 0, length));
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.WMQI.RTTIncoming.HandleMessage", "XMS_WMQI_6", this);
                connection.SetException(e);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "OnNewData");
        }

        /// <summary>
        /// The link to the broker is gone: the connection fails, and if it was in use its
        /// listeners are told.
        /// </summary>
        public void OnError(SIConnectionLostException exception, IConversation conversation, object state)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "OnError", exception);

            CoreConnection coreConnection = (CoreConnection)connection.CoreConnection;
            bool wasActive = connection.IsActive;
            connection.SetException(exception);
            if (wasActive && coreConnection != null) coreConnection.CommsFailure(exception);

            if (tc.EntryEnabled) Tr.Exit(tc, "OnError");
        }

        private void HandleMessage(IWmqiMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleMessage", msg);

            if (msg is IWmqiNormalMessage)
            {
                Publication((IWmqiNormalMessage)msg);
            }
            else if (msg is IWmqiConnGrantMessage)
            {
                connection.GotConnection((IWmqiConnGrantMessage)msg);
            }
            else if (msg is IWmqiSubscribeReply)
            {
                // The subscription is registered before the waiting Subscribe is released; it
                // then checks what was registered.
                IWmqiSubscribeReply reply = (IWmqiSubscribeReply)msg;
                connection.CompleteSubscribe(reply.Id, reply, false);
                connection.PostTrack(reply.Track, reply.Id);
            }
            else if (msg is IWmqiUnsubscribeReply)
            {
                IWmqiUnsubscribeReply reply = (IWmqiUnsubscribeReply)msg;
                connection.PostTrack(reply.Track, reply.URStatus);
            }
            else if (msg is IWmqiDeactivateReply)
            {
                IWmqiDeactivateReply reply = (IWmqiDeactivateReply)msg;
                connection.PostTrack(reply.Track, reply.Status);
            }
            else if (msg is IWmqiStartDeliveryReply || msg is IWmqiDisconnectReply)
            {
                connection.PostTrack(((IWmqiControlMessage)msg).Track, 0);
            }
            else if (msg is IWmqiFeatureExchangeMessage && !((IWmqiFeatureExchangeMessage)msg).Query)
            {
                connection.Features = ((IWmqiFeatureExchangeMessage)msg).Features;
            }
            else if (msg is IWmqiMulticastTopicsUpdateMessage)
            {
                connection.UpdateTopics(((IWmqiMulticastTopicsUpdateMessage)msg).TopicsTable);
            }
            else if (msg is IWmqiPingRequest)
            {
                rttOutgoing.SendPingReply();
            }
            else if (msg is IWmqiPingReply)
            {
                // Its arrival has already reset the connection monitor.
            }
            else if (msg is IWmqiGapMessage || msg is IWmqiControlSilenceMessage)
            {
                // Nothing was or will be published for the subscription in the stated interval.
                SubscriptionInfo subInfo = (SubscriptionInfo)connection.AllSubs[
                    msg is IWmqiGapMessage ? ((IWmqiGapMessage)msg).Id : ((IWmqiControlSilenceMessage)msg).Id];
                if (subInfo != null)
                {
                    subInfo.AdvanceTmin(msg);
                    subInfo.AdvanceDelivered(msg);
                }
            }
            else if (msg is IWmqiEndOfCatchupMessage)
            {
                // The stored messages of these publishers have all been sent to the subscription;
                // their new publications are delivered from now on.
                IWmqiEndOfCatchupMessage endOfCatchup = (IWmqiEndOfCatchupMessage)msg;
                SubscriptionInfo subInfo = (SubscriptionInfo)connection.AllSubs[endOfCatchup.Id];
                if (subInfo != null)
                {
                    // Each entry is a one-column row: [pubendID].
                    foreach (JMFMessageData pubend in endOfCatchup.PubEndsTable)
                    {
                        subInfo.ChangeCatchup((long)pubend.GetValue(0), true);
                    }
                }
            }
            else if (msg is IWmqiConnFailMessage || msg is IWmqiErrorMessage)
            {
                connection.SetException(new SIConnectionUnavailableException(
                    nls.FormatResString("CONNECTION_FAILED_CWSWI0001", new object[] { })));
            }
            else
            {
                rttOutgoing.SendNotUnderstood();
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "HandleMessage");
        }

        /// <summary>
        /// A publication. One sent for a particular subscription (its tid) goes to that one, once
        /// per publisher timestamp if persistent; any other is matched against every subscription
        /// of the connection.
        /// </summary>
        private void Publication(IWmqiNormalMessage msg)
        {
            RTTMessage rttMessage = new RTTMessage(msg);
            int tid = msg.Tid;

            if (tid > 0)
            {
                SubscriptionInfo subInfo = (SubscriptionInfo)connection.AllSubs[tid];
                if (subInfo != null && (!msg.Persistent || subInfo.AdvanceDelivered(msg)))
                {
                    rttMessage.targetted = true;
                    connection.NewMessageForClient(subInfo, rttMessage);
                }
            }
            else
            {
                match.MatchAndDeliver(connection, msg.Persistent, msg.PubendId, msg.Timestamp, rttMessage);
            }
        }
    }
}
