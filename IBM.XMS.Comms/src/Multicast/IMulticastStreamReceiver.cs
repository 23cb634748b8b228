/*
 * Lets stream listeners be registered and removed per multicast topic and source address, with
 * IPv6 and QoP flags. It also joins and leaves multicast groups named by address strings and can
 * be closed.
 */
using System.Net;

namespace IBM.XMS.Comms.Multicast
{
	/// <summary>
	/// Summary description for IMulticastStreamReceiver.
	/// </summary>
	public interface IMulticastStreamReceiver
	{
		bool RegisterTopic( MulticastTopic multicastTopic, IPAddress sourceAddress, IMulticastStreamReceiveListener mmr, bool isIPv6, bool hasQop );

		bool DeregisterTopic( IMulticastStreamReceiveListener mmr, IPAddress sourceAddress, MulticastTopic multicastTopic, bool isIPv6 );

		void Close();

		bool JoinMulticastGroup( string groupAddress );

		void LeaveMulticastGroup( string groupAddress );
	}
}
