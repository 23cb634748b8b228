/*
 * Holds the state of one subscription: topic, selector, mode, ids, and two VectorClocks keyed by
 * pubend id. tmin holds the lowest timestamp of interest for each pubend, and delivered holds the
 * last timestamp passed on. For control-silence and gap messages the pubend and stamp come from
 * their end values; for every other message they come from its own pubend id and timestamp.
 * catchupDone records, for each pubend, whether catch-up is finished, and InitializeCatchup
 * derives this by comparing the two clocks. Multicast topics are kept in a Hashtable keyed by
 * topic, which is created only when first needed.
 */
using System;
using System.Collections;
using IBM.XMS.Comms.Multicast;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;
using IBM.XMS.Comms;

namespace IBM.XMS.WMQI
{
	class SubscriptionInfo
	{
		public int subid;
		public String topic = "t";
		public String selector = "s";
		
		public SubscriptionMode subMode;
		public Object tsi;
		public bool active = false;
				
		public int matchIndex;

		// These are jms durables - the client will reconnect, find the same subscription
		// and continue where it left off.
		public VectorClock tmin = new VectorClock();
		/// <summary>
		/// Highest timestamp delivered for each pubend id; AdvanceDelivered only ever moves it
		/// forward.
		/// </summary>
		public VectorClock delivered = new VectorClock();
		public bool acked = true;
		/// <summary>
		/// Maps a pubend id to whether catch-up is done; it is filled by InitializeCatchup and
		/// ChangeCatchup.
		/// </summary>
		public Hashtable catchupDone = new Hashtable();
		
		public Boolean multicastEnabled;
		public Boolean multicastReliable;

		public Object[][] parsedTopic;
		public Object parsedSelector;
		
		public IWmqiMessage latest = null;

		public string reconnId;
		public string appName;
		public bool isJMSdurable;

		/// <summary>
		/// Keyed by topic and created by the first AddMulticastTopic, so MulticastTopics returns
		/// null until then.
		/// </summary>
		private Hashtable multicastTopics = null;

		public SubscriptionInfo (string id)
		{
			reconnId = id;
		}

		public SubscriptionInfo ()
		{
		}

		public virtual bool CatchupEmpty
		{
			get
			{
				return catchupDone.Count == 0;
			}
		}

		public virtual bool MulticastEnabled
		{
			get
			{
				return multicastEnabled;
			}
			set
			{
				multicastEnabled = value;
			}
		}

		public virtual bool MulticastReliable
		{
			get
			{
				return multicastReliable;
			}
			set
			{
				multicastReliable = value;
			}
		}

		public virtual bool GreaterThanTmin (IWmqiMessage msg)
		{
			long pubid, ts;
			if (msg is IWmqiControlSilenceMessage)
			{
				pubid = ((IWmqiControlSilenceMessage)msg).PubEnd;
				ts = ((IWmqiControlSilenceMessage)msg).EndTS;
			} 
            else if (msg is IWmqiGapMessage)
            {
                pubid = ((IWmqiGapMessage)msg).PubEnd;
                ts = ((IWmqiGapMessage)msg).EndTS;
            }
            else
			{
					pubid = msg.PubendId;
                    ts = msg.Timestamp;
			}
			// The test is strictly greater: with tmin at 100 for a pubend, a message stamped 100
			// gives false and one stamped 101 gives true.
			return ts > tmin[pubid];
		}

		public virtual void AdvanceTmin (IWmqiMessage msg)
		{
			long pubid, ts;
            if (msg is IWmqiControlSilenceMessage)
			{
				pubid = ((IWmqiControlSilenceMessage)msg).PubEnd;
				ts = ((IWmqiControlSilenceMessage)msg).EndTS;
			} 
            else if (msg is IWmqiGapMessage)
            {
                pubid = ((IWmqiGapMessage)msg).PubEnd;
                ts = ((IWmqiGapMessage)msg).EndTS;
            }
            else
			{
				pubid = msg.PubendId;
                ts = msg.Timestamp;
			}
			// tmin only moves forward; an older or equal stamp leaves it unchanged.
			if (ts > tmin[pubid])
				tmin.Set(pubid, ts);
		}
		
		public virtual bool AdvanceDelivered (IWmqiMessage msg)
		{
			long pubid, ts;
            if (msg is IWmqiControlSilenceMessage)
			{
				pubid = ((IWmqiControlSilenceMessage)msg).PubEnd;
				ts = ((IWmqiControlSilenceMessage)msg).EndTS;
			} 
            else if (msg is IWmqiGapMessage)
            {
                pubid = ((IWmqiGapMessage)msg).PubEnd;
                ts = ((IWmqiGapMessage)msg).EndTS;
            }
            else
			{
				pubid = msg.PubendId;
                ts = msg.Timestamp;
			}
			// Returns true only when the stamp moves forward. With delivered at 50, a stamp of 50
			// returns false, while 60 sets the clock to 60 and returns true, so a caller can tell
			// a repeated or older message.
			if (ts > delivered[pubid])
			{
				delivered.Set(pubid, ts);
				return true;
			}
			return false;
		}

		public virtual void InitializeCatchup()
		{
			IEnumerator en = delivered.GetEnumerator();
			while (en.MoveNext())
			{
				StampPair x = (StampPair) en.Current;
				long pid = x.pid;
				// Catch-up is pending (false) where tmin is ahead of delivered, for example tmin
				// 100 against delivered 80, and done where delivered has reached tmin.
				if (tmin[pid] > x.stamp)
					ChangeCatchup(pid, false);
				else
					ChangeCatchup(pid, true);
			}
			// The second pass covers pubends that appear only in tmin; for ids found in both
			// clocks it applies the same comparison and so gives the same result.
			IEnumerator en2 = tmin.GetEnumerator();
			while (en2.MoveNext())
			{
				StampPair x = (StampPair)en2.Current;
				if (x.stamp > delivered[x.pid])
					ChangeCatchup(x.pid, false);
				else
					ChangeCatchup(x.pid, true);
			}
		}

		public virtual void ChangeCatchup(long pubend, bool state)
		{
			catchupDone[pubend] = state;
		}

		public virtual bool GetCatchup(long pubend)
		{
			// A pubend with no entry counts as caught up.
			return !catchupDone.Contains(pubend) || ((bool)catchupDone[pubend]) == true;
		}

		public void AddMulticastTopic(MulticastTopic multicastTopic)
		{
			if (multicastTopics == null)
			{
				multicastTopics = new Hashtable();
			}
			// Hashtable.Add throws if the topic is already present.
			multicastTopics.Add(multicastTopic.Topic, multicastTopic);
		}

		public void ChangeMulticastTopic(MulticastTopic multicastTopic)
		{
			// Check that the topic has already been registered
			// for multicast - if so change it.
			if (multicastTopics != null)
			{
				// Adds the topic if it is absent, but only once the table exists; before any
				// AddMulticastTopic, this method and DeleteMulticastTopic do nothing.
				multicastTopics[multicastTopic.Topic] = multicastTopic;
			}
		}

		public void DeleteMulticastTopic(MulticastTopic multicastTopic)
		{
			// Check that the topic has already been registered
			// for multicast - if so delete it.
			if (multicastTopics != null)
			{
				multicastTopics.Remove(multicastTopic.Topic);
			}
		}

		public Hashtable MulticastTopics
		{
			get
			{
				return multicastTopics;
			}
		}

		public override String ToString()
		{
			return "\nTmins= " + tmin + " \ndelivered= " + delivered + " \nCatchup= " + catchupDone + " \n";
		}
	}
}
