/*
 * Keeps at most one proxy queue conversation group per conversation at a time, by mapping each
 * conversation to the group created on it. Create rejects null and already-mapped conversations,
 * builds a ProxyQueueConversationGroupImpl that holds a reference back to this factory, and
 * records it. GroupCloseNotification, called from the group's Close, drops the entry so that
 * conversation can be given a new group. Both methods lock on the factory instance, and the
 * abstract base exposes one shared instance through its static Instance property.
 */
namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
    using System;
    using System.Diagnostics;
    using System.Collections;

    using IBM.XMS;
    using IBM.XMS.Core;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
    using IBM.XMS.Util;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;

    /// <summary>A ProxyQueueConversationGroup managed by the ProxyQueueConversationGroupFactory.
    /// The group is created here, but responsibility is handed to the user.
    /// </summary>
    internal sealed class ProxyQueueConversationGroupFactoryImpl : ProxyQueueConversationGroupFactory
    {
        private static readonly TraceComponent tc = Tr.Register(
            typeof(ProxyQueueConversationGroupFactoryImpl),
            "XmsSibComms",
            "IBM.XMS.NLS.CWSICMessages");

        /// <summary>
        /// Keys are IConversation objects and values are the groups created on them, so lookups
        /// depend on the conversation's Equals and GetHashCode.
        /// </summary>
        private Hashtable convToGroupMap_;

        public ProxyQueueConversationGroupFactoryImpl()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            convToGroupMap_ = new Hashtable();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

        public override IProxyQueueConversationGroup Create(IConversation conversation)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Create()");

            try
            {
                if (conversation == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Create(): conversation = null.");

                    throw new ArgumentNullException("conversation");
                }

                // Holding the lock across the ContainsKey check and the Add makes them one step,
                // so two threads passing the same conversation cannot both get past the check.
                lock (this)
                {
                    if (convToGroupMap_.ContainsKey(conversation))
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Create(): conversation already contained in map.");

                        // A second Create on a conversation whose group has not yet reported its
                        // close fails here, with no message text.
                        throw new ArgumentException();
                    }

                    // create a new ProxyQueueConversationGroupImpl on that conversation
                    ProxyQueueConversationGroupImpl group = new ProxyQueueConversationGroupImpl(conversation, this);

                    // put the conversation in the map
                    convToGroupMap_.Add(conversation, group);

                    // return the group to the client
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Create(): Returning: " + group);
                    return group;
                }
            }
            finally
            {
                // Runs on both the return and the throw paths, so every traced entry gets a
                // matching exit.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Create()");
            }
        }

        /// <summary>
        /// Removal goes by the conversation key alone; the group argument is only null-checked and
        /// traced, so whichever group is mapped to that conversation is removed.
        /// </summary>
        internal void GroupCloseNotification(IConversation conversation, IProxyQueueConversationGroup group)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GroupCloseNotification()");

            if (conversation == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GroupCloseNotification(): conversation == null.");

                throw new ArgumentNullException("conversation");
            }

            if (group == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GroupCloseNotification(): group == null.");

                throw new ArgumentNullException("group");
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GroupCloseNotification(): conversation = " + conversation);
                Tr.Debug(tc, "GroupCloseNotification(): group = " + group);
            }

            // Takes the same lock as Create, so a removal cannot interleave with a check-and-add
            // for the same conversation.
            lock (this)
            {
                // remove the conversation from the map
                if (convToGroupMap_.ContainsKey(conversation))
                {
                    convToGroupMap_.Remove(conversation);
                }
                else
                {
                    // An unknown conversation, for example a second notification for the same one,
                    // is only traced and does not throw.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GroupCloseNotification(): Group unknown.");
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GroupCloseNotification()");
        }
    }
}
