/*
 * Hands out one shared factory that builds bytes, map, stream and text messages for a given
 * connection type, wrapping each construction in entry and exit trace calls. Code outside the
 * class reaches it only through the static Instance property, because the constructor is private.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	class MsgFactory : IMessageFactory
	{
		private static readonly TraceComponent tc =
			Tr.Register(typeof(MsgFactory), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");
		/// <summary>
		/// Built once during type initialisation, so every read of Instance returns this same
		/// object.
		/// </summary>
		private static readonly MsgFactory instance_ = new MsgFactory();

		internal static IMessageFactory Instance 
		{
			get 
			{
				return instance_;
			}
		}

		private MsgFactory()
		{
		}

		public IBytesMessage CreateBytesMessage(ConnectionType connType)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateBytesMessage");
			// The finally block writes the exit trace whether the constructor returns or throws;
			// the other three methods follow the same pattern.
			try
			{
			    return new BytesMessage(connType);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateBytesMessage");
			}
		}

		public IMapMessage CreateMapMessage(ConnectionType connType)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateMapMessage");
			try
			{
			    return new MapMessage(connType);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateMapMessage");
			}
		}

		public IStreamMessage CreateStreamMessage(ConnectionType connType)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateStreamMessage");
			try
			{
			    return new StreamMessage(connType);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateStreamMessage");
			}
		}

		public ITextMessage CreateTextMessage(ConnectionType connType)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTextMessage");
			try
			{
			    return new TextMessage(connType);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage");
			}
		}
	}
}
