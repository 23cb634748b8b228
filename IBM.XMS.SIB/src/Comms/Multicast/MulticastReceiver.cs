using System;
using System.Collections.Specialized;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.Comms.Multicast;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Multicast
{
	/// <summary>
	/// Sits between the multicast API and one child listener: it registers itself with the parent
	/// receiver, checks the header of each packet, and passes on only the payload window.
	/// </summary>
	class MulticastReceiver : IMulticastReceiver, IMulticastReceiveListener
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(MulticastReceiver), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

		static IByteBufferFactory bufferFactory_ = null;
		
		// _childListener receives the data after we've extracted the meta-data
		private IMulticastReceiveListener childListener_ = null;

		private bool closed_ = false;
		private IMulticastReceiver parentReceiver_ = null;

		// This method creates one multicast receiver for a datagram connection.
		internal static IMulticastReceiver GetInstance(string groupAddress, string multicastInterface, string streamId,
													   bool isReliable, int dataPort)
		{
			NameValueCollection props = GetProperties(dataPort);
			IMulticastReceiver parentReceiver = MulticastFactory.Instance.GetReceiver(props, groupAddress, multicastInterface,
																				   streamId, isReliable, dataPort);
			return new MulticastReceiver(parentReceiver);
		}

		internal MulticastReceiver(IMulticastReceiver mr)
		{
			parentReceiver_ = mr;
		}

		static MulticastReceiver()
		{
			if (tc.DebugEnabled)
				Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Multicast/MulticastReceiver.cs, netClient, nn200, nn200-L140304 1.5.1.1");

			bufferFactory_ = ByteBufferFactory.Instance;
		}

		/// <summary>
		/// Registers this wrapper with the parent receiver, not the caller's listener, so every
		/// packet comes through the header checks in OnMessage first. A second call replaces the
		/// child listener.
		/// </summary>
		public virtual void RegisterListener(IMulticastReceiveListener ml)
		{
			lock (this)
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "RegisterListener", ml);
				
				parentReceiver_.RegisterListener(this);
				this.childListener_ = ml;
				
				if (tc.EntryEnabled)
					Tr.Exit(tc, "RegisterListener");
			} // synchronized
		} // registerListener


		/// <summary>
		/// Closes only when the listener being removed is the current child; a different listener
		/// just clears the child reference without closing.
		/// </summary>
		public virtual void DeregisterListener(IMulticastReceiveListener ml)
		{
			lock (this)
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "DeregisterListener");
				
				if (tc.DebugEnabled)
					Tr.Debug(tc, "DeregisterListener", ml);
				
				// If we're deregistering that mean we're closing the data port, which means we can't
				// carry on listening. So - close the link to the MulticastAPI.
				if (this.childListener_ == ml)
					Close();
				
				this.childListener_ = null;
				
				if (tc.EntryEnabled)
					Tr.Exit(tc, "DeregisterListener");
			} // synchronized
		} // deregisterListener

		/// <summary>
		/// Idempotent: the closed_ flag ensures the parent receiver is closed at most once, even
		/// when this is called repeatedly or from DeregisterListener.
		/// </summary>
		public virtual void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close");
			
			lock(this)
			{
				if (!closed_)
				{
					closed_ = true;
					parentReceiver_.Close();
				}
			} // synchronized
			
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close");
		}

		// This method is called from within JMAPI on its CommsReceive thread.
		// This means it's guaranteed to be called by a single thread at a time,
		// and also that more data won't be received until we return. The first
		// of those is useful; the latter means that we're done with the ByteBuffer
		// when we've finished our processing here. Effectively, we already have
		// the ReferenceCounting we require for this one thread.
		public void OnMessage(IByteBuffer message, IMulticastReceiver multicastReceiver)
		{
			lock (this)
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "OnMessage");
				
				// First, we parse the header to check that the data is in our format
				byte[] data = message.ByteArray;	// real data
				
				bool ok = true;
				// The buffer must hold at least the whole fixed header; without this check the
				// reads of fixed offsets below could run past the end of the array.
				if (data.Length < SibMulticastConstants.JFAP_PROXY_MESSAGE_HEADER_END)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Received a message with an invalid header length", "" + data.Length);
					ok = false;
				}
				
				if (ok)
				{
					// Check the Eye Catcher
					for (int i = 0; i < SibMulticastConstants.HDR_EYE_CATCHER.Length; i++)
					{
						// Every eye catcher byte is compared even after a mismatch; the result is
						// the same, only more debug output is produced.
						if (data[SibMulticastConstants.HDR_EYE_CATCHER_OFFSET + i] != SibMulticastConstants.HDR_EYE_CATCHER[i])
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "Bad eyecatcher received");
							ok = false;
						}
					}
				}

				if (ok)
				{
					// check the length
					long length = ArrayUtil.ReadInt(data, SibMulticastConstants.HDR_LENGTH_OFFSET);
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Message length", "" + length);
					
					if (length != data.Length)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Invalid message length", "" + length);
						ok = false; //invalid length
					}
				}

				if (ok)
				{
					// check the segment type
					JFAPSegmentType segment = (JFAPSegmentType)(byte)(0xFF & data[SibMulticastConstants.HDR_SEGMENT_TYPE_OFFSET]);
					
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Received segment", "" + segment);
					
					if (segment != JFAPSegmentType.MulticastMessage)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Invalid segment type", "" + segment);
						ok = false; // invalid segment type
					}
				}
				
				if (ok)
				{
					// We're happy, so extract the JMO's length
					long jmo_length = ArrayUtil.ReadLong(data, SibMulticastConstants.JFAP_PROXY_MESSAGE_JMO_LENGTH_OFFSET);

					if(tc.DebugEnabled)
						Tr.Debug(tc, "JMO Length", "" + jmo_length);

					if (jmo_length < 0 || jmo_length > data.Length - SibMulticastConstants.JFAP_PROXY_MESSAGE_HEADER_END)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Invalid JMO length", "" + jmo_length);
						ok = false; // invalid JMO length
					}
					else
					{
						// Then we set the positions onto the byteBuffer so JMAPI can see the raw data
						message.Position = SibMulticastConstants.JFAP_PROXY_MESSAGE_HEADER_END;
						// The int cast is safe here because the range check above keeps Position +
						// jmo_length at or below data.Length.
						message.Limit = (int)(message.Position + jmo_length);

						// and pass it on to the procesor
						this.childListener_.OnMessage(message, this);
					}
				}

				// If we aren't happy with the data we received, close the conversation since we
				// can't trust data received from the same source.
				if (!ok)
				{
					// close the connection
					SIConnectionLostException error = new SIConnectionLostException("Received some invalid data");
					FFDCFilter.ProcessException(error, "IBM.XMS.SIB.Comms.Multicast.OnMessage", "XMS_SIBCOMMS_41", this,
												new Object[] { data });
					Closed(multicastReceiver, error);
				}
				
				
				if (tc.EntryEnabled)
					Tr.Exit(tc, "OnMessage");
			} // synchronized
		} // onMessage

		/// <summary>
		/// Intentionally does nothing apart from tracing; deregistering the listeners happens
		/// elsewhere.
		/// </summary>
		public void Closed(IMulticastReceiver multicastReceiver, Exception exception)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Closed()");
			
			// The child listener and this will be deregistered by the mpRegister/Deregister
			// methods.  We are closing in the junk thread because the comms layer has
			// closed and this is required to release the reference counts.
			
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Closed()");
		} // closed
		
		/// <summary>
		/// Every value except DataPort comes from the Multicast section of the configuration, with
		/// the default shown used when the key is absent.
		/// </summary>
		private static NameValueCollection GetProperties(int dataPort)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetProperties");
			
			NameValueCollection props = new NameValueCollection();
			props.Set("DataPort", Convert.ToString(dataPort));
			props.Set("ProtocolType", ConfigMgr.ReadString("Multicast", "MulticastRxProtocol", "PTP/UDP"));
			props.Set("PacketBufferSizeBytes", ConfigMgr.ReadString("Multicast", "MulticastRxPacketBufferSizeBytes", "16384"));
			props.Set("SocketBufferSizeKbytes", ConfigMgr.ReadString("Multicast", "MulticastRxSocketBufferSizeKBytes", "8192"));
			props.Set("PacketBuffers", ConfigMgr.ReadString("Multicast", "MulticastRxPacketBuffers", "512"));
			props.Set("LogLevel", ConfigMgr.ReadString("Multicast", "MulticastLogLevel", "None"));
			props.Set("DebugLevel", ConfigMgr.ReadString("Multicast", "MulticastDebugLevel", "None"));
			props.Set("MaxMemoryAllowedKBytes", ConfigMgr.ReadString("Multicast", "MulticastRxMaxMemory", "262144"));
			
			if (tc.EntryEnabled)
				Tr.Exit(tc, "GetProperties");
			
			return (props);
		} // getProperties
	} // class MulticastReceiver
} // namespace IBM.XMS.SIB.Comms.Multicast
