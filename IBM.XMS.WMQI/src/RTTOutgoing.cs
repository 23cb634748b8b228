using System;
using IBM.XMS.Comms;
using IBM.XMS.Core;
using IBM.XMS.Comms.Multicast;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
	// This class represents all of the messages that
	// originate on the client.
    //
	class RTTOutgoing
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(RTTOutgoing),
													"XmsWmqi",
													"IBM.XMS.NLS.CWSWIMessages");

		// Create an NLS handle to allow for the formatting of messages.
		private static readonly NLSHelper nls = tc.NLSHelper;

		/// <summary>
		/// Every request is encoded against this connection and sent through it; it also hands out
		/// the tracking numbers that replies are matched on.
		/// </summary>
		private ClientConnectionImpl connection = null;

		private MinimalMatchMaker match = null;

		private WmqiMessageFactory messageFactory = WmqiMessageFactory.Instance;

		private IWmqiNotUnderstoodMessage notUnderstood = null;
		private IWmqiPingReply pingReply = null;
		
		internal RTTOutgoing (
			ClientConnectionImpl connection,
			MinimalMatchMaker match)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RTTOutgoing");

			this.connection = connection;
			this.match = match;

            // The not-understood and ping-reply messages never vary, so they are built once here
            // and re-encoded on each send.
            notUnderstood = messageFactory.CreateNotUnderstoodMessage();
            notUnderstood.Version = 65538;
            pingReply = messageFactory.CreatePingReply();

			if (tc.EntryEnabled) Tr.Exit(tc, "RTTOutgoing");
		}
		
		public void StartDelivery()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "StartDelivery");

			IWmqiStartDeliveryRequest msgStartDelivery = messageFactory.CreateStartDeliveryRequest();
			// A fresh tracking number lets WaitFor match the broker's reply to this request alone.
			int track = connection.GetTrackingNumber();
			msgStartDelivery.Track = track;

			connection.Send(msgStartDelivery.Encode(connection));
			// Blocks until the reply carrying this tracking number arrives, so delivery has been
			// acknowledged before the method returns.
			connection.WaitFor(track);

			if (tc.EntryEnabled) Tr.Exit(tc, "StartDelivery");
		}

		public void QueryMulticastFeature()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "QueryMulticastFeature");

			IWmqiFeatureExchangeMessage feMsg = messageFactory.CreateFeatureExchangeMessage();
			feMsg.Query = true;
			IWmqiTable tfeature = feMsg.Features;
			// Only the feature name is filled in; the two empty columns are the values the broker
			// is asked to supply.
			tfeature.AddRow("MULTICAST", "", "");

			connection.Send(feMsg.Encode(connection));
			// Waits on the feature name, not a tracking number, because the feature exchange
			// carries no Track field.
			connection.WaitForFeature("MULTICAST");

			if (tc.EntryEnabled) Tr.Exit(tc, "QueryMulticastFeature");
		}
		
		public void Disconnect()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Disconnect");

			IWmqiDisconnectRequest disconnect = messageFactory.CreateDisconnectRequest();
			int track = connection.GetTrackingNumber();
			disconnect.Track = track;

			connection.Send(disconnect.Encode(connection));
			connection.WaitFor(track);

			if (tc.EntryEnabled) Tr.Exit(tc, "Disconnect");
		}
		
		/// <summary>
		/// Returns the broker's non-negative response for the given track; a negative response, or
		/// a multicast mode the broker did not grant, throws after the match target is removed.
		/// </summary>
		public int Subscribe(
			int track,
			SubscriptionInfo subInfo,
			bool multicastEnabled,
			bool reliableMulticast)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Subscribe");

			IWmqiSubscribeRequest subscribe = messageFactory.CreateSubscribeRequest();

			subscribe.Subject = subInfo.topic;
			subscribe.Query = subInfo.selector;
			subscribe.SubscriptionMode = (int) subInfo.subMode;

			try
			{				
				// Add the match target to the MatchMaker as soon as possible, so that we
				// can still obtain messages published later, even if they got sent prior to
				// the subscribe response.
				match.AddMatchTarget(subInfo.topic, subInfo.selector, subInfo);
			} 
			catch (SIException e) 
			{
			
				// Drops any partial registration so a failed add leaves nothing in the matcher.
				match.RemoveSubscription(subInfo);
				throw e;
			}

			if (multicastEnabled)
			{
				subscribe.MulticastEnabled = true;
				subscribe.ReliableMulticast = reliableMulticast;
			} 
			else
			{
				subscribe.MulticastEnabled = false;
			}

			subscribe.DurableSubName = subInfo.appName;
			subscribe.Track = track;

			connection.Send(subscribe.Encode(connection));

			// Negative values are error codes; any other value is the result handed back to the
			// caller.
			int response = connection.WaitFor(track);
		
			// Check if the subscribe failed.
		    if (response < 0)
				{
					// The match target was added before sending, so every failure path must remove
					// it again or stray matches would remain.
					match.RemoveSubscription(subInfo);
					
					switch((RTTErrorCode) response)
					{
						case RTTErrorCode.ErrorConnectionDropped:
							throw new SIConnectionDroppedException();
						case RTTErrorCode.ErrorSubscribeNotAuthorized:
							throw new SIAuthenticationException();
						case RTTErrorCode.ErrorInvalidSubjectSyntax:
							string topicMessage = nls.FormatResString("TOPIC_INVALID_CWSWI0101", subInfo.topic);
							throw new SIDiscriminatorSyntaxException(topicMessage);
						case RTTErrorCode.ErrorInvalidQuerySyntax:
							string selectorMessage = nls.FormatResString("SELECTOR_INVALID_CWSWI0100", subInfo.selector);
							throw new SISelectorSyntaxException(selectorMessage);
						case RTTErrorCode.ErrorIllegalState:
							throw new SINotPossibleInCurrentStateException();
						case RTTErrorCode.ErrorNoDurableSubs:
							throw new SIDurableSubscriptionNotFoundException();
						default:
							string msg = nls.FormatResString("SUBSCRIBE_FAILED_CWSWI0102", response);
							throw new SIException(msg);
					} 
				}

				// Check if the proxy is up to spec with respect to multicast.
				if (multicastEnabled && !subInfo.multicastEnabled)
				{
					match.RemoveSubscription(subInfo);
					string msg = nls.FormatResString("SUBSCRIBE_FAILED_CWSWI0103", subInfo.topic);
					throw new SIException(msg);
				}

				if (reliableMulticast && !subInfo.multicastReliable)
				{
					match.RemoveSubscription(subInfo);
					string msg = nls.FormatResString("SUBSCRIBE_FAILED_CWSWI0104", subInfo.topic);
					throw new SIException(msg);
				}

				// Check if the subscriber requested reliable multicast,
				// but the proxy only supports best effort multicast.
				if (!reliableMulticast && subInfo.multicastReliable)
				{
					match.RemoveSubscription(subInfo);
					string msg = nls.FormatResString("SUBSCRIBE_FAILED_CWSWI0105", subInfo.topic);
					throw new SIException(msg);
				}

			if (tc.EntryEnabled) Tr.Exit(tc, "Subscribe");

			return response;
		}

		/// <summary>
		/// Ends a subscription at the broker and waits for the reply. A durable subscription is
		/// only deactivated, so the broker keeps it, and what is published meanwhile, for the next
		/// subscriber under its name; any other subscription is removed.
		/// </summary>
		public void Unsubscribe(SubscriptionInfo subInfo)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Unsubscribe");

			int track = connection.GetTrackingNumber();
			if (subInfo.subMode == SubscriptionMode.Durable)
			{
				IWmqiDeactivateRequest deactivate = messageFactory.CreateDeactivateRequest();
				// The reconnect id is only kept when the broker's reply was read without multicast;
				// the broker also knows the subscription by its name.
				deactivate.Id = subInfo.reconnId != null ? subInfo.reconnId : subInfo.appName;
				deactivate.Track = track;
				connection.Send(deactivate.Encode(connection));
			}
			else
			{
				IWmqiUnsubscribeRequest unsubscribe = messageFactory.CreateUnsubscribeRequest();
				unsubscribe.Id = subInfo.subid;
				unsubscribe.Track = track;
				connection.Send(unsubscribe.Encode(connection));
			}
			connection.WaitFor(track);

			if (tc.EntryEnabled) Tr.Exit(tc, "Unsubscribe");
		}

		/// <summary>
		/// Removes the named durable subscription at the broker.
		/// </summary>
		public void DeleteDurableSubscription(string durableSubName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DeleteDurableSubscription", durableSubName);

			IWmqiUnsubscribeRequest unsubscribe = messageFactory.CreateUnsubscribeRequest();
			unsubscribe.SubscriptionMode = (int) SubscriptionMode.Durable;
			unsubscribe.DurableSubName = durableSubName;
			int track = connection.GetTrackingNumber();
			unsubscribe.Track = track;

			connection.Send(unsubscribe.Encode(connection));

			switch ((RTTErrorCode) connection.WaitFor(track))
			{
				case RTTErrorCode.ErrorNoDurableSubs:
				case RTTErrorCode.ErrorDSNotExist:
					throw new SIDurableSubscriptionNotFoundException();
				case RTTErrorCode.ErrorIllegalState:
					throw new SIDestinationLockedException();
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "DeleteDurableSubscription");
		}

		/// <summary>
		/// The advertisement is built but never sent from here.
		/// </summary>
		public void SendFreeWindowAdvertisement(long start, long numAvail)
		{
			IWmqiFreeWindowAdvertisementMessage advertisement = messageFactory.CreateFreeWindowAdvertisementMessage();
			advertisement.Start = start;
			advertisement.NumAvail = numAvail;
		}

		public void SendNotUnderstood()
		{
			connection.Send(notUnderstood.Encode(connection));
		}

		public void SendPingReply()
		{
			connection.Send(pingReply.Encode(connection));
		}

		public void Send(IWmqiMessage message)
		{
			connection.Send(message.Encode(connection));
		}
	} 
} 
