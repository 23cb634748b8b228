using System;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// What an asynchronous consumer's callback is handed: exactly one message, the one the
    /// session dispatcher took off its queue. Broker messages are never locked, so unlocking and
    /// deleting have nothing to do; once the message has been read the enumeration is empty.
    /// </summary>
    internal class LockedMessageEnumeration : ILockedMessageEnumeration
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(LockedMessageEnumeration),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");

        private ConsumerSession consumerSession;
        private RTTMessage message;
        private bool seen;

        internal LockedMessageEnumeration(ConsumerSession consumerSession, RTTMessage message)
        {
            this.consumerSession = consumerSession;
            this.message = message;
        }

        public ISIBusMessage NextLocked()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NextLocked");

            ISIBusMessage next = seen ? null : message.wmqiMessage;
            seen = true;

            if (tc.EntryEnabled) Tr.Exit(tc, "NextLocked", next);
            return next;
        }

        public void UnlockCurrent()
        {
        }

        public void DeleteCurrent(ISITransaction transaction)
        {
        }

        public void DeleteSeen(ISITransaction transaction)
        {
        }

        public void ResetCursor()
        {
            seen = false;
        }

        public IConsumerSession ConsumerSession
        {
            get { return consumerSession; }
        }

        public int RemainingMessageCount
        {
            get { return seen ? 0 : 1; }
        }

        public bool HasNext
        {
            get { return !seen; }
        }
    }
}
