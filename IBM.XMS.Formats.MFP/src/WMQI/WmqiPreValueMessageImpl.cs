/*
 * Gives typed access to an admin message: four longs at fields 106 to 109 and two cell strings at
 * fields 110 and 111 of the inherited message object jmo_. Each property reads or writes its field
 * directly, with no caching and no checks.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiPreValueMessageImpl : WmqiAdminMessageImpl,
	IWmqiPreValueMessage
	{


		internal WmqiPreValueMessageImpl() : base()
		{
		}

		internal WmqiPreValueMessageImpl(int flag) : base (flag)
		{
			// Selects 12 in choice field 149, then zeroes the four longs and sets both strings to
			// null.
			jmo_.SetChoiceField(149, 12);
			LPrefix = 0;
			FinalPrefix = 0;
			StartStamp = 0;
			EndStamp = 0;
			SrcCellFrom = null;
			SrcCellTo = null;
		}

		internal WmqiPreValueMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A fixed estimate of 132, not derived from the strings.
				return 132;
			}
		}

		public long LPrefix {
			get {
				return jmo_.GetLongField(106);
			}
			set {
				jmo_.SetLongField(106, value);
			}
		}

		public long FinalPrefix {
			get {
				return jmo_.GetLongField(107);
			}
			set {
				jmo_.SetLongField(107, value);
			}
		}

		public long StartStamp {
			get {
				return jmo_.GetLongField(108);
			}
			set {
				jmo_.SetLongField(108, value);
			}
		}

		public long EndStamp {
			get {
				return jmo_.GetLongField(109);
			}
			set {
				jmo_.SetLongField(109, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(110);
			}
			set {
				jmo_.SetField(110, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(111);
			}
			set {
				jmo_.SetField(111, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiPreValueMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
