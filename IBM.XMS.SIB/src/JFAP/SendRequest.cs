/*
 * Represents one send made of one or more packets; it serves as a pooled object and as the
 * enumerator source that SendQueue drains. Reset configures the SendRequestBuilder and records how
 * many packets the builder will produce. Each SendPacket then sends with this object as its I/O
 * state and the shared static completion handler. Completions are totalled under lock(this). When
 * the count reaches the number of packets needed, the handler set through RequestCompleteHandler
 * receives the byte total, the first exception seen and the request.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Comms;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
    internal class SendRequest : IEnumerable, IPoolManagerHelper
    {
        private readonly TraceComponent tc = Tr.Register(typeof(SendRequest), "XmsSibJFAP", "IBM.XMS.NLS.CWSIJMessages");

        /// <summary>
        /// Static and shared by every request. The request itself arrives as the state argument, so
        /// each request needs no delegate of its own.
        /// </summary>
        static IoCompletionCallback asyncIoCompleteHandler_ = new IoCompletionCallback(IoCompleteHandler);

        internal IoCompletionCallback AsyncIoCompleteHandler
        {
            get
            {
                return asyncIoCompleteHandler_;
            }
        }

        private SendRequestBuilder builder_;
        private ISendListener sendListener_;
        private bool userRequest_ = false;
        private bool terminate_ = false;
        private object state_;
        /// <summary>
        /// These counters are zeroed by SetFields on each Reset; numSendPacketsNeeded_ is taken
        /// from the builder.
        /// </summary>
        private int numPacketsComplete_ = 0;
        private int bytesTransferred_ = 0;
        private Exception exception_;
        private int numSendPacketsNeeded_ = 0;
        /// <summary>
        /// Holds the pool manager's invalid id until a pool assigns one.
        /// </summary>
        private short poolId_ = PoolManager.InvalidPoolIdValue;
        private IoCompletionCallback sendRequestCompleteHandler_;

        public SendRequest()
        {
            builder_ = new SendRequestBuilder();
        }
     
        /// <summary>
        /// The state is the SendRequest that SendPacket.Send passed to the connection.
        /// </summary>
        private static void IoCompleteHandler(int bytesTransferred, Exception ex, Object state)
        {
            SendRequest sendRequest = (SendRequest)state;
            sendRequest.SendPacketComplete(bytesTransferred, ex);
        }

        public IoCompletionCallback RequestCompleteHandler
        {
            set { sendRequestCompleteHandler_ = value; }
        }

        public IConversation Conversation
        {
            get { return builder_.Conversation; }
        }

        public JFAPSegmentType JFAPSegmentType
        {
            get { return builder_.JFAPSegmentType; }
        }

        public ushort RequestNumber
        {
            get { return builder_.RequestNumber; }
        }

        public IoPriority Priority 
        {
            get { return builder_.Priority; }
            set { builder_.Priority = value; }
        }

        public object State
        {
            get { return state_; }
        }

        public ISendListener SendListener
        {
            get { return sendListener_; }
        }

        public bool Terminate
        {
            get { return terminate_; }
        }

        /// <summary>
        /// Example: a three-packet request whose packets send 40, 40 and 20 bytes calls the handler
        /// once, on the third completion, with 100. Only the first exception is kept; later ones
        /// are discarded.
        /// </summary>
        private void SendPacketComplete(int bytesTransferred, Exception ex)
        {
            bool requestComplete = false;
            lock(this)
            {
                bytesTransferred_ += bytesTransferred;

                if ((ex != null) && (exception_ == null))
                {
                    exception_ = ex;
                }

                if (++numPacketsComplete_ == numSendPacketsNeeded_)
                {
                    requestComplete = true;
                }
            }

            // The handler is called outside the lock, once the last expected completion has been
            // counted.
            if (requestComplete == true && sendRequestCompleteHandler_ != null)
            {
                sendRequestCompleteHandler_(bytesTransferred_, exception_, this);
            }
        }

        private void SetFields(ISendListener sendListener, bool userRequest, bool terminate, object state)
        {
            sendListener_ = sendListener;
            userRequest_ = userRequest;
            terminate_ = terminate;
            state_ = state;

            numPacketsComplete_ = 0;
            bytesTransferred_ = 0;
            exception_ = null;
        }

        /// <summary>
        /// The counters are not reset here; Reset does that through SetFields before the next use.
        /// </summary>
        public void Clear() // SendRequest
        {
            sendListener_ = null;
            state_ = null;
            exception_ = null;
            sendRequestCompleteHandler_ = null;
            builder_.Clear();
        }

        public void Reset(JFAPConnection connection, IByteBuffer[] data, IoPriority priority, bool pooled, bool exchange, JFAPSegmentType segmentType, ushort requestNumber, IConversation conversation, ISendListener sendListener, bool userRequest, bool terminate, object state)
        {
            if (tc.EntryEnabled) {Tr.Entry(tc, "Reset()");}
            
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Reset(): Parameters:");
                Tr.Debug(tc, "connection = " + connection);
                Tr.Debug(tc, "data = " + data);
                Tr.Debug(tc, "priority = " + priority);
                Tr.Debug(tc, "pooled = " + pooled);
                Tr.Debug(tc, "exchange = " + exchange);
                Tr.Debug(tc, "segmentType = " + segmentType);
                Tr.Debug(tc, "requestNumber = " + requestNumber);
                Tr.Debug(tc, "conversation = " + conversation);
                Tr.Debug(tc, "sendListener = " + sendListener);
                Tr.Debug(tc, "userRequest = " + userRequest);
                Tr.Debug(tc, "terminate = " + terminate);
            }

            // The builder must be reset first, because NumberOfPacketsNeeded is read from it right
            // after.
            builder_.Reset(connection, data, priority, pooled, exchange, segmentType, requestNumber, conversation, this);
            numSendPacketsNeeded_ = builder_.NumberOfPacketsNeeded;
            SetFields(sendListener, userRequest, terminate, state);
            
            if (tc.EntryEnabled) {Tr.Exit(tc, "Reset()");}
        }

        public void Reset(JFAPConnection connection, IByteBuffer[] data, IoPriority priority, bool pooled, bool exchange, JFAPSegmentType segmentType, ISendListener sendListener, bool userRequest, bool terminate, object state)
        {
            if (tc.EntryEnabled) {Tr.Entry(tc, "Reset()");}
            
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Reset(): Parameters:");
                Tr.Debug(tc, "connection = " + connection);
                Tr.Debug(tc, "data = " + data);
                Tr.Debug(tc, "priority = " + priority);
                Tr.Debug(tc, "pooled = " + pooled);
                Tr.Debug(tc, "exchange = " + exchange);
                Tr.Debug(tc, "segmentType = " + segmentType);
                Tr.Debug(tc, "sendListener = " + sendListener);
                Tr.Debug(tc, "userRequest = " + userRequest);
                Tr.Debug(tc, "terminate = " + terminate);
            }
            
            // This overload passes no request number or conversation to the builder.
            builder_.Reset(connection, data, priority, pooled, exchange, segmentType, this);
            numSendPacketsNeeded_ = builder_.NumberOfPacketsNeeded;
            SetFields(sendListener, userRequest, terminate, state);
            
            if (tc.EntryEnabled){Tr.Exit(tc, "Reset()");}
        }

        /// <summary>
        /// Returns the same builder on every call rather than a fresh enumerator, so the
        /// enumeration position carries over between calls and only Reset starts it again.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return builder_;
        }

        public short PoolId 
        {
            get { return poolId_; }
            set { poolId_ = value; }
        }     
    }
}
