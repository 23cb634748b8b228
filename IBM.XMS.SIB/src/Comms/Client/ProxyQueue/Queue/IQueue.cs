using System;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue
{
	/// <summary>
	/// The message store behind a proxy queue (BaseQueue and its subclasses).
	/// </summary>
	interface IQueue
	{
		void Put(QueueData queueData, short msgBatch);
		void DeliverBatch(int batchSize, short id, IConversationHelper convHelper);
		IJsMessage Get(short id);
		bool IsEmpty(short sessionId);
		void Purge(short sessionId);
		Object ConcurrentAccessLock { get; }
	}
}
