/*
 * Connects the client end of a JFAP conversation and carries the handshake traffic that runs over
 * it. Connect opens a conversation from the factory singleton, attaches conversation state and
 * fills in its subscription settings. On the first conversation of a link, it runs comms
 * handshaking and then starts the WPM component handshake with this object, and the caller's
 * IClientComponentHandshake has the last say. The exchange methods wrap byte arrays in buffers,
 * send them as typed JFAP segments and copy reply bytes back, turning reply errors into
 * SIConnectionLostException. Close and ConnectionClosed tear the conversation down and notify the
 * component handshake.
 */
namespace IBM.XMS.SIB.Comms.Client
{
	using System;
	using System.Net;

	using IBM.XMS;
	using IBM.XMS.Comms;
	using IBM.XMS.Core;

	using IBM.XMS.Util;

	using IBM.XMS.SIB.JFAP;

	using IBM.XMS.Formats.MFP;

	/// <remarks>Client side of a JFAP connection to a messaging engine.</remarks>
	class ClientSideConnection : JFAPClientCommunicator, IClientConnection, ICommsConnection, IConnectionClosedListener
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(ClientSideConnection), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");
		private static readonly NLSHelper nls = tc.NLSHelper;

		protected bool supportsNonJavaBootstrap_;
		/// <summary>
		/// Appears in ToString and in the connect-failure message, and nothing shown here changes
		/// it from "Unknown".
		/// </summary>
		private String connectionInfo_ = "Unknown";

		/// <summary> Creates a ClientSideConnection
		///
		///</summary>
		public ClientSideConnection()
		{
		}

		/// <remarks>IClientSideConnection method</remarks>
		public void Connect(ConnectionProperties cp, IClientComponentHandshake cch, SICoreConnectionProperties siProps)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Connect() ");
			ClientConversationFactory factory = null;

			// siProps is not checked, but it is passed to the factory and read below, so it must
			// be non-null too.
			if (null == cp)
				throw new System.ArgumentNullException("cp");
			if (null == cch)
				throw new System.ArgumentNullException("cch");

			IConversation c = null;
			try
			{
				factory = ClientConversationFactory.Instance;

				c = factory.Connect(cp.EndPoint,
							new ProxyReceiveListener(),
							cp.Transport,
							siProps);

				String serviceUtilPort = IBM.XMS.SIB.JFAP.ConfigFileDefs.GetServiceUtilPort();

				// Conversation must be set before the state is created, and the cast below relies
				// on c.Attachment holding a ClientConversationState by then.
				Conversation = c;
				CreateConversationState();

				CommsConnection = this;
				ClientConversationState convState = (ClientConversationState)c.Attachment;
				SubscriptionProtocol subscriptionProtocol = siProps.SubscriptionProtocol;

				if (tc.DebugEnabled)
					Tr.Debug(tc, "Subscription protocol:", subscriptionProtocol);

				// Maps the protocol onto the two flags. Any other value leaves the flags as they
				// were, which is unicast only on fresh state.
				switch (subscriptionProtocol)
				{
					case SubscriptionProtocol.Multicast:
						convState.MulticastEnabled = true;
						convState.UnicastEnabled = false;
						break;
					case SubscriptionProtocol.Unicast:
						convState.MulticastEnabled = false;
						convState.UnicastEnabled = true;
						break;
					case SubscriptionProtocol.Both:
						convState.MulticastEnabled = true;
						convState.UnicastEnabled = true;
						break;
				}

				String multicastInterface = siProps.MulticastInterface;
				// A null interface keeps the state's current name, which is "none" on fresh state.
				if (multicastInterface != null)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Multicast interface:", multicastInterface);
					convState.MulticastInterface = multicastInterface;
				}

				ClientLinkLevelState linkState =
						(ClientLinkLevelState) Conversation.LinkLevelAttachment;
				CATHandshakeProperties chp =
						(CATHandshakeProperties) linkState.HandshakeProperties;

				// Now we wait for initial CAT2 handshaking to complete:
				if (c.First)
				{
					// Only the first conversation on a link registers for close notice and runs
					// both handshakes. Later conversations go straight to the capability check,
					// reading the same link-level properties.
					c.ConnectionClosedListener = this;
					InitiateCommsHandshaking();

					int clientMajorVersion = chp.MajorVersion;

					try
					{
						ICompHandshake co = (ICompHandshake)CompHandshakeFactory.GetInstance(ConnectionType.WPM); 
						co.CompStartHandshake(this, clientMajorVersion);
					}
					catch (Exception e)
					{
						FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ClientSideConnection.Connect", "XMS_SIBCOMMS_7",this);
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Connect(): MFP unable to create ICompHandshake Singleton " + e.ToString());
						String str = nls.FormatResString("MFP_HANDSHAKE_FAILED_SICO1005", e);
						throw new SIConnectionLostException(str, e);
					}
				}

