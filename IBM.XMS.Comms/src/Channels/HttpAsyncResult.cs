using System;
using System.Threading;

using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
    /// <summary>
    /// Completion handle for an HTTP channel transfer: Set marks it complete, runs the callback,
    /// then signals the event that waiters block on.
    /// </summary>
    internal class HttpAsyncResult : IAsyncResult
    {
        #region Attributes
        // internal object state, which we store here
        // and return when calling AsyncState
        private Object state = null;
        // flag to determine if an operation has completed asynchronously or synchronously.
        private Boolean completedSynchronously = false;
        // flag to determine if the operation has been completed
        private Boolean isCompleted = false;
        // Callback to be called when the operation completes
        private AsyncCallback callback = null;
        // associated async used when calling delegate operations
        private IAsyncResult delegateAsyncResult = null;
        // buffer where we stored the sent data
        private IByteBuffer sendBuffer = null;
        // buffer where we stored the data to be received
        private IByteBuffer receiveBuffer = null;
        // ManualResetEvent to notify clients of the completion of an asynchronous operation
        private ManualResetEvent resetEvent = new ManualResetEvent(false);
        #endregion

        #region Constructors
        // Constructor 1
        internal HttpAsyncResult(AsyncCallback callback, Object state)
        {
            this.callback = callback;
            this.state = state;
        }
        #endregion

        #region Properties
        // property to manage the send buffer
        internal IByteBuffer SendBuffer
        {
            get { return sendBuffer; }
            set { sendBuffer = value; }
        }
        // property to manage the receive buffer
        internal IByteBuffer ReceiveBuffer
        {
            get { return receiveBuffer; }
            set { receiveBuffer = value; }
        }
        #endregion

        #region Implements IAsyncResult interface
        // Returns the AsyncState
        public Object AsyncState
        {
            get { return state; }
        }
        // Returns the AsyncWaitHandle
        public WaitHandle AsyncWaitHandle
        {
            // The handle stays signalled once Set is called, so every waiter wakes, including
            // later ones.
            get { return resetEvent; }
        }
        // Returns completedSynchronously
        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }
        // Returns isCompleted
        public bool IsCompleted
        {
            get { return isCompleted; }
        }
        // Returns/Sets the DelegateAsyncResult
        public IAsyncResult DelegateAsyncResult
        {
            get { return delegateAsyncResult; }
            set { delegateAsyncResult = value; }
        }
        // Wait until send operation completes
        public bool WaitOne()
        {
            // Blocks with no timeout; when no Set follows, this never returns.
            return resetEvent.WaitOne();
        }
        // set the result of the asynchronous operation
        public bool Set()
        {
            // IsCompleted becomes true before the callback runs, so a callback that reads it sees
            // the operation as complete.
            isCompleted = true;
            // if there is a registered callback, invoke it
            if (callback != null)
            {
                // The callback runs synchronously on the thread calling Set, before the event is
                // signalled, so anything it throws leaves waiters blocked.
                callback(this);
            }
            // and signal the ResetEvent
            return resetEvent.Set();
        }
        #endregion
    }
}
