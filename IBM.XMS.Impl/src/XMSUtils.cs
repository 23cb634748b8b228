using System;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Helpers shared by sessions, consumers and browsers: wrapping a received core message as an
	/// XMS message, the core name of a durable subscription, and the report feedback codes.
	/// </summary>
	internal sealed class XMSUtils
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(XMSUtils),
			"XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// Separates the client id from the subscription name in the core name of a durable
		/// subscription.
		/// </summary>
		private const String DURABLE_SUB_SEPARATOR = "##";

		// Feedback codes held on the core message (the report types) ...
		private const int JS_FEEDBACK_EXPIRY = 3;
		private const int JS_FEEDBACK_COA = 5;
		private const int JS_FEEDBACK_COD = 6;
		private const int JS_FEEDBACK_PAN = 7;
		private const int JS_FEEDBACK_NAN = 8;

		// ... and the JMS_IBM_Feedback values the application sees for them.
		private const int MQFB_EXPIRATION = 0x00000102;
		private const int MQFB_COA = 0x00000103;
		private const int MQFB_COD = 0x00000104;
		private const int MQFB_PAN = 0x00000113;
		private const int MQFB_NAN = 0x00000114;

		private XMSUtils()
		{
		}

		/// <summary>
		/// Wraps a message received from the core connection in the XMS message class of its body
		/// type; null gives null. session is null for a browsed message.
		/// </summary>
		internal static IMessage InboundMessagePath(ISIBusMessage coreMsg, Session session)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "InboundMessagePath()");

			IMessage msg = null;
			if (coreMsg != null)
			{
				msg = Message.InboundXMSInstance((IJsJmsMessage)coreMsg, session);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "InboundMessagePath()", msg);
			return msg;
		}

		/// <summary>
		/// The name the core connection knows a durable subscription by: the client id and the
		/// subscription name together, so two clients may use the same subscription name.
		/// </summary>
		internal static String GetCoreDurableSubName(String clientId, String subName)
		{
			return clientId + DURABLE_SUB_SEPARATOR + subName;
		}

		/// <summary>
		/// The JMS_IBM_Feedback value of a core feedback code; codes without an equivalent pass
		/// unchanged.
		/// </summary>
		internal static Object ConvertJSFeedbackToMQ(int jsFeedback)
		{
			switch (jsFeedback)
			{
				case JS_FEEDBACK_EXPIRY: return MQFB_EXPIRATION;
				case JS_FEEDBACK_COA:    return MQFB_COA;
				case JS_FEEDBACK_COD:    return MQFB_COD;
				case JS_FEEDBACK_PAN:    return MQFB_PAN;
				case JS_FEEDBACK_NAN:    return MQFB_NAN;
				default:                 return jsFeedback;
			}
		}

		/// <summary>
		/// The core feedback code of a JMS_IBM_Feedback value; values without an equivalent pass
		/// unchanged.
		/// </summary>
		internal static int ConvertMQFeedbackToJS(int mqFeedback)
		{
			switch (mqFeedback)
			{
				case MQFB_EXPIRATION: return JS_FEEDBACK_EXPIRY;
				case MQFB_COA:        return JS_FEEDBACK_COA;
				case MQFB_COD:        return JS_FEEDBACK_COD;
				case MQFB_PAN:        return JS_FEEDBACK_PAN;
				case MQFB_NAN:        return JS_FEEDBACK_NAN;
				default:              return mqFeedback;
			}
		}
	}
}
