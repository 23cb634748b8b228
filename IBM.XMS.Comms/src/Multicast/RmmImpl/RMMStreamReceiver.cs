/*
 * Routes multicast topic registrations to stream handlers kept in two tables, each keyed by
 * "topic@group@source", with IPv6 topics prefixed "IPv6//". Creating a handler joins its group,
 * and removing its last listener closes it and leaves the group. groupAddressUsage counts these
 * joins, so the RMReceiver built in the constructor joins a group on first use and leaves only
 * when the count returns to zero. A separate usage count, raised by IncrementUsageCount and
 * lowered by Close, stops the receiver at zero.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using com_ibm_rmm_receiver;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast.RmmImpl
{
	/// <summary>
	/// Summary description for Receiver.
	/// </summary>
	class RMMStreamReceiver :IMulticastStreamReceiver
	{
		private static TraceComponent tc = Tr.Register(typeof(RMMStreamReceiver), "XmsMulticast", null);
		
		RMReceiver receiver;
		/// <summary>
		/// Maps a group address to the int count of successful joins not yet matched by a leave.
		/// </summary>
		Hashtable groupAddressUsage;
		/// <summary>
		/// Maps "topic@group@source" to a DefaultStreamHandler; its lock also guards
		/// partitionStreamHandlers in the register and deregister methods.
		/// </summary>
		Hashtable streamHandlers;
		Hashtable partitionStreamHandlers;
		ArrayList topicsSeen;
		int usageCount;

		internal RMMStreamReceiver( NameValueCollection rmmProps ) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RMMStreamReceiver" );


			receiver = com_ibm_rmm_receiver.RMReceiver.getInstance( rmmProps, new RMMLogEventListener());
			groupAddressUsage = new Hashtable();
			streamHandlers = new Hashtable();
			partitionStreamHandlers = new Hashtable();
			topicsSeen = new ArrayList();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "RMMStreamReceiver" );
		}

		/// <summary>
		/// With no partition label and Enabled set, a partition handler is registered; with a label
		/// or no QoP, a topic handler is registered. When both run, the second result is returned.
		/// With no label, Enabled false and hasQop true, neither runs and false is returned.
		/// </summary>
		public virtual bool RegisterTopic( MulticastTopic multicastTopic, IPAddress sourceAddress, IMulticastStreamReceiveListener listener, bool isIPv6, bool hasQop ) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RegisterTopic" );

			try 
			{
				CheckInitialised();
				string key = null;
				if ( isIPv6 ) 
				{
					key = "IPv6//" + multicastTopic.Topic;
				}
				else 
				{
					key = multicastTopic.Topic;
				}

				bool joinOk = false;
				if ( multicastTopic.PartitionLabel == null && multicastTopic.Enabled ) 
				{
					//register a partition for non-JMS receivers.
					joinOk = RegisterPartition( key, multicastTopic.GroupAddress, multicastTopic.Reliable, sourceAddress, listener );
				}

				if (multicastTopic.PartitionLabel != null || !hasQop) 
				{
					joinOk = RegisterTopic( key, multicastTopic.GroupAddress, multicastTopic.Enabled, multicastTopic.Reliable, sourceAddress, listener );
				}
				return joinOk;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "RegisterTopic" );
			}
		}

		/**
		 * Creates a partition stream handler for the partition case.
		 * 
		 */
		private bool RegisterPartition( string partitionLabel, string groupAddress, bool isreliable, IPAddress sourceAddress, IMulticastStreamReceiveListener listener ) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RegisterPartition" );

			lock (streamHandlers) 
			{
				// sourceAddress is concatenated directly, so a null address gives a key ending in
				// "@"; DeregisterTopic builds the same form.
				string key = partitionLabel + "@" + groupAddress + "@" + sourceAddress;
				if (partitionStreamHandlers.ContainsKey(key)) 
				{
					PartitionStreamHandler p = (PartitionStreamHandler)partitionStreamHandlers[key];
					p.AddPartitionMulticastMessageReceiver(listener);
				} 
				else 
				{
					PartitionStreamHandler p = new PartitionStreamHandler(partitionLabel, isreliable, sourceAddress, receiver, this, groupAddress);
					p.AddPartitionMulticastMessageReceiver(listener);
					partitionStreamHandlers.Add(key, p);
					// The new handler is started and the group joined once; the method returns
					// true whatever the join result.
					p.Start();
					JoinMulticastGroup(groupAddress);
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "RegisterPartition" );
            
			return true;
		}

		/**
		 * Creates a message stream handler for a JMS topic destination.
		 * 
		 */
		private bool RegisterTopic( string topic, string groupAddress, bool enabled, bool isreliable, IPAddress sourceAddress, IMulticastStreamReceiveListener listener ) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RegisterTopic" );

			lock (streamHandlers) 
			{
				// Same key form as RegisterPartition, but ToString() is called explicitly, so a
				// null sourceAddress throws NullReferenceException here.
				string key = topic + "@" + groupAddress + "@" + sourceAddress.ToString();
				if (streamHandlers.ContainsKey(key)) 
				{
					DefaultStreamHandler s = (DefaultStreamHandler)streamHandlers[key];
					// A disabled topic only removes the listener, and only from a
					// PartitionStreamHandler; the handler stays registered and the group stays
					// joined.
					if (enabled) 
					{
						s.AddMulticastMessageReceiver(listener);
					} 
					else if (s is PartitionStreamHandler) 
					{
						((PartitionStreamHandler)s).RemoveMulticastMessageReceiver(listener);
					}
				} 
				else if (enabled) 
				{
					DefaultStreamHandler s = new DefaultStreamHandler(topic, isreliable, sourceAddress, receiver);
					s.AddMulticastMessageReceiver(listener);
					streamHandlers.Add(key, s);
					JoinMulticastGroup(groupAddress);
				}
				// The key is recorded as seen in every branch, even for a disabled topic that got
				// no handler.
				SeenTopic(key);
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "RegisterTopic" );

			return true;
		}

		/// <summary>
		/// A handler whose listener count drops to zero is removed, closed and leaves the group
		/// once, matching the join made when it was created. Returns true even when no handler
		/// matched the key.
		/// </summary>
		public virtual bool DeregisterTopic( IMulticastStreamReceiveListener listener, IPAddress sourceAddress, MulticastTopic multicastTopic, bool isIPv6 ) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "DeregisterTopic" );

			try 
			{
				CheckInitialised();
				bool retVal = true;
				string topic = multicastTopic.Topic;

				if ( isIPv6 ) 
				{
					topic = "IPv6//" + topic;
				}

				if (streamHandlers == null) 
				{
					retVal = false;
				} 
				else 
				{
					lock (streamHandlers) 
					{
						string key = topic + "@" + multicastTopic.GroupAddress + "@" + sourceAddress;
						if (streamHandlers.ContainsKey(key)) 
						{
							DefaultStreamHandler sh = (DefaultStreamHandler)streamHandlers[key];
							sh.RemoveMulticastMessageReceiver(listener);

							// Example: with two listeners on one key, the first deregistration
							// keeps the handler; the second removes it and lowers the group count
							// by one.
							if (sh.ListenerCount == 0) 
							{
								streamHandlers.Remove(key);
								sh.Close();
								LeaveMulticastGroup( multicastTopic.GroupAddress );
							}
						}

						if ((multicastTopic.PartitionLabel == null) && partitionStreamHandlers.ContainsKey(key)) 
						{

							PartitionStreamHandler lsh = (PartitionStreamHandler)partitionStreamHandlers[topic + "@" + multicastTopic.GroupAddress + "@" + sourceAddress.ToString()];
							lsh.RemovePartitionMulticastMessageReceiver(listener);

							if (lsh.ListenerCount == 0) 
							{
								partitionStreamHandlers.Remove(key);
								lsh.Close();
								LeaveMulticastGroup( multicastTopic.GroupAddress );
							}
						}
					}
				}
				return retVal;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "DeregisterTopic" );
			}
		}

		/// <summary>
		/// The receiver is stopped only when the count reaches exactly zero; a Close with no
		/// earlier IncrementUsageCount takes it to -1 and does not stop it.
		/// </summary>
		public void Close() 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close" );

			usageCount--;
			if (usageCount == 0 && receiver != null) 
			{
				receiver.stop();
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close" );
		}

		internal void IncrementUsageCount() 
		{
			usageCount++;
		}

		internal bool Stopped
		{
			get { return usageCount == 0; }
		}

		/// <summary>
		/// Example: the first join of G calls receiver.joinMulticastGroup and records 1 if it
		/// returns true; a second join records 2 without calling the receiver. If the receiver
		/// refuses, nothing is recorded and a later leave of G does nothing.
		/// </summary>
		public virtual bool JoinMulticastGroup(string groupAddress) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "JoinMulticastGroup" );

			bool retVal = false;
			try 
			{
				CheckInitialised();
				lock (groupAddressUsage) 
				{
					if (groupAddressUsage.ContainsKey(groupAddress)) 
					{
						groupAddressUsage[groupAddress] = (int)groupAddressUsage[groupAddress] + 1;
						retVal = true;
					} 
					else if (receiver.joinMulticastGroup(groupAddress))    
					{
						groupAddressUsage[groupAddress] = 1;
						retVal = true;
					} 
					else 
					{
						retVal = false;
					}
				}
				return retVal;
			} 
			finally 
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "JoinMulticastGroup", retVal );
			}
		}

		/// <summary>
		/// Unknown addresses are ignored. A count of 2 becomes 1 and is kept, while a count of 1
		/// removes the entry and calls receiver.leaveMulticastGroup.
		/// </summary>
		public virtual void LeaveMulticastGroup( string groupAddress) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "LeaveMulticastGroup" );

			try 
			{
				CheckInitialised();
				lock (groupAddressUsage) 
				{
					if (groupAddressUsage.ContainsKey(groupAddress)) 
					{
						int count = (int)groupAddressUsage[groupAddress];
						count--;

						if (count == 0) 
						{
							groupAddressUsage.Remove(groupAddress);
							receiver.leaveMulticastGroup(groupAddress);
						} 
						else 
						{
							groupAddressUsage[groupAddress] = count;
						}
					}
				}
			} 
			finally 
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "LeaveMulticastGroup" );
			}
		}

		public virtual void SeenTopic(string topic) 
		{
			if (!topicsSeen.Contains(topic))
				topicsSeen.Add(topic);
		}

		public virtual bool HasSeenTopic(string topic) 
		{
			return topicsSeen.Contains(topic);
		}

		internal void AddStreamHandler(bool isPartition, string topic, DefaultStreamHandler handler) 
		{
			lock(this) 
			{
				if (isPartition) 
				{
					partitionStreamHandlers.Add(topic, handler);
				} 
				else 
				{
					streamHandlers.Add(topic, handler);
				}
			}
		}

		internal bool ContainsStreamHandler( bool isPartition, string topic) 
		{
			lock(this) 
			{
				if (isPartition) 
				{
					return partitionStreamHandlers.ContainsKey(topic);
				}
				else 
				{
					return streamHandlers.ContainsKey(topic);
				}
			}
		}

		private void CheckInitialised() 
		{
			if (receiver == null) 
				throw new InvalidOperationException ("Multicast interface is not initialised or failed to initialise");
		}
	}

	/// <summary>
	/// Equality and hash code both come from ToString, so wrappers with the same four fields are
	/// equal; Equals(null) throws NullReferenceException.
	/// </summary>
	class StreamWrapper 
	{
		string groupAddress = "";
		string streamId = "";
		bool isReliable;
		int dataPort;

		public StreamWrapper( string groupAddress, string streamId, bool isReliable, int dataPort) 
		{
			this.groupAddress = groupAddress;
			this.streamId = streamId;
			this.isReliable = isReliable;
			this.dataPort = dataPort;
		}

		public override bool Equals(Object o) 
		{
			return o.ToString().Equals(ToString());
		}

		public override int GetHashCode() 
		{
			return ToString().GetHashCode();
		}

		public override string ToString() 
		{
			// Example: group G, stream S, reliable true and port 5 give "Stream Wrapper: G,
			// stream: S, reliable: True, dataport: 5".
			return "Stream Wrapper: " + groupAddress + ", stream: " + streamId + ", reliable: " + isReliable + ", dataport: " + dataPort;
		}
	}
}
