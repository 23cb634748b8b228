/*
 * Server-side tunnel channel that passes Send and Receive to the inbound HTTP channel, first
 * copying the tunnel's retry interval to it. After each call it checks whether the tunnel has
 * closed: Receive then disposes, and Send restarts.
 */
using System;


namespace IBM.XMS.Comms.Channels
{
	internal class InboundHttpTunnelChannel : AbstractHttpTunnelChannel
	{
		const int MAXINT = 3200;
		const String CONTENT_LENGTH = "Content-Length";
		const String EXPECT = "Expect";
		public InboundHttpTunnelChannel(InboundHttpChannel channel) 
			: base(channel)
		{
		}
		
		private delegate void ListenDelegate();

		public override int Receive(byte[] buffer, 
									   int offset, int count)
		{
			int returnValue = 0;

			try
			{
				channel.RetryInterval = tunnel.RetryInterval;
				returnValue = channel.Receive(buffer, offset, count);

			}
			catch(ObjectDisposedException ode)
			{
				Restart();
				throw ode;
			}
			catch(Exception e)
			{
                throw e;
			}

			if (tunnel.Closed)
				Dispose();

			return returnValue;
		}

		public override int Send(byte[] buffer, 
									int offset, int count)
		{
			int returnValue = 0;

			try 
			{
				channel.RetryInterval = tunnel.RetryInterval;
				returnValue = channel.Send(buffer, offset, count);

                // increment the correct sequence number
                if (returnValue > -1)
                {
                    tunnel.IncrementClientSequenceNumber();
                }
			}
			catch (ObjectDisposedException ode)
			{
				Dispose();
				throw ode;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				if (tunnel.Closed)
					Restart();
			}

			return returnValue;
		}


		/// <summary>
		/// Clears the tunnel's closed flag under the tunnel's lock and restarts the inner channel;
		/// any failure, including this channel already being disposed, ends in Dispose instead of
		/// an exception.
		/// </summary>
		public override void Restart()
		{
			try
			{
				this.ThrowIfDisposed();

				lock(this.tunnel)
				{
					if (tunnel.Closed)
						tunnel.Closed = false;
				} // lock

				this.channel.Restart();
			}
			catch (Exception)
			{
				Dispose();
			}

		}
	}


}
