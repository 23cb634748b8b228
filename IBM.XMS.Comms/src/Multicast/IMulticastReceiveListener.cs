/*
 * Callback interface through which a multicast receiver hands over messages as byte buffers and
 * reports closing with an exception.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast
{
	/// <summary>
	/// Summary description for IMulticastReceiveListener.
	/// </summary>
	public interface IMulticastReceiveListener
	{
		void OnMessage ( IByteBuffer message, IMulticastReceiver multicastReceiver );
		void Closed( IMulticastReceiver multicastReceiver, Exception exception );
	}
}
