namespace IBM.XMS.SIB.Comms.Client.ProxyQueue
{
    using IBM.XMS.Core;
    using IBM.XMS.Comms.Multicast;

    /// <summary>
    /// The proxy queues of one conversation: creates them with ids unique on the conversation and
    /// finds the one a pushed message is for.
    /// </summary>
    interface IProxyQueueConversationGroup
    {
        IBrowserProxyQueue CreateBrowserProxyQueue();
        IAsynchConsumerProxyQueue CreateAsynchConsumerProxyQueue(IOrderingContext oc);
        IAsynchConsumerProxyQueue CreateAsynchConsumerProxyQueue(short id, short seqNumber, IOrderingContext oc);
        IAsynchConsumerProxyQueue CreateReadAheadProxyQueue(Reliability unrecoverableReliability);
        IAsynchConsumerProxyQueue ConvertMulticastProxyQueue(IAsynchConsumerProxyQueue queue, IMulticastReceiver multicastReceiver);
        IProxyQueue Find(short proxyQueueId);
        void Bury(IProxyQueue queue);
        void CloseNotification();
        void Close();
    }
}
