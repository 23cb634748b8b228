namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
    using System;
    using System.Diagnostics;

    using IBM.XMS;
    using IBM.XMS.Core;
    using IBM.XMS.Util;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
    using IBM.XMS.SIB.JFAP;

    /// <summary> non readahead proxy queue to represent a queue that can either
    /// be filled on request of the client, or by the
    /// server based on thread.RunProxyQBlocks.</summary>
    internal class NonReadAheadSessionProxyQueueImpl
        : AsynchConsumerProxyQueueImpl
    {
        /// <summary>
        /// Trace registration for this class; every Entry, Exit and Debug call below is guarded by
        /// its flags so nothing is formatted when tracing is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(
            typeof(NonReadAheadSessionProxyQueueImpl),
            "XmsSibComms",
            "IBM.XMS.NLS.CWSICMessages");

        // @(#) clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ProxyQueue.Impl/NonReadAheadSessionProxyQueueImpl.cs, netClient, nn200, nn200-L140304 1.3.1.1 
        static NonReadAheadSessionProxyQueueImpl()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ProxyQueue.Impl/NonReadAheadSessionProxyQueueImpl.cs, netClient, nn200, nn200-L140304 1.3.1.1" );
        }

        /// <summary>
        /// Create a new NonReadAheadSessionProxyQueueImpl
        /// </summary>
        /// <param name="group">the ProxyQueueConversationGroup this proxyqueue belongs to</param>
        /// <param name="id">the id of this proxyqueue</param>
        /// <param name="conversation">the conversation we're using to communicate with the server</param>
        public NonReadAheadSessionProxyQueueImpl(
           ProxyQueueConversationGroupImpl group,
           short id,
           IConversation conversation)
            : base(group, id, conversation)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "<init>", new Object[] { group, "" + id, conversation });

            // The base constructor runs first, so the type is set here and overrides whatever the
            // base assigned before the queue is obtained.
            type_ = ProxyQueueType.Asynch;

            // Aquire a new queue
            queue_ = ObtainQueue(ProxyQueueType.Asynch, null, 0);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "<init>");
        }

        /// <summary> Create a new non readahead consumer proxy queue</summary>
        /// <param name="group">the ProxyQueueConversationGroup this proxyqueue belongs to</param>
        /// <param name="id">the id of this proxyqueue</param>
        /// <param name="convHelper">the conversation helper to use to send messages to the server</param>
        public NonReadAheadSessionProxyQueueImpl(
            ProxyQueueConversationGroupImpl group,
            short id,
            IConversationHelper convHelper)
            : base(group, id, null)
        {
            // This overload passes a null conversation to the base; messages go through the
            // supplied helper instead, so it must be set before the queue is used.
            type_ = ProxyQueueType.Asynch;
            // Stored after the base constructor has run, so nothing in the base constructor can
            // see this helper.
            convHelper_ = convHelper;

            // Aquire a new queue
            queue_ = ObtainQueue(ProxyQueueType.Asynch, null, 0);
        }
    }
}
