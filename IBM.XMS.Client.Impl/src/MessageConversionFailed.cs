using System;

using IBM.XMS;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Exception for an inbound provider message that could not be converted into an XMS message
	/// (XmsEnumImpl).
	/// </summary>
	[Serializable()]
	public class MessageConversionFailed : XMSException
	{

		public MessageConversionFailed(String reason, String errorCode)
			: base(reason, errorCode)
		{
		}

		public MessageConversionFailed(String reason)
			: base(reason)
		{
		}

	} // end of class MessageConversionFailed
}// end of namespace IBM.XMS.Client.Impl
