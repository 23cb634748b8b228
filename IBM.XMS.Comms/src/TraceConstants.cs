using System;

namespace IBM.XMS.Comms
{
	/// <summary>
	/// Summary description for TraceConstants.
	/// </summary>
	internal struct TraceConstants
	{
		/// <summary>
		/// The trace proptery category.
		/// </summary>
		internal const String MSG_GROUP = "XmsComms";

		/// <summary>
		/// The name of the Property resource to be used.
		/// </summary>
		internal const String MSG_BUNDLE = "IBM.XMS.NLS.CWSICMessages";
	}
}
