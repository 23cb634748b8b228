/*
 * Exposes one kind of admin message as typed properties, each reading or writing one numbered
 * field of the inherited message object jmo_: a long at field 138 and strings at fields 139 and
 * 140. The flag constructor builds a new message, and the WmqiMsgObject constructor wraps an
 * existing one.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiAckExpectedMessageImpl : WmqiAdminMessageImpl,
	IWmqiAckExpectedMessage
	{


		internal WmqiAckExpectedMessageImpl() : base()
		{
		}

		/// <summary>
		/// Selects 17 in choice field 149 before writing the defaults, then sets Stamp to 0 and
		/// both cell strings to null.
		/// </summary>
		internal WmqiAckExpectedMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 17);
			Stamp = 0;
			SrcCellFrom = null;
			SrcCellTo = null;
		}

		internal WmqiAckExpectedMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A fixed estimate of 108, whatever the strings hold.
				return 108;
			}
		}

		public long Stamp {
			get {
				return jmo_.GetLongField(138);
			}
			set {
				jmo_.SetLongField(138, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(139);
			}
			set {
				jmo_.SetField(139, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(140);
			}
			set {
				jmo_.SetField(140, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiAckExpectedMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
