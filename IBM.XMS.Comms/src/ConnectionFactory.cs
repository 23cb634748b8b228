/*
 * Wraps a non-null channel in a new Connection; a null channel throws ArgumentNullException.
 */
using System;

namespace IBM.XMS.Comms
{
	public class ConnectionFactory
	{
		public static IConnection
		NewConnection(IChannel channel)
		{
			if (channel == null)
				throw new ArgumentNullException("channel == null");

			return new Connection(channel);
		}
	}
}
