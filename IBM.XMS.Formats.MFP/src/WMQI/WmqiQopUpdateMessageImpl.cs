/*
 * Exposes an admin message with a byte code at field 44 and a string at field 45 of the inherited
 * message object jmo_. The flag constructor selects 8 in choice field 149 and starts these fields
 * at 0 and null.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiQopUpdateMessageImpl : WmqiAdminMessageImpl,
	IWmqiQopUpdateMessage
	{


		internal WmqiQopUpdateMessageImpl() : base()
		{
		}

		internal WmqiQopUpdateMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 8);
			QopCode = 0;
			Subject = null;
		}

		internal WmqiQopUpdateMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength 
		{
			get
			{
				return 61;
			}
		}

		public byte QopCode {
			get {
				// The getter unboxes field 44 as a byte, so the field must hold a boxed byte; the
				// setter always stores one.
				return (byte)jmo_.GetField(44);
			}
			set {
				jmo_.SetField(44, value);
			}
		}

		public string Subject {
			get {
				return (string)jmo_.GetField(45);
			}
			set {
				jmo_.SetField(45, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiQopUpdateMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
