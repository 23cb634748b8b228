using IBM.XMS;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Creates empty messages of the given connection type; implemented by MsgFactory.
	/// </summary>
	internal interface IMessageFactory
	{
		IBytesMessage CreateBytesMessage(ConnectionType connType);

		IMapMessage CreateMapMessage(ConnectionType connType);

		IStreamMessage CreateStreamMessage(ConnectionType connType);

		ITextMessage CreateTextMessage(ConnectionType connType);
	}
}
