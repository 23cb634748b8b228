/*
 * Wraps an admin message whose three ints at fields 35 to 37 are read unconditionally, while the
 * two strings at fields 38 and 39 are read only when choice field 159 holds 1. Getters and setters
 * go straight to the inherited message object jmo_, and nothing is cached here.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiConnGrantMessageImpl : WmqiAdminMessageImpl,
	IWmqiConnGrantMessage
	{

		internal WmqiConnGrantMessageImpl() : base()
		{
		}

		/// <summary>
		/// Selects 5 in choice field 149, zeroes the three ints and writes null to both strings;
		/// choice field 159 is not set here.
		/// </summary>
		internal WmqiConnGrantMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 5);
			Server = 0;
			Connection = 0;
			Client = 0;
			ClientId = null;
			PublisherId = null;
		}

		internal WmqiConnGrantMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength 
		{
			get
			{
				return 112;
			}
		}

		public int Server {
			get {
				return jmo_.GetIntField(35);
			}
			set {
				jmo_.SetIntField(35, value);
			}
		}

		public int Connection {
			get { 
				return jmo_.GetIntField(36);
			}
			set {
				jmo_.SetIntField(36, value);
			}
		}

		public int Client {
			get { 
				return jmo_.GetIntField(37);
			}
			set {
				jmo_.SetIntField(37, value);
			}
		}

		public string ClientId {
			get {
				string result = null;
				// Returns null unless choice field 159 holds 1; the setter writes field 38 and
				// does not itself set choice 159.
				if (jmo_.GetChoiceField(159) == 1)
				{
					result = (string)jmo_.GetField(38);
				}
				return result;
			}
			set {
				jmo_.SetField(38, value);
			}
		}

		public string PublisherId {
			get {
				string result = null;
				// Applies the same guard on choice 159 as ClientId, for field 39.
				if (jmo_.GetChoiceField(159) == 1)
				{
					result = (string)jmo_.GetField(39);
				}
				return result;
			}
			set {
				jmo_.SetField(39, value);
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiConnGrantMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
