using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Diagnostics;
using System.Xml.Serialization;


namespace IBM.XMS.WCF
{
	/// <summary>
	/// Implements the Input or "server" aspect of the XMS WAS channel.
	/// </summary>
	public class XmsInputChannel :
		ChannelBase,
		IInputChannel
	{
		#region Trace
		// Trace variables regarding this code or file
		static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsInputChannel));
		#endregion


		#region Common to Public and Private Functions

		// Allows us to convert XMS Messages to WCF Messages.
		MessageEncoder encoder_;
		BufferManager bufferManager_;

		// We cache this handle for performance. It comes from the XmsSessionResource, see the SessionLock property.
		//   We also hold the lock on it while sending or receiving.
		object xmsSessionLock_;

		// Required XMS objects for communication
		IMessageConsumer xmsMsgConsumer_;

		// These resources are created when this object is opened and destroyed when the object is closed
		XmsSessionResource xmsReceiveSessionResource_;
		bool xmsReceiveSessionResourceActive_;
		// We use a helper class to handle Async calls for us
		AsyncIOHelper asyncIOHelper_;

		// This tells the helper if it should use a thread to do the Async or not based on the properties and the situation.
		AsyncIOHelper.RunMode asyncIORunMode_;

		// A reference to the "parent" ChannelFactory object
		XmsChannelListener<IInputChannel> listener_;

		// Receiving might involve checking the transaction mode. If MANUAL, a message should be returned to the caller. If LOCAL,
		//   the object will internally store the message in this variable. The next call to Receive() will return this
		//   message, returning NULL after that.
		Message cachedMessage_;

		// Protectes the caches
		object thisLock_;

		LocalTransactionManager.TransactionContext localTxContext_;

		// Refers to the where this InputChannelListener is receiving from.
		IConnectionFactory[] xmsConnFact_;
		IDestination xmsDest_;
		Uri via_;
		#endregion


		#region Constructor
		internal XmsInputChannel(ChannelManagerBase listener, Uri via, BufferManager bufferManager) :
		  base(listener)
		{
			if (trace_.EntryEnabled) trace_.Entry("<init>XmsInputChannel(ChannelManagerBase,Uri,BufferManager)", listener, via, bufferManager);

			// Important! Validate our listener, and settings objects. They are construtor parms and not constructed by MSFT objects.
			// XmsChannelFactory.ValidateConfiguration may have protected against this case, however we may have been called by an external
			//   object.
			if ((null == listener) || (null == via) || (null == bufferManager))
			{
				FFDCHelper.WriteFFST("XmsInputChannel.constructor", "WCF004001", this, //ffdc probeid
				  new object[] { listener, via, bufferManager }); //ffdc parms
			}

			// Only the jms URI scheme is accepted, compared without regard to case.
			if (!string.Equals(via.Scheme, "jms", System.StringComparison.InvariantCultureIgnoreCase))
			{
				Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_SCHEME_WCFCH0301", new object[] { via.Scheme }, trace_, this);
				if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsInputChannel(ChannelManagerBase,Uri,BufferManager)", e);
				throw e;
			}

			listener_ = (XmsChannelListener<IInputChannel>)listener;
			via_ = via;
			encoder_ = listener_.MessageEncoderFactory.Encoder;

			bufferManager_ = bufferManager;

			/* XMS.WCF uses the helper class for all Async IO. The helper allows this code to work in
			 *   UAP and LTM modes. It runs the begin/end pair and manages the common functions for
			 *   our thread based Async.
			 */
			asyncIOHelper_ = new AsyncIOHelper(0);
			asyncIOHelper_.Open();

			// Bool used to indicate our Session should be closed when this object closes
			xmsReceiveSessionResourceActive_ = false;

			// We lock on this object while setting open and closed states
			thisLock_ = new object();

			xmsConnFact_ = listener_.xmsConnectionFactory;
			xmsDest_ = listener_.xmsDestination;

			if (null == xmsConnFact_ || null == xmsDest_)
			{
				FFDCHelper.WriteFFST("XmsInputChannel.constructor", XmsConstants.FFST_XMS_CONSTRUCTOR_ERROR, this, //ffdc probeid
				  new object[] { xmsConnFact_, xmsDest_ }); //ffdc parms
			}
			// We run the Async calls in another thread if we are not UAP
			asyncIORunMode_ = listener_.LocalTransactionManager.IsEnabled ? AsyncIOHelper.RunMode.CallerThread : AsyncIOHelper.RunMode.Concurrent;


			// we must fault so that our client does not need to handle it
			this.Faulted += new EventHandler(OnFault);

			// We handle our listeners fault too because the input listener will not notify the TransportChannelListener if the channel was not acepted
			listener_.Faulted += new EventHandler(OnFault);

			if (trace_.EntryEnabled) trace_.Exit("<init>XmsInputChannel(ChannelManagerBase,Uri,BufferManager)");
		}
		#endregion


		#region Common Public Functions
		#region Called by WCF
		public EndpointAddress LocalAddress
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Used by WCF to get access to supported service interfaces
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T GetProperty<T>()
		{
			if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>()");

			if (typeof(T) == typeof(IInputChannel))
			{
				T ret = (T)(object)this;
				if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", ret, 1);
				return ret;
			}

			// Let the encoder have a chance
			T encoderProp = encoder_.GetProperty<T>();
			if (encoderProp != null)
			{
				if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", encoderProp, 2);
				return encoderProp;
			}
			// Let the channel take a stab at it
			T channelProp = base.GetProperty<T>();
			if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", channelProp, 3);
			return channelProp;
		}
		#endregion


		#region Open
		private void OnFault(object sender, EventArgs args)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnFault(object,EventArgs)", sender, args);
			// Only fault this channel if it's not already faulted (causes recursion otherwise)
			if (State != System.ServiceModel.CommunicationState.Faulted)
			{
				this.Fault();
			}
			if (trace_.EntryEnabled) trace_.Exit("OnFault(object,EventArgs)");
		}
		#endregion


		#region Abort
		/// <summary>
		/// WCF method to start the Abort procedure, synchronous only.
		/// </summary>
		protected override void OnAbort()
		{
			if (trace_.EntryEnabled) trace_.Entry("OnAbort()");
			// Cleanup any native resources we opened with XMS.
			CloseInternal(false, false);

			// Abort any threaded work.
			Exception e = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException), "CHANNEL_ABORTED_WCFCH0330", new object[] { via_.OriginalString }, trace_, null);
			asyncIOHelper_.Abort(e);

			if (trace_.EntryEnabled) trace_.Exit("OnAbort()");
		}
		#endregion


		#region Close
		protected override void OnClose(TimeSpan timeout)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnClose(TimeSpan)", timeout);

			IAsyncResult result = OnBeginClose(timeout, null, null);
			OnEndClose(result);

			if (trace_.EntryEnabled) trace_.Exit("OnClose(TimeSpan)");
		}
		#endregion


		#region Open
		protected override void OnOpen(TimeSpan timeout)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", timeout);

			IAsyncResult result = OnBeginOpen(timeout, null, null);
			OnEndOpen(result);

			if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
		}
		#endregion


		#region Receive
		public Message Receive()
		{
			if (trace_.EntryEnabled) trace_.Entry("Receive()");
			Message message = Receive(DefaultReceiveTimeout);
			if (trace_.EntryEnabled) trace_.Exit("Receive()", message);
			return message;
		}

		public Message Receive(TimeSpan timeout)
		{
			if (trace_.EntryEnabled) trace_.Entry("Receive(TimeSpan)", timeout);

			Message message;

			if (!TryReceive(timeout, out message))
			{
				XmsChannelHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout.ToString(), via_.OriginalString);
			}

			if (trace_.EntryEnabled) trace_.Exit("Receive(TimeSpan)", message);
			return message;
		}

		public bool TryReceive(TimeSpan timeout, out Message message)
		{
			if (trace_.EntryEnabled) trace_.Entry("TryReceive(TimeSpan,out Message)", timeout, "message : out");

			// Set the out value, it *is* an "out" parm.
			message = null;

			// A closed or closing channel reports success with a null message instead of throwing,
			// matching BeginTryReceive's idle result.
			if (State == CommunicationState.Closed || State == CommunicationState.Closing)
			{
				if (trace_.EntryEnabled) trace_.Exit("TryReceive(TimeSpan,out Message)", true, 1);
				return true;
			}

			ThrowIfDisposedOrNotOpen();

			XmsChannelHelper.ValidateTimeout(timeout);

			bool ret = false;

			try
			{
				ret = ReceiveInternal(timeout, out message);
			}
			catch (Exception e)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("TryReceive(TimeSpan,out Message)", e);
				// Checks for timeout and throws the apt exception
				XmsChannelHelper.ThrowCommsException(OperationType.RECEIVE, e, via_.OriginalString);
			}

			if (trace_.EntryEnabled) trace_.Exit("TryReceive(TimeSpan,out Message)", ret, 2);
			return ret;
		}

		public bool WaitForMessage(TimeSpan timeout)
		{
			if (trace_.EntryEnabled) trace_.Entry("WaitForMessage(TimeSpan)", timeout);

			Message msg = null;

			// The session lock wraps the receive and the caching together so no other receive on
			// this session can run between them and take the message first.
			lock (xmsSessionLock_)
			{
				if (TryReceive(timeout, out msg))
				{
					cachedMessage_ = msg;
					if (trace_.EntryEnabled) trace_.Exit("WaitForMessage(TimeSpan)", true, 1);
					return true;
				}
			}

			if (trace_.EntryEnabled) trace_.Exit("WaitForMessage(TimeSpan)", false, 2);
			return false;
		}
		#endregion


		#region End/Begin Close
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", timeout, callback, state);

			XmsChannelHelper.ValidateTimeout(timeout);

			// Resources are released before the helper's close starts; errors here are thrown, and
			// transactional work is allowed to finish.
			CloseInternal(true, true);

			IAsyncResult result = asyncIOHelper_.BeginClose(timeout, callback, state);

			if (trace_.EntryEnabled) trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", result);
			return result;
		}

		protected override void OnEndClose(IAsyncResult result)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnEndClose(IAsyncResult)", result);

			Exception ex;
			string timedout;

			asyncIOHelper_.EndClose(result, out ex, out timedout);

			// Checks for timeout and throws the apt exception
			XmsChannelHelper.CheckExceptionAndTimeout(OperationType.CLOSE, ex, timedout, via_.OriginalString);

			if (trace_.EntryEnabled) trace_.Exit("OnEndClose(IAsyncResult)");
		}
		#endregion


		#region Open
		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", timeout, callback, state);

			XmsChannelHelper.ValidateTimeout(timeout);

			AsyncIOOperation AsyncOpenSubmit = delegate(AsyncTimedResult ar, object param)
			{
				if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
				bool errorOccurred = false;
				try
				{
					XmsConnectionResource cr;
					lock (thisLock_)
					{
						// Assume Claim is OK, it's not like our Connection Listener
						cr = listener_.xmsConnectionResource;

						if (null == cr)
						{
							FFDCHelper.WriteFFST("AsyncIOOperation[XmsInputChannel.OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", XmsConstants.FFST_XMS_CONSTRUCTOR_ERROR, null, //ffdc probeid
							  new object[] { "xmsConnectionResource_" }); //ffdc parms
						}
						// The session is transacted only when local transactions are enabled; the
						// consumer and session lock below depend on it, so it must be created
						// first.
						xmsReceiveSessionResource_ = new XmsSessionResource(cr, listener_.LocalTransactionManager.IsEnabled);
						xmsReceiveSessionResourceActive_ = true;

						xmsMsgConsumer_ = xmsReceiveSessionResource_.Session.CreateConsumer(xmsDest_);

						// Receives lock on this object, so it must be set before the open
						// completes; a receive called before the channel is opened would lock on
						// null.
						xmsSessionLock_ = xmsReceiveSessionResource_.SessionLock;

						if (listener_.LocalTransactionManager.IsEnabled)
						{
							localTxContext_ = listener_.LocalTransactionManager.CreateContext(xmsReceiveSessionResource_);
						}
					}

					if (!ar.SetCompletedAsSuccess(null, false))
					{
						errorOccurred = true;
					}
				}
				catch (Exception e)
				{
					if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
					ar.SetCompletedAsFailure(e, false);
					errorOccurred = true;
				}
				finally
				{
					if (errorOccurred)
					{
						// A failed open, including a result that was already completed, releases
						// the session and transaction context right away, because no later close
						// can be relied on to do it.
						CloseInternal(false, false);
					}
				}
				if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
				return;
			};

			IAsyncResult result = asyncIOHelper_.BeginAsync(AsyncOpenSubmit, asyncIORunMode_, timeout, callback, state);
			if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);
			return result;
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", result);

			Exception ex;
			string timedout;

			asyncIOHelper_.EndAsync(result, out ex, out timedout);

			// Checks for timeout and throws the apt exception
			XmsChannelHelper.CheckExceptionAndTimeout(OperationType.OPEN, ex, timedout, via_.OriginalString);

			if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
		}
		#endregion


		#region Begin/End Receive
		public IAsyncResult BeginReceive(AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled) trace_.Entry("BeginReceive(AsyncCallback,object)", callback, state);
			IAsyncResult result = BeginReceive(DefaultReceiveTimeout, callback, state);
			if (trace_.EntryEnabled) trace_.Exit("BeginReceive(AsyncCallback,object)", result);
			return result;
		}

		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled) trace_.Entry("BeginReceive(TimeSpan,AsyncCallback,object)", timeout, callback, state);
			IAsyncResult result = BeginTryReceive(timeout, callback, state);
			if (trace_.EntryEnabled) trace_.Exit("BeginReceive(TimeSpan,AsyncCallback,object)", result);
			return result;
		}

		public Message EndReceive(IAsyncResult result)
		{
			if (trace_.EntryEnabled) trace_.Entry("EndReceive(IAsyncResult)", result);

			Message message;
			string timedout;

			if (!EndReceiveInternal(result, out message, out timedout))
			{
				XmsChannelHelper.ThrowTimeoutException(OperationType.RECEIVE, timedout, via_.OriginalString);
			}

			if (trace_.EntryEnabled) trace_.Exit("EndReceive(IAsyncResult)", message);
			return message;
		}

		public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled) trace_.Entry("BeginTryReceive(TimeSpan,AsyncCallback,object)", timeout, callback, state);

			#region Closed
			if (State == CommunicationState.Closed || State == CommunicationState.Closing)
			{
				// N.B. We must still return an IAsyncResult because our caller might interrogate this result using
				//   some of the IAsyncResult member (eg IsCompleted) or may pass this result into an End* method.
				//
				// We use AsyncResult which is a simple implementation of IAsyncResult.
				AsyncResult idle;
				IAsyncResult ret;

				// Returning a true completed value with a null Message after the Closed event is consistent with both
				//   C++ WCF and other WCF clients.
				idle = new AsyncResult(callback, state);
				idle.SetCompletedAsSuccess(true, false);
				ret = idle;

				if (trace_.EntryEnabled) trace_.Exit("BeginTryReceive(TimeSpan,AsyncCallback,object)", ret, 1);
				return ret;
			}
			#endregion


			ThrowIfDisposedOrNotOpen();

			XmsChannelHelper.ValidateTimeout(timeout);

			AsyncIOOperation AsyncSubmitMsg = delegate(AsyncTimedResult ar, object param)
			{
				if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
				Message msg = null;

				// The XMS calls are given the time (if any) remaining on the Async call
				TimeSpan timeoutRemaining = ar.DisableTimer();

				try
				{
					if (ReceiveInternal(timeoutRemaining, out msg))
					{
						// I could optimise by using a partial message, and sorting out the Rel..To with
						//   this message. I also know this message will not be threaded and hence should not
						//   need to take a slightly complex view on things. However! In the interests of
						//   minimizing repetetive code I have decided to reuse ReceiveInternal and have to
						//   make a few assumptions about the messages we return.
						ar.SetCompletedAsSuccess(msg, false);
					}
					else
					{
						ar.SetCompletedAsTimeout(false);
					}
				}
				catch (Exception e)
				{
					if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
					ar.SetCompletedAsFailure(e, false);
				}
				if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
				return;
			};

			IAsyncResult result = asyncIOHelper_.BeginAsync(AsyncSubmitMsg, asyncIORunMode_, timeout, callback, state);
			if (trace_.EntryEnabled) trace_.Exit("BeginTryReceive(TimeSpan,AsyncCallback,object)", result, 2);
			return result;
		}

		public bool EndTryReceive(IAsyncResult result, out Message message)
		{
			if (trace_.EntryEnabled) trace_.Entry("EndTryReceive(IAsyncResult,out Message)", result, "message : out");

			string timedout;
			bool ret = EndReceiveInternal(result, out message, out timedout);

			if (trace_.EntryEnabled) trace_.Exit("EndTryReceive(IAsyncResult,out Message)", ret);
			return ret;
		}

		// Waits for a message to arrive and caches it, so that the next receive on this channel returns it.
		public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
		{
			if (trace_.EntryEnabled) trace_.Entry("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", timeout, callback, state);

			// Use an empty IAsyncResult if we're closed, or closing
			if (State == CommunicationState.Closed || State == CommunicationState.Closing)
			{
				AsyncResult idle;
				IAsyncResult ret;
				idle = new AsyncResult(callback, state);
				idle.SetCompletedAsSuccess(true, false);
				ret = idle;
				if (trace_.EntryEnabled) trace_.Exit("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", ret, 1);
				return ret;
			}

			ThrowIfDisposedOrNotOpen();

			XmsChannelHelper.ValidateTimeout(timeout);

			// Async work should generally run in independent threads / on the thread pool.
			// In UAP mode, we don't do this because of the problems associated with the single threaded nature of DTC.
			// The run mode is passed to the async helper.
			AsyncIOOperation AsyncReceiveWait = delegate(AsyncTimedResult ar, object param)
			{
				if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
				Exception ex = null;
				bool msgExists = false;
				Message msg = null;
				lock (xmsSessionLock_)
				{
					TimeSpan timeoutRemaining = ar.DisableTimer();
					try
					{
						msgExists = ReceiveInternal(timeoutRemaining, out msg);
						if (msgExists)
						{
							// We must cache the result because the listener is going to send it off into a new channel
							//   with an existing input session.
							cachedMessage_ = msg;
						}
					}
					catch (Exception e)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
						ex = e;
					}
				}
				if (null != ex)
				{
					ar.SetCompletedAsFailure(ex, false);
				}
				else if (msgExists)
				{
					ar.SetCompletedAsSuccess(msg, false);
				}
				else
				{
					ar.SetCompletedAsTimeout(false);
				}
				if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
				return;
			};

			IAsyncResult result = asyncIOHelper_.BeginAsync(AsyncReceiveWait, asyncIORunMode_, timeout, callback, state);
			if (trace_.EntryEnabled) trace_.Exit("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", result, 2);
			return result;
		}

		public bool EndWaitForMessage(IAsyncResult result)
		{
			if (trace_.EntryEnabled) trace_.Entry("EndWaitForMessage(IAsyncResult)", result);

			string timedout;
			Message message;

			bool ret = EndReceiveInternal(result, out message, out timedout);
			if (trace_.EntryEnabled) trace_.Exit("EndWaitForMessage(IAsyncResult)", ret);
			return ret;
		}
		#endregion
		#endregion


		#region Private Functions
		/// <summary>
		/// Implements the public Receive method
		/// </summary>
		/// <param name="timeout"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private bool ReceiveInternal(TimeSpan timeout, out Message message)
		{
			if (trace_.EntryEnabled) trace_.Entry("ReceiveInternal(TimeSpan,out Message)", timeout, "message : out");

			bool ret = true;
			bool localTxFailure = false;
			IMessage xmsMsg = null;
			bool txYield;

			// Begin: Local Tx
			if (null != localTxContext_ && null == cachedMessage_)
			{
				txYield = false;
				// Both steps must succeed; if Entry fails, PromoteScopeToManager is not called,
				// and either failure skips the consumer call so the receive falls through to the
				// no-message path.
				if (localTxContext_.Entry() && localTxContext_.PromoteScopeToManager())
				{
					txYield = true;
				}

				if (!txYield)
				{
					localTxFailure = true;
				}
			}
			// End: Local Tx

			// we must lock so that Open cannot call Start while we are receiving (but not while we are building the message, where WCF can get in the way)
			Exception msgex = null;

			// Holding the session lock for the whole receive keeps session Start from running
			// during a receive; message conversion also happens under this lock.
			lock (xmsSessionLock_)
			{
				if (false == localTxFailure && State == CommunicationState.Opened)
				{
					// If we have a stored (cached) message (ie during a listening protocol we have
					// moved the "current" message from the connection oriented layer to the channel layer) we
					// must now use that as this receive.
					if (null != cachedMessage_)
					{
						// We've received a client for our listener. This message is the connection request. The install wants
						//   to retire the cache and use the current message.
						message = cachedMessage_;
						cachedMessage_ = null;
						if (trace_.EntryEnabled) trace_.Exit("ReceiveInternal(TimeSpan,out Message)", true, 1);
						return true;
					}

					try
					{
						if (timeout == TimeSpan.Zero)
						{
							xmsMsg = xmsMsgConsumer_.ReceiveNoWait();
						}
						else
						{
							// TimeSpan.MaxValue maps to 0, which the consumer's Receive treats as
							// wait forever; any other non-zero timeout is passed as whole
							// milliseconds, so 1.5 seconds becomes 1500 and anything under 1 ms
							// becomes 1, so the wait stays limited.
							Int64 xmsTimeout = timeout == TimeSpan.MaxValue ? 0 : Math.Max(1L, (long)timeout.TotalMilliseconds);
							xmsMsg = xmsMsgConsumer_.Receive(xmsTimeout);
						}
					}
					catch (Exception e)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("ReceiveInternal(TimeSpan,out Message)", e, 1);
						msgex = e;
					}
				}

				// Begin: post xms message consume local tx handling
				if (null != localTxContext_ && null != xmsMsg && !localTxContext_.WorkEnlisted())
				{
					// nullify the the msg: failure detected, must ignore it.
					xmsMsg = null;
				}

				if (null == xmsMsg)
				{
					message = null;
					// nothing to receive, assume the timeout has expired
					{
						Exception fault_exn = null;
						bool force_fault = false;
						if (State == CommunicationState.Closed || State == CommunicationState.Closing)
						{
							// since we just closed, there's nothing to report
							ret = true;
						}
						else if (State == CommunicationState.Faulted)
						{
							// this channel should fault because the listener has faulted
							fault_exn = new CommunicationObjectFaultedException();
						}
						else
						{
							// there are a few situations not reflected in the above.
							// - the input session is aborted ('they' told us to abort before we closed)
							if (null == msgex)
							{
								// No exception and no message while Opened means the wait ran out,
								// so false is returned and the callers turn that into a timeout.
								ret = false;
							}
							else
							{
								// Force a fault.
								force_fault = true;
								fault_exn = msgex;
							}
						}
						// force_fault is only true if a transient error occured whilst receiving; raising the fault
						//   will cause a State change in the channel and the listener. The listener can be
						//   rebuilt.
						if (force_fault)
						{
							this.Fault();
						}
						// Being in localTx means our current work must be cancelled
						//   before an exception is thrown out of this function, or when the receive
						//   yielded no message.
						if (null != localTxContext_)
						{
							// Cancel runs before any throw and also on a plain timeout, so the
							// context never stays open across a receive that yielded no message.
							localTxContext_.Cancel();
						}

						if (null != fault_exn)
						{
							if (trace_.EntryEnabled) trace_.throwBlock("ReceiveInternal(TimeSpan,out Message)", fault_exn, 1);
							throw fault_exn;
						}
					}
					// otherwise State is Closed, Closing or the receive timed out without any exception (msgex == null)
					//   in which case a null message is returned.
				}
				else
				{
					//Receive message to Convert.
					try
					{
						message = XmsChannelHelper.ConvertToWCFMessage(xmsMsg, encoder_, bufferManager_);

						if (trace_.DebugEnabled) TraceHelper.WcfMessageReceived(message);

					}
					catch (Exception e)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("ReceiveInternal(TimeSpan,out Message)", e, 2);
						// A non-null result means the poison handler wants the channel faulted; a
						// null result means the bad message was dealt with and only this receive
						// fails.
						Exception transition = XmsChannelHelper.HandlePoisonMessage(xmsMsgConsumer_, xmsMsg, null != localTxContext_, via_.OriginalString);
						if (null != transition)
						{
							//The poison message handling code has detected a failure that means we should fault
							//this channel.
							this.Fault();

							if (null != localTxContext_)
							{
								localTxContext_.Rollback();
							}

							if (trace_.EntryEnabled) trace_.throwBlock("ReceiveInternal(TimeSpan,out Message)", transition, 3);
							throw transition;
						}

						// in localtx care, we don't want to allow the transaction to remain
						// in the idle state (as this mucks up the transaction counts etc)
						// so the transaction should be committed.
						if (null != localTxContext_)
						{
							// After a handled poison message the transaction is committed rather
							// than left idle, so its consumption becomes final before the
							// CommunicationException is thrown.
							localTxContext_.Commit();
						}

						Exception closeEx =
						  ExceptionHelper.Create(typeof(CommunicationException), "POISON_MESSAGE_WCFCH0320", new object[] { via_.OriginalString, xmsMsg.JMSMessageID },
							trace_, null, e);

						if (trace_.EntryEnabled) trace_.throwBlock("ReceiveInternal(TimeSpan,out Message)", closeEx, 4);
						throw closeEx;
					}
				}
			}

			if (trace_.DebugEnabled)
			{
				trace_.Debug("Return message: ", message);
			}

			if (trace_.EntryEnabled) trace_.Exit("ReceiveInternal(TimeSpan,out Message)", ret, 2);
			return ret;
		}

		private bool EndReceiveInternal(IAsyncResult result, out Message message, out string timeout)
		{
			if (trace_.EntryEnabled) trace_.Entry("EndReceiveInternal(IAsyncResult,out Message,out String)", result, "message : out", "timeout : out");

			// Idle states
			bool ret = false;

			// Only the idle AsyncResult made while closed or closing reaches this branch; a real
			// operation returns an AsyncTimedResult, so the order of these two type checks
			// matters.
			if (!(result is AsyncTimedResult) && result is AsyncResult)
			{
				((AsyncResult)result).End();
				timeout = null;
				message = null;
				ret = true;
			}
			else
			{
				Exception asyncEx;

				object state = asyncIOHelper_.EndAsync(result, out asyncEx, out timeout);

				// Checks for timeout and throws the apt exception
				XmsChannelHelper.CheckExceptionAndTimeout(OperationType.RECEIVE, asyncEx, null, via_.OriginalString);

				// The operation's own timeout is checked after the exception check is given null,
				// so a timeout comes back as false here rather than being thrown.
				if (null != timeout)
				{
					// We timedout
					message = null;
					ret = false;
				}
				else
				{
					if (null != state && !(state is Message))
					{
						// We are expecting a Message object result.
						FFDCHelper.WriteFFST("XmsInputChannel.EndReceiveInternal", "WCF004002", this, //ffdc probeid
						  new object[] { state }); //ffdc parms
					}
					// The idle path and a successful receive both return true, so a true result
					// with a null message means the channel was closed, not that it timed out.
					message = (Message)state;
					ret = true;
				}
			}

			if (trace_.DebugEnabled)
			{
				trace_.Debug("Return message: ", message);
				trace_.Debug("Return timeout: ", timeout);
			}

			if (trace_.EntryEnabled) trace_.Exit("EndReceiveInternal(IAsyncResult,out Message,out String)", ret);
			return ret;
		}

		protected void CloseInternal(Boolean throwExceptions, Boolean allowTransactionalWorkToComplete)
		{
			try
			{
				lock (thisLock_)
				{
					// Remove reference to the session - last call should RealClose().
					if (xmsReceiveSessionResourceActive_)
					{
						xmsReceiveSessionResourceActive_ = false;
						xmsReceiveSessionResource_.RemoveReference(throwExceptions);
					}

					if (null != localTxContext_)
					{
						localTxContext_.Close(allowTransactionalWorkToComplete);
					}
				}
			}
			catch (Exception e)
			{
				// Abort and a failed open pass false, so cleanup errors on those paths are only
				// traced and cannot hide the original failure.
				if (throwExceptions)
				{
					Exception ce = ExceptionHelper.Create(typeof(CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] { via_.OriginalString }, trace_, null, e);
					throw ce;
				}

				if (trace_.DebugEnabled)
				{
					trace_.Debug("Exception ignored", e);
				}
			}
		}
		#endregion
	}
}
