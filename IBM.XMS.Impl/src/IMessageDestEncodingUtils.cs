using System;

using IBM.XMS;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Converts destinations to and from the byte form carried in a message (JMSDestination,
	/// JMSReplyTo); one instance per connection type, from MsgDestEncodingUtils.GetInstance.
	/// </summary>
	internal interface IMessageDestEncodingUtils
	{
		Byte[] GetMessageRepresentationFromDest(IDestination dest, bool fullEncode);

		IDestination GetDestinationFromMsgRepresentation(Byte[] msgForm);

		/// <summary>
		/// The default value of a destination property, given by its long name; null if it has none.
		/// </summary>
		Object GetDefaultPropertyValue(String longPropertyName);
	}
}
