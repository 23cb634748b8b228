/*
 * Exposes an admin message as typed properties, each a direct read or write of one numbered field
 * on the inherited message object jmo_: two longs at fields 122 and 123, three bools at fields 124
 * to 126, and four cell strings at fields 127 to 130. Nothing is cached, so each get goes back to
 * jmo_. The flag constructor starts a new message; the WmqiMsgObject constructor adds no setup of
 * its own.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiNackMessageImpl : WmqiAdminMessageImpl,
	IWmqiNackMessage
	{


		internal WmqiNackMessageImpl() : base()
		{
		}

		internal WmqiNackMessageImpl(int flag) : base (flag)
		{
			// Selects 15 in choice field 149, then sets both longs to 0, the three flags to false
			// and the four strings to null.
			jmo_.SetChoiceField(149, 15);
			StartStamp = 0;
			EndStamp = 0;
			NackForce = false;
			IsCs = false;
			NackCuriousD = false;
			SrcCellFrom = null;
			SrcCellTo = null;
			DstCellFrom = null;
			DstCellTo = null;
		}

		internal WmqiNackMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// A fixed 219, independent of string contents.
				return 219;
			}
		}

		public long StartStamp {
			get {
				return jmo_.GetLongField(122);
			}
			set {
				jmo_.SetLongField(122, value);
			}
		}

		public long EndStamp {
			get {
				return jmo_.GetLongField(123);
			}
			set {
				jmo_.SetLongField(123, value);
			}
		}

		public bool NackForce {
			get {
				return jmo_.GetBooleanField(124);
			}
			set {
				jmo_.SetBooleanField(124, value);
			}
		}

		public bool IsCs {
			get {
				return jmo_.GetBooleanField(125);
			}
			set {
				jmo_.SetBooleanField(125, value);
			}
		}

		public bool NackCuriousD {
			get {
				return jmo_.GetBooleanField(126);
			}
			set {
				jmo_.SetBooleanField(126, value);
			}
		}

		public string SrcCellFrom {
			get {
				return (string)jmo_.GetField(127);
			}
			set {
				jmo_.SetField(127, value);
			}
		}

		public string SrcCellTo {
			get {
				return (string)jmo_.GetField(128);
			}
			set {
				jmo_.SetField(128, value);
			}
		}

		public string DstCellFrom {
			get {
				return (string)jmo_.GetField(129);
			}
			set {
				jmo_.SetField(129, value);
			}
		}

		public string DstCellTo {
			get {
				return (string)jmo_.GetField(130);
			}
			set {
				jmo_.SetField(130, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiNackMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
