using System;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue
{
	/// <summary>
	/// This class represents the queue information that will be placed on a queue.  It also
	/// indicates the proxy queue for a given SMM.
	/// </summary>
	class QueueData
	{
		/// <summary>
		/// Holds one received message buffer plus the proxy queue it belongs to; fields are set
		/// only by the constructor.
		/// </summary>
		private IProxyQueue proxyQueue;

		private Boolean lastInBatch;

		private IByteBuffer data;

		public QueueData(
			IProxyQueue proxyQueue,
			Boolean lastInBatch,
			IByteBuffer data)
		{
			this.proxyQueue = proxyQueue;
			this.lastInBatch = lastInBatch;
			this.data = data;
		}

		public IByteBuffer Data
		{
			get { return data; }
		}

		public Boolean LastInBatch
		{
			get { return lastInBatch; }
		}

		public IProxyQueue ProxyQueue
		{
			get { return proxyQueue; }
		}
	}
}
