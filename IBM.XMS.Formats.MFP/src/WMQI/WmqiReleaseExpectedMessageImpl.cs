/*
 * Exposes one kind of admin message as typed properties over the inherited message object jmo_: a
 * long Stamp at field 141 and two cell strings at fields 142 and 143. The flag constructor builds
 * a new message, and the WmqiMsgObject constructor wraps an existing one unchanged.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiReleaseExpectedMessageImpl : WmqiAdminMessageImpl,
	IWmqiReleaseExpectedMessage
	{


		internal WmqiReleaseExpectedMessageImpl() : base()
		{
		}

		internal WmqiReleaseExpectedMessageImpl(int flag) : base (flag)
		{
			// Selects 18 in choice field 149, then sets Stamp to 0 and both strings to null.
			jmo_.SetChoiceField(149, 18);
			Stamp = 0;
			SrcCellFrom = null;
			SrcCellTo = null;
		}

		internal WmqiReleaseExpectedMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A fixed 108, whatever the string lengths.
				return 108;
			}
		}

		public long Stamp {
			get {
				return jmo_.GetLongField(141);
			}
			set {
				jmo_.SetLongField(141, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(142);
			}
			set {
				jmo_.SetField(142, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(143);
			}
			set {
				jmo_.SetField(143, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiReleaseExpectedMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
