/*
 * Exposes a control message with a subject string at field 48 and a query string at field 49, plus
 * two optional groups gated by choice fields. Choice 163 guards the subscription mode and durable
 * name at fields 50 and 51, and choice 164 guards the two multicast flags at fields 52 and 53.
 * Getters return 0, null or false unless their choice holds 1.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiSubscribeRequestImpl : WmqiControlMessageImpl,
	IWmqiSubscribeRequest
	{


		internal WmqiSubscribeRequestImpl() : base()
		{
		}

		internal WmqiSubscribeRequestImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(162, 1);
			Subject = null;
			Query = null;
			jmo_.SetChoiceField(163, 0);
			jmo_.SetChoiceField(164, 0);
		}

		internal WmqiSubscribeRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				return 104;
			}
		}

		public string Subject {
			get {
				return (string)jmo_.GetField(48);
			}
			set {
				jmo_.SetField(48, value);
			}
		}

		public string Query {
			get {
				return (string)jmo_.GetField(49);
			}
			set {
				// A null value is stored as an empty string, so after the constructor's Query =
				// null the getter returns "".
				jmo_.SetField(49, value == null ? "" : value);
			}
		}

		public int SubscriptionMode {
			get {
				int result = 0;
				if (jmo_.GetChoiceField(163) == 1)
				{
					result = jmo_.GetIntField(50);
				}
				return result;
			}
			set {
				jmo_.SetIntField(50, value);
			}
		}

		public string DurableSubName {
			get {
				string result = null;
				if (jmo_.GetChoiceField(163) == 1)
				{
					result = (string)jmo_.GetField(51);
				}
				return result;
			}
			set {
				jmo_.SetField(51, value);
			}
		}

		public bool MulticastEnabled {
			get {
				bool result = false;
				if (jmo_.GetChoiceField(164) == 1)
				{
					result = jmo_.GetBooleanField(52);
				}
				return result;
			}
			set {
				// Setting false turns off the whole branch by setting choice 164 to 0, so
				// ReliableMulticast then also reads false; setting true writes field 52 instead.
				if (value == false) 
					jmo_.SetChoiceField(164, 0);
				else
					jmo_.SetBooleanField(52, value);
			}
		}

		public bool ReliableMulticast {
			get {
				bool result = false;
				if (jmo_.GetChoiceField(164) == 1)
				{
					result = jmo_.GetBooleanField(53);
				}
				return result;
			}
			set {
				// The setter writes field 53 without setting choice 164, unlike the false case of
				// MulticastEnabled.
				jmo_.SetBooleanField(53, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSubscribeRequestImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
