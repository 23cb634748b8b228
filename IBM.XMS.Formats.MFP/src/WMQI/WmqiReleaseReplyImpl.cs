/*
 * Maps an admin message onto typed properties over the inherited message object jmo_:
 * ReleasePrefix is the long at field 117, and four cell strings sit at fields 118 to 121. New
 * messages come from the flag constructor; the WmqiMsgObject constructor adds no setup of its own.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiReleaseReplyImpl : WmqiAdminMessageImpl,
	IWmqiReleaseReply
	{


		internal WmqiReleaseReplyImpl() : base()
		{
		}

		internal WmqiReleaseReplyImpl(int flag) : base (flag)
		{
			// Selects 14 in choice field 149, then zeroes ReleasePrefix and sets all four cell
			// strings to null.
			jmo_.SetChoiceField(149, 14);
			ReleasePrefix = 0;
			SrcCellFrom = null;
			SrcCellTo = null;
			DstCellFrom = null;
			DstCellTo = null;
		}

		internal WmqiReleaseReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A constant 208, not derived from the string contents.
				return 208;
			}
		}

		public long ReleasePrefix {
			get {
				return jmo_.GetLongField(117);
			}
			set {
				jmo_.SetLongField(117, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(118);
			}
			set {
				jmo_.SetField(118, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(119);
			}
			set {
				jmo_.SetField(119, value);
			}
		}

		public string DstCellFrom {
			get {
				return (string)jmo_.GetField(120);
			}
			set {
				jmo_.SetField(120, value);
			}
		}

		public string DstCellTo {
			get {
				return (string)jmo_.GetField(121);
			}
			set {
				jmo_.SetField(121, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiReleaseReplyImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
