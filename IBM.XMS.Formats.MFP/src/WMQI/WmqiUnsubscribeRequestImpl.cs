/*
 * Exposes a control message with an int Id at field 60 and an optional group, the subscription
 * mode and durable name at fields 61 and 62, readable only when choice field 170 holds 1. The flag
 * constructor selects 3 in choice 162, zeroes Id and sets choice 170 to 0.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiUnsubscribeRequestImpl : WmqiControlMessageImpl,
	IWmqiUnsubscribeRequest
	{

		internal WmqiUnsubscribeRequestImpl() : base()
		{
		}

		internal WmqiUnsubscribeRequestImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(162, 3);
			Id = 0;
			jmo_.SetChoiceField(170, 0);
		}

		internal WmqiUnsubscribeRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				return 58;
			}
		}

		public int Id {
			get {
				return jmo_.GetIntField(60);
			}
			set {
				jmo_.SetIntField(60, value);
			}
		}

		public int SubscriptionMode {
			get {
				int result = 0;
				// Returns 0 unless choice 170 is 1; the setter writes field 61 and does not set
				// the choice itself.
				if (jmo_.GetChoiceField(170) == 1)
				{
					result = jmo_.GetIntField(61);
				}
				return result;
			}
			set {
				jmo_.SetIntField(61, value);
			}
		}

		public string DurableSubName {
			get { 
				string result = null;
				if (jmo_.GetChoiceField(170) == 1)
				{
					result = (string)jmo_.GetField(62);
				}
				return result;
			}
			set {
				jmo_.SetField(62, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiUnsubscribeRequestImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
