/*
 * Declares what a consumer session's proxy queue adds to IProxyQueue: receiving one message with
 * or without a wait, switching to delivery through an asynchronous callback, and being told as the
 * session starts, stops and closes. Only the setter of ConsumerSession is declared, so the session
 * is handed to the queue and cannot be read back through this interface.
 */
namespace IBM.XMS.SIB.Comms.Client.ProxyQueue
{
    using System;
    using System.Threading;
    using IBM.XMS.Core;
    using IBM.XMS.Formats.MFP;

    /// <summary>
    /// The proxy queue of a consumer session: holds the pushed messages and delivers them to a
    /// synchronous receive or to an asynchronous consumer callback.
    /// </summary>
    interface IAsynchConsumerProxyQueue : IProxyQueue
    {
        ConsumerSessionProxy ConsumerSession { set; }
        short CurrentMessageBatchSequenceNumber { get; }
        AsynchConsumeMessagesCallback AsynchConsumerCallback { get; }
        Thread AsynchConsumerThread { get; set; }
        object LMEOperationMonitor { get; }
        bool DidUserStopInsideAsynchCallback { get; }
        bool DidUserCloseInsideAsynchCallback { get; }

        IJsMessage ReceiveNoWait(ISITransaction transaction);
        IJsMessage ReceiveWithWait(long timeout, ISITransaction transaction);
        void SetAsynchCallback(AsynchConsumeMessagesCallback callback, int maxActiveMessages, long messageLockExpiry,
                               int maxBatchSize, IOrderingContext orderContext);
        void DeliverMessages();
        void DeliverException(Exception exception);
        void UnlockAll();
        void Nudge();

        void Start();
        void Stopping();
        void Stopped();
        void Closing();
        void Closed();

        /// <summary>
        /// These three are for calls made inside the asynchronous callback; the two DidUser
        /// properties above are the read-only flags that go with the stop and close forms.
        /// </summary>
        void StartInsideAsynchConsumerNotification();
        void StopInsideAsynchConsumerNotification();
        void CloseInsideAsynchConsumerNotification();
    }
}
