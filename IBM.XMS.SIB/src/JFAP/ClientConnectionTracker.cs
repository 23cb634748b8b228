/*
 * Shares one JFAP client connection among all conversations opened to the same target, meaning
 * host, transport chain and comms properties, and counts the users of each target. Connect finds
 * or creates a ConnectionData entry in connTable, builds the connection on first use and opens a
 * new conversation on it. MakeConnection records each connection's target in connToTargetTable.
 * CloseConversationHandler uses both tables to drop one reference and closes the connection at
 * zero.
 */
using System;
using System.Net;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Comms;
using IBM.XMS.Core;

namespace IBM.XMS.SIB.JFAP 
{
	sealed class ClientConnectionTracker 
	{
		private static readonly TraceComponent tc = Tr.Register(
			typeof(ClientConnectionTracker), "XmsSibJFAP", "IBM.XMS.NLS.CWSIJMessages");

		private sealed class ConnectionData 
		{
			public JFAPClientConnection conn = null;
			public SIConnectionLostException except = null;
			public int refCount = 0;
		}

		private Hashtable connTable = new Hashtable();

		private Hashtable connToTargetTable = new Hashtable();

		/// <summary>
		/// Reusable lookup key that every Connect call overwrites, so it must only be touched while
		/// holding the connTable lock. A copy is stored as the table key so that later overwrites
		/// do not alter a key already in the table.
		/// </summary>
		private ConnectionTarget target = new ConnectionTarget();

		public ClientConnectionTracker()
		{
		}

		private JFAPClientConnection MakeConnection(ConnectionTarget target, string localAddress)
		{
			// The SSL-hostname chain sets both flags; InboundSSLBoundOutboundSSLBound sets only
			// secure, and InboundSSLBoundOutboundTCPBound sets only oob.
			bool secure = (target.chain == TransportChain.InboundSSLBoundOutboundSSLBound ||
						   target.chain == TransportChain.InboundSSLBoundOutboundSSLHostname);

			bool oob = (target.chain == TransportChain.InboundSSLBoundOutboundTCPBound ||
						target.chain == TransportChain.InboundSSLBoundOutboundSSLHostname);

			IChannel outboundChannel = ChannelFactory.CreateOutboundChannel(target, localAddress);
			IConnection connection = ConnectionFactory.NewConnection(outboundChannel);
			IConversationMetaData convMetaData = new ConversationMetaDataImpl(target.chain, false, oob, secure);

			JFAPClientConnection jfapConnection = new JFAPClientConnection(connection, Sender_InterlockedFactory.Instance, convMetaData);
			// Recording the target here lets CloseConversationHandler find the table entry later;
			// without it the handler throws for this connection.
			lock (connToTargetTable) 
			{
				connToTargetTable.Add(jfapConnection, target);
			}
			return jfapConnection;
		}

		public IConversation Connect(IPEndPoint remoteHost, IConversationReceiveListener convRecvListener,
									 TransportChain transportType, SICoreConnectionProperties siProps)
		{
			if (convRecvListener == null) throw new ArgumentNullException("convRecvListener");

			ConnectionData data = null;
			ConnectionTarget cleanupTarget = null;
			// Lookup, the first connection attempt and conversation creation all run under this
			// lock, so concurrent Connect calls on one tracker are serialised.
			lock (connTable) 
			{
				target.chain = transportType;
				target.host = remoteHost;
				target.xmsCommsProps = siProps.XmsCommsProperties;

				data = (ConnectionData)connTable[target];
				if (data == null) 
				{
					data = new ConnectionData();
					cleanupTarget = new ConnectionTarget(target); // for cleanup in case it fails
					data.refCount++;
					connTable.Add(cleanupTarget, data);
				} 
				else 
				{
					lock(data) 
					{
						data.refCount++;
					}
				}

				lock (data) 
				{
					// Only the first caller to reach an entry builds the connection; later callers
					// on the same entry reuse data.conn, or rethrow the stored exception if the
					// first attempt failed.
					if (data.conn == null && data.except == null) 
					{
						ConnectionTarget realTarget = new ConnectionTarget(remoteHost, transportType, siProps.XmsCommsProperties);
						try 
						{
							data.conn = MakeConnection(realTarget, siProps.LocalAddress);
						} 
						catch (SIConnectionLostException exc) 
						{
							data.except = exc;
							lock (connTable) 
							{
								connTable.Remove(realTarget);
							}
						}
					}
				}

				if (data.except != null) 
				{
					throw data.except;
				}

				// Each call gets its own conversation, and StartReceive is called every time, not
				// only when the connection is new.
				IConversation conv = data.conn.NewConversation(convRecvListener);
				conv.Activate();
				data.conn.StartReceive();
				return conv;
			}
		}

		// Handle a notification to close a connection. If the ConnectionData has a refcount of
		// zero then remove it from the table, and close the connection.

		internal void CloseConversationHandler(System.Object sender, ConversationEventArgs args) 
		{
			JFAPClientConnection conn = (JFAPClientConnection)sender;
			bool close = false;
			ConnectionData data = null;
			ConnectionTarget theTarget = null;
			lock (connToTargetTable) 
			{
				theTarget = (ConnectionTarget)connToTargetTable[conn];
				if (theTarget == null) 
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CloseConversationHandler() : connection " + conn.ToString() + " not found!");
						
					throw new System.InvalidOperationException("connection not found");
				}
			}

			lock (connTable) 
			{
				data = (ConnectionData)connTable[theTarget];
				if (data == null) 
				{
					throw new System.InvalidOperationException();
				}

				lock(data) 
				{
					// Example: three Connect calls to one target give refCount 3. The third close
					// brings it to 0 and removes the entry, and only then is the shared connection
					// closed, outside the connTable lock.
					if (--data.refCount == 0) 
					{
						connTable.Remove(theTarget);
						close = true;
					}
				}
			}

			if (close) 
			{
				data.conn.Close();
				lock (connToTargetTable) 
				{
					theTarget = (ConnectionTarget)connToTargetTable[conn];
					connToTargetTable.Remove(conn);
				}
			}
		}

	}
}