				// Runs for every conversation, not only the first, so each connection sets the
				// flag whenever bit value 8 is present in the link's handshake capabilities.
				if ((chp.Capabilities & 8) == 8)
				{
					SupportsNonJavaBootstrap = true;
				}
			}
			catch (SIConnectionLostException sle)
			{
				// Only SIConnectionLostException is caught. The new exception carries the
				// connect-failed message with the original as a format argument, not as an inner
				// exception, and other exception types propagate unchanged.
				FFDCFilter.ProcessException(sle, "IBM.XMS.SIB.Comms.Client.ClientSideConnection.Connect", "XMS_SIBCOMMS_8", this);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Connection() : Exception caught trying to make initial connection:" + sle.ToString());
				String str = nls.FormatResString("CONNECT_FAILED_SICO1001", sle, connectionInfo_);
				throw new SIConnectionLostException(str);
			}
			finally
			{
                // Runs on success and on failure alike once a conversation exists, so
                // HandshakeComplete is reached even when Connect throws.
                if (c != null)
				    c.HandshakeComplete();
			}

			// The caller's handshake object decides only after the comms and component handshakes.
			// False aborts with a message-less exception and skips the exit trace.
			if (!(cch.Connect(this)))
                throw new SIConnectionLostException();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Connect() ");
		}

		/// <remarks>IClientSideConnection method</remarks>
		public String ConnectionInfo
		{
			get
			{
				return connectionInfo_;
			}
		}

		/// <remarks>MFP handshaking support</remarks>
		void SendUserIdentity(String username, String password)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Connect() ");
			ClientConversationState convState =
					(ClientConversationState) Conversation.Attachment;
			CommsString userName = convState.GetCommsString();
			CommsString passwd = convState.GetCommsString();
			userName.String = username;
			passwd.String = password;

			// The size is two 2-byte tags plus both encodings. For example, a 12-byte user name
			// and an 8-byte password give 4 + 12 + 8 = 24 bytes, laid out as tag 9, user name, tag
			// 10, password.
			IByteBuffer buf = GetByteBuffer(4 + userName.EncodingLength + passwd.EncodingLength);
			buf.WriteShort((short) 9);
			userName.Encode(buf);

			buf.WriteShort((short) 10);
			passwd.Encode(buf);
			buf.Flip();

			Send(new IByteBuffer[] {buf}, JFAPSegmentType.IdentificationRequest, MessagePriority.Medium, true);
			// ReturnCommsString nulls each String before pooling, so the pooled objects do not
			// keep the credentials.
			convState.ReleaseCommsString(userName);
			convState.ReleaseCommsString(passwd);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Connect() ");
		}

		/// <remarks>MFP handshaking support</remarks>
		public ISICoreConnection CoreConnection
		{
			get
			{
				if (tc.DebugEnabled)
					Tr.Entry(tc, "CoreConnection::set ");
				// Reads the core connection from the conversation state. The setter below always
				// throws, so the value can only be set on the state itself.
				ClientConversationState cs = (ClientConversationState) Conversation.Attachment;

				if (tc.DebugEnabled)
					Tr.Exit(tc, "CoreConnection::set ");
				return cs.ISICoreConnection;
			}

			set
			{
				if (tc.DebugEnabled)
					Tr.Entry(tc, "CoreConnection::get ");
				if (tc.DebugEnabled)
					Tr.Exit(tc, "CoreConnection::get ");
				throw new InvalidOperationException(nls.FormatResString("METHOD_CALL_NOT_ALLOWED_SICO8003", "CoreConnection.set_"));
			}
		}

		/// <remarks>MFP handshaking support</remarks>
		public byte[]  TrmHandshakeExchange(byte[] TRMData)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "TrmHandshakeExchange ");

			int ttr;
			IByteBuffer wrappedBuffer;
			IByteBuffer responseBuffer;
			ReplyData replyData;

			wrappedBuffer = WrapInByteBuffer(TRMData);
			// RequestReplyExchange sits outside the try, so its own exceptions propagate unchanged
			// and no buffer is released for them.
			replyData = RequestReplyExchange(wrappedBuffer, JFAPSegmentType.TopologyInformation, MessagePriority.Medium, true);
			responseBuffer = replyData.data;
			byte[] response;

			try
			{
				// Any SIException from the status check or the read is turned into
				// SIConnectionLostException, and the reply buffer is released in the finally
				// either way.
				CheckCommandCompletionStatus(replyData, JFAPSegmentType.TopologyInformation);

				ttr = responseBuffer.NumberRemaining;
				// Copies every byte left in the reply; for example, a reply with 40 bytes
				// remaining gives a 40-byte array.
				response = new byte[ttr];
				responseBuffer.Read(response, 0, ttr);
			}
			catch (SIException e)
			{
                throw new SIConnectionLostException(e);
			}
			finally
			{
				responseBuffer.Release();
				if (tc.EntryEnabled)
					Tr.Exit(tc, "TrmHandshakeExchange ");
			}

			return response;
		}

		/// <remarks>MFP handshaking support</remarks>
        public byte[] MfpHandshakeExchange(byte[] MFPData)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MfpHandshakeExchange()");

            IByteBuffer wrappedBuffer = WrapInByteBuffer(MFPData);
            IByteBuffer responseBuffer;
            // Follows the same pattern as TrmHandshakeExchange, but with MessageFormatInformation
            // segments.
            ReplyData replyData = RequestReplyExchange(wrappedBuffer, JFAPSegmentType.MessageFormatInformation, MessagePriority.Medium, true);
            responseBuffer = replyData.data;

            byte[] response;
            try
            {
                CheckCommandCompletionStatus(replyData, JFAPSegmentType.MessageFormatInformation);
                // NumberRemaining is read twice, both times before Read, so the array size and the
                // read length match.
                response = new byte[responseBuffer.NumberRemaining];
                responseBuffer.Read(response, 0, responseBuffer.NumberRemaining);
            }
            catch (SIException e)
            {
                throw new SIConnectionLostException(e);
            }
            finally
            {
                responseBuffer.Release();
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MfpHandshakeExchange()");
            }

            return response;
        }

		/// <remarks>MFP handshaking support</remarks>
		public void SendMFPSchema(byte[] schemaData)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SendMFPSchema()");

			IByteBuffer wrappedBuffer = WrapInByteBuffer(schemaData);
			try
			{
				// A one-way send at highest priority, so no reply is awaited and no reply buffer
				// is released here.
				Send(wrappedBuffer, JFAPSegmentType.SchemaClassification, MessagePriority.Highest, true);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendMFPSchema()");
			}

		}

		/// <remarks>ICommsConnection method</remarks>
		public void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close ");
			try
			{
				IConversation convLocal = Conversation;

				// A null conversation makes Close a no-op. Only SIConnectionLostException from
				// closing is caught and logged, and other exceptions reach the caller.
				if (convLocal != null)
				{
					convLocal.Close();
				}
			}
			catch (SIConnectionLostException e)
			{
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ClientSideConnection.Close", "XMS_SIBCOMMS_6", this);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Close(): Unable to close connection: " + e);
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close ");
		}

		/// <remarks>ICommsConnection method</remarks>
		public Object UniqueLinkObject
		{
			get
			{
				return Conversation.LinkLevelAttachment;
			}
		}

		/// <remarks>ICommsConnection method</remarks>
		public Object MetaData
		{
			get
			{
				ClientLinkLevelState linkLevelState = (ClientLinkLevelState) Conversation.LinkLevelAttachment;
				// Builds a new metadata object on each read, pairing the conversation's metadata
				// with the link's handshake properties.
				return new ConnectionMetaDataImpl(Conversation.MetaData,
												  (CATHandshakeProperties) linkLevelState.HandshakeProperties);
			}
		}

		/// <remarks>ICommsConnection method</remarks>
		public bool SupportsNonJavaBootstrap
		{
			get
			{
				return supportsNonJavaBootstrap_;
			}
			set
			{
				supportsNonJavaBootstrap_ = value;
			}

		}

		public override String ToString()
		{
			return "ClientSideConnection@" + GetHashCode() + ": " + connectionInfo_;
		}

		/// <remarks>IConnectionClosedListener method</remarks>
		public void ConnectionClosed(Object linkLevelAttachment)
		{
			try
			{
				// Any exception from the component close is swallowed, so this listener callback
				// never throws.
				ICompHandshake co = (ICompHandshake)CompHandshakeFactory.GetInstance(ConnectionType.WPM);
				co.CompClose(this);
			}
			catch (Exception)
			{
			}
		}        

		/// <summary>
		/// Requests the message format schemata from the peer
		/// </summary>
		/// <returns>The schema bytes of the reply, or null if the request failed</returns>
		public byte[] RequestMFPSchemata(Byte[] schemaData)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "RequestMFPSchemata", schemaData);
			}
			byte[] returnData = null;
			IByteBuffer schemaBuffer = WrapInByteBuffer(schemaData);
			try
			{
				// The request goes out as RequestSchemaFormat, and the reply status is checked as
				// RequestSchemaReply.
				ReplyData replyData = RequestReplyExchange(schemaBuffer, JFAPSegmentType.RequestSchemaFormat, MessagePriority.Highest, true);
				try
				{
					CheckCommandCompletionStatus(replyData, JFAPSegmentType.RequestSchemaReply);
					returnData = replyData.data.ByteArray;
				}
				finally
				{
					// ByteArray has already been read into returnData before the buffer is
					// released here.
					replyData.data.Release();
				}
			}
			catch (Exception e)
			{
				// Any exception, from the exchange or from the check, is logged through FFDC and
				// swallowed, so a failure shows only as a null return.
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.RequestMFPSchemata", "XMS_SIBCOMMS_26", this);
			}
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "RequestMFPSchemata", returnData);
			}
			return returnData;
		}
	
	}
}
