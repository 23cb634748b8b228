using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Threading;
using IBM.XMS;
using IBM.XMS.WCF.NLS;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// This class is an implementation of IOutputChannel.
    /// 
    /// An IOutputChannel sends messages out.
    /// </summary>
    internal class XmsOutputChannel : ChannelBase, IOutputChannel
    {
        internal XmsOutputChannel(ChannelManagerBase factory, EndpointAddress remoteAddress,
            Uri via)
            : base(factory) 
        {
            if (trace_.EntryEnabled)
                trace_.Entry("<init>XmsOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", factory, remoteAddress, via);

            // This should not happen.
            if ((factory == null) || (remoteAddress == null) || (via == null))
            {
                FFDCHelper.WriteFFST(
                    "XmsOutputChannel.constructor",
                    "WCF005001", this, factory, remoteAddress, via);
            }

            // The scheme test ignores case, so "JMS" and "Jms" are accepted as well as "jms". Any
            // other scheme is rejected before the URI is parsed or any XMS object is built.
            if (!via.Scheme.Equals("jms", StringComparison.InvariantCultureIgnoreCase))
            {
                Exception exJNBE = ExceptionHelper.Create(
                    typeof(ArgumentException),
                    "INVALID_SCHEME_WCFCH0301",
                    new object[] { via.Scheme }, trace_, this);

                if (trace_.EntryEnabled)
                    trace_.throwBlock("<init>XmsOutputChannel(ChannelManagerBase,EndpointAddress,Uri)", exJNBE);
                
                throw exJNBE;
            }

            // Connection factories, destination, reply destination, target service and the
            // delivery settings all come from this one parsed URI. Later steps read from it rather
            // than from via_.
            jmsUri_ = new JmsUri(via);
            xmsConnFact_ = jmsUri_.ConnectionFactory;

            xmsDest_ = jmsUri_.Destination;

            // Set Destination properties.
            xmsDest_.SetStringProperty("deliveryMode", jmsUri_.Persistence);
            xmsDest_.SetStringProperty("timeToLive", jmsUri_.TimeToLive);
            xmsDest_.SetStringProperty("priority", jmsUri_.Priority);

            parent_ = (XmsChannelFactory<IOutputChannel>)factory;
            via_ = via;
            remoteAddress_ = remoteAddress;
            encoder_ = parent_.MessageEncoderFactory.Encoder;
            bufferManager_ = parent_.BufferManager;
            // All open, send and close work runs through this helper. The factory's
            // MaxConcurrentCalls is passed in, and the helper is opened here so that OnBeginOpen
            // can already hand it work.
            asyncIOHelper_ = new AsyncIOHelper(parent_.MaxConcurrentCalls);
            asyncIOHelper_.Open();
            // One lock object per channel. Every concurrent send job shares the single session and
            // producer created in OnBeginOpen.
            xmsSendSessionLock_ = new Object();
            
            if (trace_.EntryEnabled)
                trace_.Exit("<init>XmsOutputChannel(ChannelManagerBase,EndpointAddress,Uri)");
        }

        #region IOutputChannel

        /// <summary>
        /// Returns the destination address for outgoing messages.
        /// </summary>
        EndpointAddress IOutputChannel.RemoteAddress
        {
            get
            {
                return remoteAddress_;
            }
        }

        /// <summary>
        /// Gets the URI that the channel sends messages to.
        /// </summary>
        Uri IOutputChannel.Via
        {
            get
            {
                return via_;
            }
        }
        #endregion

        #region protected methods

        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnOpen(TimeSpan)", timeout);

            // The synchronous open runs the asynchronous path and waits for it. Both forms then
            // share one timeout check and one error mapping.
            IAsyncResult result = OnBeginOpen(timeout, null, null);
            OnEndOpen(result);

            if (trace_.EntryEnabled)
                trace_.Exit("OnOpen(TimeSpan)");
        }

        protected override void OnAbort() 
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnAbort()");

            // Currently aborting all operations that are in flight.
            // If Close() is called, we will attempt to process all operations that are in flight
            // but reject any new operations.

            ///> Abort all asynchronous requests
            Exception abortEx = ExceptionHelper.Create(
                typeof(CommunicationObjectAbortedException),
                "CHANNEL_ABORTED_WCFCH0330",
                new object[] { via_.OriginalString },
                trace_, null);
            // In-flight and queued operations fail with the aborted exception instead of
            // completing. Close, by contrast, lets in-flight work finish and refuses only new
            // work.
            asyncIOHelper_.Abort(abortEx);
                
            /// No need to close session as channel is being aborted, but we cannot ignore 
            /// connection as some resources assigned to it. We do not want to wait for 
            /// receive() to terminate hence we close the connection.

            XmsChannelHelper.CloseConnection(xmsConnection_, false);

            if (trace_.EntryEnabled)
                trace_.Exit("OnAbort()");
        }

        protected override void OnClose(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnClose(TimeSpan)", timeout);
            
            // As with open, the synchronous close runs the asynchronous path and waits for it.
            IAsyncResult result = OnBeginClose(timeout, null, null);
            OnEndClose(result);
            
            if (trace_.EntryEnabled)
                trace_.Exit("OnClose(TimeSpan)");

        }

        /// <summary>
        /// Sends a message with the default send timeout.
        /// </summary>
        /// <param name="message">The <see cref="T:System.ServiceModel.Channels.Message"/> to send.</param>
        public void Send(Message message)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("Send(Message)", message);

            Send(message, DefaultSendTimeout);

            if (trace_.EntryEnabled)
                trace_.Exit("Send(Message)");
        }


        /// <summary>
        /// Sends a Message within the specified timeout.
        /// </summary>
        /// <param name="message">The <see cref="T:System.ServiceModel.Channels.Message"/> to send.</param>
        /// <param name="timeout">A <see cref="T:System.TimeSpan"/> that specifies the request timeout.</param>
        public void Send(Message message, TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("Send(Message,TimeSpan)", message, timeout);

            IAsyncResult result = BeginSend(message, timeout, null, null);
            EndSend(result);

            if (trace_.EntryEnabled)
                trace_.Exit("Send(Message,TimeSpan)");

        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback,
            object state)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)",
                             timeout, callback, state);

            // The timeout is checked before the helper starts closing. An invalid value therefore
            // leaves the helper accepting work.
            XmsChannelHelper.ValidateTimeout(timeout);

            IAsyncResult result = asyncIOHelper_.BeginClose(timeout, callback, state);
            
            if (trace_.EntryEnabled)
                trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", result);

            return result;
        }


        protected override void OnEndClose(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnEndClose(IAsyncResult)", result);

            Exception exResult = null;
            string timeout = null;

            // The helper's close result is checked before the connection is closed. If that check
            // throws, the connection stays open.
            asyncIOHelper_.EndClose(result, out exResult, out timeout);

            XmsChannelHelper.CheckExceptionAndTimeout(
                OperationType.CLOSE, exResult, timeout,
                via_.OriginalString);

            try
            {
                // The connection is closed only after the helper has finished closing. Sends still
                // in flight keep the session and producer until then.
                XmsChannelHelper.CloseConnection(xmsConnection_, true);

            }
            catch (Exception e)
            {
                // Any failure while closing the connection surfaces as the channel's communication
                // exception for a close operation.
                XmsChannelHelper.ThrowCommsException(
                    OperationType.CLOSE, e, via_.OriginalString);
            }

            if (trace_.EntryEnabled)
                trace_.Exit("OnEndClose(IAsyncResult)");

        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)",
                             timeout, callback, state);

            XmsChannelHelper.ValidateTimeout(timeout);

            // The job creates the connection, then the session, then the producer. Each needs the
            // one before it. The session is non-transacted with auto-acknowledge, so a send takes
            // effect without a commit.
            AsyncIOOperation job = delegate(AsyncTimedResult ar, Object param)
            {
            	if (trace_.EntryEnabled)
            	    trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
            	                 ar, param);

                try
                {
                    xmsConnection_ = XmsChannelHelper.CreateConnection(
                        xmsConnFact_, parent_.ClientConnectionMode, via_.OriginalString);
                    xmsSession_ = xmsConnection_.CreateSession(
                        false, AcknowledgeMode.AutoAcknowledge);

                    xmsProducer_ = xmsSession_.CreateProducer(xmsDest_);

                    ar.SetCompletedAsSuccess(null, false);

                }
                catch (Exception ex)
                {
                	if (trace_.EntryEnabled)
                	    trace_.catchBlock(
                	        "AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", 
                        ex);

                    // Failures are recorded on the result, not thrown on the worker thread.
                    // OnEndOpen raises them on the caller's thread.
                    ar.SetCompletedAsFailure(ex, false);
                }
            	
            	if (trace_.EntryEnabled)
            	    trace_.Exit(
            	        "AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");

                return; 
            };

            IAsyncResult result = 
                asyncIOHelper_.BeginAsync(job, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

            if (trace_.EntryEnabled)
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);

            return result;
        }

        protected override void OnEndOpen(System.IAsyncResult result)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("OnEndOpen(IAsyncResult)",
                             result);

            Exception exResult = null;
            string timeout = null;

            // Errors and timeouts from the open job are raised here. Until this returns, the
            // producer may not exist yet.
            asyncIOHelper_.EndAsync(result, out exResult, out timeout);

            XmsChannelHelper.CheckExceptionAndTimeout(
                OperationType.OPEN, exResult, timeout,
                via_.OriginalString);


            if (trace_.EntryEnabled)
                trace_.Exit("OnEndOpen(IAsyncResult)");

        }

        /// <summary>
        /// Begins to asynchronously send a <see cref="T:System.ServiceModel.Channels.Message"/> with the default timeout.
        /// </summary>
        /// <param name="message">The <see cref="T:System.ServiceModel.Channels.Message"/> to send.</param>
        /// <param name="callback">The delegate that receives notification of the completion of the asynchronous send operation.</param>
        /// <param name="state">An object, specified by the application, that indicates the desired state.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult"/> that references the asynchronous send.
        /// </returns>
        public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("BeginSend(Message,AsyncCallback,object)",
                             message, callback, state);

            IAsyncResult result = BeginSend(message, DefaultSendTimeout, callback, state);
            
            if (trace_.EntryEnabled)
                trace_.Exit("BeginSend(Message,AsyncCallback,object)", result);
            
            return result;
        }

        /// <summary>
        /// Begins to asynchronously send a Message within the specified timeout.
        /// </summary>
        /// <param name="message">The <see cref="T:System.ServiceModel.Channels.Message"/> to send.</param>
        /// <param name="timeout">A <see cref="T:System.TimeSpan"/> that specifies the request timeout.</param>
        /// <param name="callback">The delegate that receives notification of the completion of the asynchronous send operation.</param>
        /// <param name="state">An object, specified by the application, that indicates the desired state.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult"/> that references the asynchronous send.
        /// </returns>
        public IAsyncResult BeginSend(Message message, TimeSpan timeout,
                                      AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("BeginSend(Message,TimeSpan,AsyncCallback,object)",
                             message, timeout, callback, state);

            // Sending needs the producer built during open, so it is refused before open completes
            // and after dispose.
            this.ThrowIfDisposedOrNotOpen();
            
            XmsChannelHelper.ValidateTimeout(timeout);

            // A null message is rejected here on the caller's thread, before any work is queued.
            if (message == null) 
            {
                Exception exAE = ExceptionHelper.Create(
                    typeof(ArgumentNullException),
                    "NULL_OBJECT_WCFCH0007",
                    new object[] { "message" }, trace_, null);

                if (trace_.EntryEnabled)
                    trace_.throwBlock("BeginSend(Message,TimeSpan,AsyncCallback,object)", exAE);

                throw exAE;
            }

            // The message reaches the job as the param argument, not through the closure. EndSend
            // reads it back from the result for the same reason.
            AsyncIOOperation job = delegate(AsyncTimedResult ar,
                                            Object param)
            {
            	if (trace_.EntryEnabled)
            	    trace_.Entry("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
            	            ar, param);

            	// The FFDC record is written and execution continues. The cast that follows still
            	// depends on param being a Message.
            	if (!(param is Message))
            	{
            	    FFDCHelper.WriteFFST(
            	        "XmsOutputChannel.BeginSend", 
            	        "WCF005002", this, param);
            	}

                Message msg = (Message)param;
                string wsAction = msg.Headers.Action;

                try
                {
                    if (trace_.DebugEnabled)
                        TraceHelper.WcfMessageSent(msg);

                    // The buffer is rented from bufferManager_ and must be handed back. The inner
                    // try starts only after encoding succeeds, so the finally block always has a
                    // buffer to return.
                    ArraySegment<byte> messageBuffer =
                         XmsChannelHelper.EncodeWCFMessage(msg, remoteAddress_, encoder_, bufferManager_);

                    try
                    {
                        // The bytes message carries the encoded SOAP payload together with the
                        // reply destination, the full URI string, the target service and the
                        // action header.
                        IBytesMessage xmsMsg =
                            xmsSession_.CreateBytesMessage();
                        XmsChannelHelper.WriteSoapJMSRequestMessageContents(
                            xmsMsg, messageBuffer,
                            jmsUri_.ReplyDestination,
                            jmsUri_.ToString(),
                            jmsUri_.TargetService,
                            wsAction,
                            null,
                            true);

                        // The XMS session and producer are shared by all concurrent send jobs.
                        // This lock lets only one call to Send run on them at a time.
                        lock (xmsSendSessionLock_)
                        {
                            xmsProducer_.Send(xmsMsg);
                        }

                        ar.SetCompletedAsSuccess(null, false);
                    }
                    catch (Exception ex)
                    {
                    	if (trace_.EntryEnabled)
                    	    trace_.catchBlock("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                    	            ex, 1);
                        // Encoding and sending failures are recorded as failures of this
                        // operation, so EndSend raises them to the caller.
                        ar.SetCompletedAsFailure(ex, false);
                      
                    }
                    finally
                    {
                        /// Return byte array to BufferManager
                        bufferManager_.ReturnBuffer(messageBuffer.Array);
                    }
                }
                catch (Exception exWMS)
                {
                	if (trace_.EntryEnabled)
                	    trace_.catchBlock("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                	            exWMS, 2);

                    // Outer handler covering encoding failures. Those happen before a buffer
                    // exists, so there is nothing to return here.
                    ar.SetCompletedAsFailure(exWMS, false);
                }
            	
            	if (trace_.EntryEnabled)
            	    trace_.Exit("AsyncIOOperation[BeginSend(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");

                return;
            };

            // Sends run concurrently up to the limit given to the helper. The timeout applies to
            // each send separately.
            IAsyncResult result =
                asyncIOHelper_.BeginAsync(job, message, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

            if (trace_.EntryEnabled)
                trace_.Exit("BeginSend(Message,TimeSpan,AsyncCallback,object)", result);

            return result;
        }


        /// <summary>
        ///  Ends an asynchronous send operation.
        /// </summary>
        /// <param name="result">The pending asynchronous operation that was previously initiated with a BeginSend() call.
        /// </param>
        public void EndSend(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("EndSend(IAsyncResult)",
                             result);

            Exception exResult = null;
            string timeout = null;
            object param = null;
            // This returns the send job's outcome and the message that was handed to BeginSend.
            asyncIOHelper_.EndAsync(result, out exResult, out timeout, out param);

            if (!(param is Message))
            {
                FFDCHelper.WriteFFST(
                    "XmsOutputChannel.EndSend",
                    "WCF005003", this, param);
            }

            try
            {
                XmsChannelHelper.CheckExceptionAndTimeout(
                    OperationType.SEND, exResult, timeout,
                    via_.OriginalString);
            }
            catch
            {
                // On a failed or timed-out send the message is closed before the exception is
                // rethrown. On success it is left as it is.
                Message msg = (Message)param;
                msg.Close();

                // A bare rethrow keeps the exception and stack produced by the checking helper.
                throw;
            }

            if (trace_.EntryEnabled)
                trace_.Exit("EndSend(IAsyncResult)");
        }


        #endregion

        #region Private members

        /// <summary>
        /// Shared by every instance. Each trace line is guarded by EntryEnabled, or DebugEnabled
        /// for message dumps, so that disabled tracing costs only the check.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsOutputChannel));

        /// <summary>
        /// Remote address
        /// </summary>
        private EndpointAddress remoteAddress_;

        /// <summary>
        /// XmsChannelFactory which created this channel
        /// </summary>
        private XmsChannelFactory<IOutputChannel> parent_;

        /// <summary>
        /// Buffer manager.
        /// </summary>
        private System.ServiceModel.Channels.BufferManager bufferManager_;
        private System.ServiceModel.Channels.MessageEncoder encoder_;
        private Uri via_;

        // JMS URI of the target
        private JmsUri jmsUri_;

        // Async helper
        private AsyncIOHelper asyncIOHelper_;

        /// <summary>
        /// XMS ConnectionFactory
        /// </summary>
        private IConnectionFactory[] xmsConnFact_;

        /// <summary>
        /// XMS Destination (Queue/Topic)
        /// </summary>
        private IDestination xmsDest_;

        /// <summary>
        /// XMS Connection (to a queue manager / message broker))
        /// </summary>
        private IConnection xmsConnection_;

        /// <summary>
        /// XMS Session (for serializing calls to a queue manager)
        /// </summary>
        private ISession xmsSession_;

        /// <summary>
        /// XMS message producer (does not have to be per client call)
        /// </summary>
        private IMessageProducer xmsProducer_;

        /// <summary>
        /// Lock for XMS Session (for serializing calls to a queue manager)
        /// </summary>
        private Object xmsSendSessionLock_;
        #endregion

    }          
}
