/*
 * Maps an admin message onto typed properties over the inherited message object jmo_: four longs
 * at fields 131 to 134, a bool at field 135, and two cell strings at fields 136 and 137. The
 * properties are declared out of field order, with StartStamp and EndStamp at fields 133 and 134
 * coming before LPrefix and FinalPrefix at fields 131 and 132.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiSilenceMessageImpl : WmqiAdminMessageImpl,
	IWmqiSilenceMessage
	{


		internal WmqiSilenceMessageImpl() : base()
		{
		}

		internal WmqiSilenceMessageImpl(int flag) : base (flag)
		{
			// Selects 16 in choice field 149, then zeroes the four longs, sets SilenceForce to
			// false and sets both strings to null.
			jmo_.SetChoiceField(149, 16);
			LPrefix = 0;
			FinalPrefix = 0;
			StartStamp = 0;
			EndStamp = 0;
			SilenceForce = false;
			SrcCellFrom = null;
			SrcCellTo = null;
		}

		internal WmqiSilenceMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A constant 8, not derived from the fields.
				return 8;
			}
		}

		public long StartStamp {
			get {
				return jmo_.GetLongField(133);
			}
			set {
				jmo_.SetLongField(133, value);
			}
		}

		public long EndStamp {
			get {
				return jmo_.GetLongField(134);
			}
			set {
				jmo_.SetLongField(134, value);
			}
		}

		public long LPrefix {
			get {
				return jmo_.GetLongField(131);
			}
			set {
				jmo_.SetLongField(131, value);
			}
		}

		public long FinalPrefix {
			get {
				return jmo_.GetLongField(132);
			}
			set {
				jmo_.SetLongField(132, value);
			}
		}

		public bool SilenceForce {
			get {
				return jmo_.GetBooleanField(135);
			}
			set {
				jmo_.SetBooleanField(135, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(136);
			}
			set {
				jmo_.SetField(136, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(137);
			}
			set {
				jmo_.SetField(137, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSilenceMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
