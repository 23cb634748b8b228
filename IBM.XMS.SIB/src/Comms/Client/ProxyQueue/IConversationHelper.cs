/*
 * Only the setter of SessionId is declared and every method returns void. IQueue.DeliverBatch
 * takes a helper of this type along with a short id.
 */
namespace IBM.XMS.SIB.Comms.Client.ProxyQueue
{
    using IBM.XMS.Core;
    using IBM.XMS.SIB.JFAP;

    /// <summary>
    /// The flows a proxy queue sends to the messaging engine for its session.
    /// </summary>
    interface IConversationHelper
    {
        short SessionId { set; }

        void SendStart();
        void ExchangeStop();
        void CloseSession();
        void FlushConsumer();
        void ExchangeResetBrowse();
        void RequestMoreMessages(int receivedBytes, int requestedBytes);
        void RequestNextMessageBatch();
        /// <summary>
        /// Takes the same parameters, in the same order, as
        /// IAsynchConsumerProxyQueue.SetAsynchCallback.
        /// </summary>
        void SetAsynchConsumer(AsynchConsumeMessagesCallback consumer, int maxActiveMessages, long messageLockExpiry,
                               int maxBatchSize, IOrderingContext orderContext);
        void UnsetAsynchConsumer();
        void DeleteMessages(SIMessageHandle[] msgHandles, int tranId, MessagePriority priority);
        void UnlockSet(SIMessageHandle[] msgHandles);
        void UnlockAll();
    }
}
