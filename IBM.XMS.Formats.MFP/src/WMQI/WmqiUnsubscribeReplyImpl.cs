/*
 * Exposes a control message whose only payload is an optional int status at field 63, readable
 * only when choice field 171 holds 1. The flag constructor selects 4 in choice 162 and sets choice
 * 171 to 0.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiUnsubscribeReplyImpl : WmqiControlMessageImpl,
	IWmqiUnsubscribeReply
	{

		internal WmqiUnsubscribeReplyImpl() : base()
		{
		}

		internal WmqiUnsubscribeReplyImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(162, 4);
			jmo_.SetChoiceField(171, 0);
		}

		internal WmqiUnsubscribeReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				return 4;
			}
		}

		public int URStatus {
			get {
				int result = 0;
				// Returns 0 while choice 171 is not 1, as on a newly built message.
				if (jmo_.GetChoiceField(171) == 1)
				{
					result = jmo_.GetIntField(63);
				}
				return result;
			}
			set {
				jmo_.SetIntField(63, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiUnsubscribeReplyImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
