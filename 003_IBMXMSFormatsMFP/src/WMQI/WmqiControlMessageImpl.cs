namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	/// <summary>
	/// Base class for subscribe and unsubscribe requests and replies. Choice 162 selects the
	/// subtype.
	/// </summary>
	internal class WmqiControlMessageImpl : WmqiMessageImpl,
		IWmqiControlMessage
	{

		internal WmqiControlMessageImpl() : base()
		{
		}

		internal WmqiControlMessageImpl(int flag) : base (flag)
		{
			// Value 10 of choice 149 marks a control message. Subtype 162 and the optional track
			// field 161 both start at 0.
			jmo_.SetChoiceField(149, 10);
			jmo_.SetChoiceField(162, 0);
			jmo_.SetChoiceField(161, 0);
		}

		internal WmqiControlMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		public override int ApproximateLength
		{
			get
			{
				// The total estimate is the base length plus a payload guess that each subclass
				// overrides.
				int result = base.ApproximateLength;
				result += GuessPayloadLength;
				return result;
			}
		}

		protected virtual int GuessPayloadLength 
		{
			get
			{
				return 4;
			}
		}

		public int Track {
			get {
				int result = 0;
				// Track is optional, and the getter returns 0 unless choice 161 is 1.
				if (jmo_.GetChoiceField(161) == 1)
				{
					result = jmo_.GetIntField(47);
				}
				return result;
			}
			set {
				jmo_.SetIntField(47, value);
			}
		}

		public override MessageType JsMessageType {
			get {
				// Set the messageType specfied in the control message
				return MessageType.WMQIControl;
			}
			// The setter is a deliberate no-op, so the type always reads as WMQIControl.
			set {
				// Ignore any attempts to change the type - it has already been 
				// set when the message was constructed 
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiControlMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
