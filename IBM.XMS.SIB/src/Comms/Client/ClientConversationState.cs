/*
 * Keeps the client-side state of one conversation: a request-number counter, references to the
 * core connection, comms connection and proxy queue group that other code sets, a pool of
 * CommsString objects that are lent out and taken back, and subscription delivery settings.
 * ClientSideConnection.Connect reads this state from the conversation's attachment and copies the
 * subscription protocol and multicast interface into it. Delivery defaults to unicast only, with
 * the interface name "none".
 */
namespace IBM.XMS.SIB.Comms.Client
{
	using System;

	using IBM.XMS;
	using IBM.XMS.Core;
	using IBM.XMS.SIB.JFAP;
	using IBM.XMS.Comms;
	using IBM.XMS.Util;


	/// <remarks> This class represents per-conversation state.  It is the attachment to
	/// a client-side Conversation.</remarks>
	sealed class ClientConversationState : IConversationState
	{
		ushort                              reqNum_;
		ProxyQueue.IProxyQueueConversationGroup proxyQConvGroup_;
		CatConnectionListenerGroup          catConnectionGroup_;
		ISICoreConnection                   siCoreConnection_;
		readonly CommsStringPool            csPool_;
		ICommsConnection                    cc_ = null;
        private Boolean multicastEnabled_;
        private Boolean unicastEnabled_ = true;
        private String multicastInterface_ = "none";

        private static readonly TraceComponent tc = Tr.Register(typeof(ClientConversationState), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// Holds -1 until a caller assigns an ID, and nothing here checks the value.
		/// </summary>
		private int connectionObjectID_ = -1;

		public ClientConversationState()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor()");
			catConnectionGroup_ = new CatConnectionListenerGroup();
			csPool_ = new CommsStringPool();
			if (tc.EntryEnabled)
				Tr.Exit(tc, "ctor()");
		}

		public ushort NextRequestNumber()
		{
			ushort n;
			// The lock makes the increment, the wrap check and the read one step, so concurrent
			// callers get distinct numbers. Zero is never handed out: starting from 0, the first
			// call returns 1, and after 65535 the ushort wraps to 0 and is bumped to 1.
			lock (this)
			{
    			if (0 == (reqNum_ = (ushort) (reqNum_ + 1)))
	    			reqNum_ = 1;
    			n = reqNum_;
	    	}
	    	return n;
		}

		public int ConnectionObjectID
		{
			get
			{
				return connectionObjectID_;
			}

			set
			{
				connectionObjectID_ = value;
			}

		}

		public ISICoreConnection ISICoreConnection
		{
			get
			{
				return siCoreConnection_;
			}

			set
			{
				siCoreConnection_ = value;
			}
		}

		/// <summary>
		/// A borrowed string must come back through ReleaseCommsString, which clears its String
		/// before pooling it, as SendUserIdentity does after sending.
		/// </summary>
		public CommsString GetCommsString()
		{
			return csPool_.GetCommsString();
		}

		public void ReleaseCommsString(CommsString cs)
		{
			csPool_.ReturnCommsString(cs);
		}

		public CatConnectionListenerGroup CatConnectionListeners
		{
			get
			{
				return catConnectionGroup_;
			}

			}
		/// <summary>
		/// The group is read through this property and written through ProxyQueueConversationGroup
		/// below, and each property has only one accessor.
		/// </summary>
		public ProxyQueue.IProxyQueueConversationGroup ProxyQueueConversationHGroup
		{
			get
			{
				return proxyQConvGroup_;
			}

		}

		public ProxyQueue.IProxyQueueConversationGroup ProxyQueueConversationGroup
		{
			set
			{
				proxyQConvGroup_ = value;
			}


		}
		public ICommsConnection CommsConnection
        {
            get
            {
                return cc_;
            }
            set
            {
                cc_ = value;
            }

        }

        public bool MulticastEnabled
        {
            get
            {
                return multicastEnabled_;
            }
            set
            {
                multicastEnabled_ = value;
            }
        }

        public bool UnicastEnabled
        {
            get
            {
                return unicastEnabled_;
            }
            set
            {
                unicastEnabled_ = value;
            }
        }

        public String MulticastInterface
        {
            get
            {
                return multicastInterface_;
            }
            set
            {
                multicastInterface_ = value;
            }
        }

    }
}
