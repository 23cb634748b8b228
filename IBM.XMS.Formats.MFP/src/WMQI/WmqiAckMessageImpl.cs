/*
 * Maps an admin message onto typed properties over the inherited message object jmo_: AckPrefix is
 * the long at field 112, and the four cell strings sit at fields 113 to 116. New messages come
 * from the flag constructor; the WmqiMsgObject constructor adds no setup of its own.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiAckMessageImpl : WmqiAdminMessageImpl,
	IWmqiAckMessage
	{


		internal WmqiAckMessageImpl() : base()
		{
		}

		/// <summary>
		/// Selects 13 in choice field 149, then zeroes AckPrefix and sets all four cell strings to
		/// null.
		/// </summary>
		internal WmqiAckMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 13);
			AckPrefix = 0;
			SrcCellFrom = null;
			SrcCellTo = null;
			DstCellFrom = null;
			DstCellTo = null;
		}

		internal WmqiAckMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A constant 208, not derived from the lengths of the four strings.
				return 208;
			}
		}

		public long AckPrefix {
			get {
				return jmo_.GetLongField(112);
			}
			set {
				jmo_.SetLongField(112, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(113);
			}
			set {
				jmo_.SetField(113, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(114);
			}
			set {
				jmo_.SetField(114, value);
			}
		}

		public string DstCellFrom {
			get {
				return (string)jmo_.GetField(115);
			}
			set {
				jmo_.SetField(115, value);
			}
		}

		public string DstCellTo {
			get {
				return (string)jmo_.GetField(116);
			}
			set {
				jmo_.SetField(116, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiAckMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
