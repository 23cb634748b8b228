/*
 * Wraps an admin message carrying one int, Version, kept at field 46 of the inherited message
 * object jmo_; GuessPayloadLength reports a fixed 4.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using System;
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiNotUnderstoodMessageImpl : WmqiAdminMessageImpl,
	IWmqiNotUnderstoodMessage
	{


		internal WmqiNotUnderstoodMessageImpl() : base()
		{
		}

		/// <summary>
		/// Selects 9 in choice field 149 and starts Version at 0; the WmqiMsgObject constructor
		/// below writes nothing.
		/// </summary>
		internal WmqiNotUnderstoodMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 9);
			Version = 0;
		}

		internal WmqiNotUnderstoodMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength 
		{
			get
			{
				return 4;
			}
		}

		public int Version {
			get {
				return jmo_.GetIntField(46);
			}
			set {
				jmo_.SetIntField(46, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiNotUnderstoodMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
