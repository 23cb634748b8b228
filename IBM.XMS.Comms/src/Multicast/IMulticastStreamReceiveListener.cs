using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast
{
	/// <summary>
	/// Summary description for IMulticastStreamReceiveListener.
	/// </summary>
	public interface IMulticastStreamReceiveListener
	{
		/// <summary>
		/// Called with the topic so a listener registered for several topics can route messages.
		/// </summary>
		void OnMessage(string topic, IByteBuffer message);
		void Closed( IMulticastReceiver multicastReceiver );
	}
}
