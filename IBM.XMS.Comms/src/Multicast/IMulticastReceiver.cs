/*
 * Lets listeners be registered with and removed from a multicast receiver, which can then be
 * closed.
 */
namespace IBM.XMS.Comms.Multicast
{
	/// <summary>
	/// Summary description for IMulticastReceiver.
	/// </summary>
	public interface IMulticastReceiver
	{
		void RegisterListener( IMulticastReceiveListener multicastReceiveListener );
		void DeregisterListener( IMulticastReceiveListener multicastReceiveListener );
		void Close();
	}
}
