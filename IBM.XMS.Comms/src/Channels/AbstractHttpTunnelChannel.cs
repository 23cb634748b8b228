/*
 * Base for tunnel channels that sit on an HTTP channel: it pairs that channel with a new
 * HttpTunnel and registers the tunnel as a watcher on it. On disposal it drops the tunnel and
 * disposes the channel.
 */
using System.Threading;
using System.Threading;

using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	abstract internal class AbstractHttpTunnelChannel : AbstractChannel
	{
        private static readonly TraceComponent tc = Tr.Register(typeof(AbstractHttpTunnelChannel), "XmsComms", "IBM.XMS.NLS.CWSICMessages");

		protected volatile HttpTunnel tunnel;
		protected AbstractHttpChannel channel;

		protected AbstractHttpTunnelChannel(AbstractHttpChannel channel)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AbstractHttpTunnelChannel");

			this.channel = channel;
			this.tunnel = new HttpTunnel();

			channel.RegisterWatcher(tunnel);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "AbstractHttpTunnelChannel");
		}

		public override void Dispose()
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose");

			// Interlocked.Increment lets only the first call go on, so a second or concurrent
			// Dispose returns at once and the channel is disposed a single time.
			if (Interlocked.Increment(ref this.disposed_) != 1)
			{
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Dispose");
				return;
			}
			else
			{
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Client-side channel is disposing.");
			}

			this.tunnel = null;

			this.channel.Dispose();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Dispose");
		}
	}
}
