/*
 * Gives typed access to an admin message carrying two ints, Code at field 40 and Version at field
 * 41, both read and written straight through the inherited message object jmo_.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using System;
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiConnFailMessageImpl : WmqiAdminMessageImpl,
	IWmqiConnFailMessage
	{


		internal WmqiConnFailMessageImpl() : base()
		{
		}

		/// <summary>
		/// Selects 6 in choice field 149 and starts both ints at 0.
		/// </summary>
		internal WmqiConnFailMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 6);
			Code = 0;
			Version = 0;
		}

		internal WmqiConnFailMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength 
		{
			get
			{
				// A constant 8, not computed from the fields.
				return 8;
			}
		}

		public int Code {
			get {
				return jmo_.GetIntField(40);
			}
			set {
				jmo_.SetIntField(40, value);
			}
		}

		public int Version {
			get {
				return jmo_.GetIntField(41);
			}
			set {
				jmo_.SetIntField(41, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiConnFailMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
