namespace IBM.XMS.SIB.Comms.Client.ProxyQueue
{
    using IBM.XMS;
    using IBM.XMS.Core;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
    using IBM.XMS.Comms.Multicast;

    /// <summary> Creates the proxy queue conversation group for a conversation.</summary>
    internal abstract class ProxyQueueConversationGroupFactory
    {
        /// <summary> Construct a new proxy queue conversation group</summary>
        /// <param name="conversation">the conversation on which we communicate with the SIB</param>
        public abstract IProxyQueueConversationGroup Create(IConversation conversation);

        /// <summary>
        /// Single shared factory created when the type is initialised; every conversation's group
        /// comes from this instance.
        /// </summary>
        private static ProxyQueueConversationGroupFactory instance_ = new ProxyQueueConversationGroupFactoryImpl();

        /// <summary>
        /// Callers reach the factory only through this property, so all groups are tracked in one
        /// map.
        /// </summary>
        public static ProxyQueueConversationGroupFactory Instance
        {
            get { return instance_; }
        }
    }
}
