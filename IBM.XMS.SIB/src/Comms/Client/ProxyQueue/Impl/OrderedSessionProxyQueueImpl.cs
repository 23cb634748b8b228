namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
    using System;
    using System.Diagnostics;

    using IBM.XMS;
    using IBM.XMS.Core;
    using IBM.XMS.Util;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
    using IBM.XMS.SIB.JFAP;

    /// <summary> nonreadahead proxy queue for ordered consumers
    /// </summary>
    internal class OrderedSessionProxyQueueImpl : AsynchConsumerProxyQueueImpl
    {
        private static readonly TraceComponent tc = Tr.Register(
            typeof(OrderedSessionProxyQueueImpl),
            "XmsSibComms",
            "IBM.XMS.NLS.CWSICMessages");

        // @(#) clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ProxyQueue.Impl/OrderedSessionProxyQueueImpl.cs, netClient, nn200, nn200-L140304 1.3.1.1 
        static OrderedSessionProxyQueueImpl()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ProxyQueue.Impl/OrderedSessionProxyQueueImpl.cs, netClient, nn200, nn200-L140304 1.3.1.1" );
        }

        /// <summary>
        /// Create an OrderedSessionProxyQueue
        /// </summary>
        /// <param name="group">the parent ProxyQueueConversationGroup</param>
        /// <param name="id">the id used to identify this proxyqueue</param>
        /// <param name="conversation">the conversation to use to talk to the Sib</param>
        /// <param name="orderingContext">the ordering context to sequence receive method calls</param>
        public OrderedSessionProxyQueueImpl(
                                    ProxyQueueConversationGroupImpl group,
                                    short id,
                                    IConversation conversation,
                                    IOrderingContext orderingContext)
            : base(group, id, conversation)
        {
            // Unlike the non read-ahead queue, the type is not set here, so it keeps whatever the
            // base constructor assigned.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "<init>", new Object[] { group, "" + id, conversation, orderingContext });

            // Aquire a new queue, that has delivery events switched off
            queue_ = ObtainQueue(ProxyQueueType.Ordered, orderingContext, 0);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "<init>");
        } // OrderedSessionProxyQueueImpl

        /// <summary>
        /// Helper-based overload: the base receives a null conversation and all traffic goes
        /// through the conversation helper.
        /// </summary>
        public OrderedSessionProxyQueueImpl(
            ProxyQueueConversationGroupImpl group,
            short id,
            IConversationHelper convHelper,
            IOrderingContext orderingContext)
            : base(group, id, null)
        {
            // Set before obtaining the queue so the helper is in place once the ordered queue
            // exists.
            convHelper_ = convHelper;

            // Aquire a new queue, that has delivery events switched off
            queue_ = ObtainQueue(ProxyQueueType.Ordered, orderingContext, 0);
        } // OrderedSessionProxyQueueImpl
    } // public class OrderedSessionProxyQueueImpl
}
