/*
 * Admin message built on the WMQI message object. Its flag constructor runs the header setup and
 * then writes 0 to choice field 149. ApproximateLength adds GuessPayloadLength to the base
 * estimate; that value is 0 here and subclasses override it. JsMessageType reports WMQIAdmin and
 * ignores assignments.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
	class WmqiAdminMessageImpl : WmqiMessageImpl, IWmqiAdminMessage
	{
		private static readonly TraceComponent tc =
			Tr.Register(
			typeof(WmqiAdminMessageImpl),
				"XmsFormats",
				"IBM.XMS.NLS.CWSIFMessages");

		internal WmqiAdminMessageImpl() : base()
		{
		}

		internal WmqiAdminMessageImpl(int flag) : base(flag)
		{
			jmo_.SetChoiceField(149, 0);
		}

		internal WmqiAdminMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		public override int ApproximateLength
		{
			get
			{
				int approxLen = base.ApproximateLength;

				approxLen += GuessPayloadLength;

				return approxLen;
			}
		}

		protected virtual int GuessPayloadLength
		{
			get
			{
				return 0;
			}
		}

		// jsadm
		public override MessageType JsMessageType
		{
			get
			{
        return MessageType.WMQIAdmin;
			}

			set
			{
				// ignore
			}
		}
	}
}
