namespace IBM.XMS.WCF
{
	using System;
	using System.Collections;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
    using System.Threading;

	using IBM.XMS.WCF.NLS;

	/// <summary>
	///
	/// </summary>
	public class ReplyHelper
	{
		// This is static, since all object instances will require tracing and the
		// expense of creating an instance of this object per object is not warrented
		private static TraceHelper trace_ = new TraceHelper(typeof(ReplyHelper));

		// LOCK object(s)
		private object stateLock_ = new object();

		// Input variables
		private IMessageConsumer xmsConsumer_;
		private MessageEncoder encoder_;
		private BufferManager bufferManager_;
		private IRequestChannel parent_;

		// State variables
		private Thread workerThread_;
		private Exception threadExitException_;
		private Hashtable requestors_;

		/// <summary>
		///
		/// </summary>
		/// <param name="parent">IRequestChannel</param>
		/// <param name="xmsConsumer">IMessageConsumer</param>
		/// <param name="encoder">MessageEncoder</param>
		/// <param name="bufferManager">BufferManager</param>
		public ReplyHelper(IRequestChannel parent, IMessageConsumer xmsConsumer, MessageEncoder encoder, BufferManager bufferManager)
		{
			if (trace_.EntryEnabled) trace_.Entry("<init>ReplyHelper(IRequestChannel,IMessageConsumer,MessageEncoder,BufferManager)", new object[] { parent, xmsConsumer, encoder, bufferManager });

			parent_ = parent;
			xmsConsumer_ = xmsConsumer;
			encoder_ = encoder;
			bufferManager_ = bufferManager;

			// Create the Requestor list
			Hashtable table = new Hashtable();
			// The wrapper makes single operations thread-safe, so the reply thread can index it
			// without stateLock_. Add and Remove still take stateLock_, so they cannot interleave
			// with the final failure pass.
			requestors_ = Hashtable.Synchronized(table);

			// Create the Worker Thread
			workerThread_ = new Thread( new ThreadStart(Run) );
			// A background thread does not keep the process alive, so a Receive still blocked at
			// shutdown does not stop the process from exiting.
			workerThread_.IsBackground = true;
			workerThread_.Name = GetType() + " ReplyThread";
			workerThread_.Start();

			if (trace_.EntryEnabled) trace_.Exit("<init>ReplyHelper(IRequestChannel,IMessageConsumer,MessageEncoder,BufferManager)");
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="correlId">string</param>
		/// <param name="requestor">AsyncTimedResult</param>
		public void AddRequester(string correlId, AsyncTimedResult requestor)
		{
			if (trace_.EntryEnabled) trace_.Entry("AddRequester(String,AsyncTimedResult)", new object[] { correlId, requestor });

			try
			{
				lock (stateLock_)
				{
					// Check the state before adding in a requestor
					if (threadExitException_ != null)
					{
						if (trace_.EntryEnabled) trace_.throwBlock("AddRequester(String,AsyncTimedResult)", threadExitException_);
						// Once the reply thread has ended with an error, every later request fails
						// at once with that same exception.
						throw threadExitException_;
					}

					// A duplicate correlation id throws ArgumentException. That is caught below
					// and only logged, so the second requester is not registered and gets no reply
					// from this thread.
					requestors_.Add(correlId, requestor);
				}
			}
			catch (ArgumentException)
			{
				// This case can occur if the XMS incicates the same
				// identifier for two requests (which was possible
				// in the early stages of testing).
				//   - this exception must be logged, but allows the operation to continue
				//     since this is a user issue
				FFDCHelper.WriteFFST("ReplyHelper.AddRequestor",
					"WCF011001", this, new object[]
					{
						correlId,
						requestor
					});
			}

			if (trace_.EntryEnabled) trace_.Exit("AddRequester(String,AsyncTimedResult)");
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="correlId">string</param>
		public void RemoveRequester(string correlId)
		{
			if (trace_.EntryEnabled) trace_.Entry("RemoveRequester(String)", new object[] { correlId });

			lock (stateLock_)
			{
				requestors_.Remove(correlId);
			}

			if (trace_.EntryEnabled) trace_.Exit("RemoveRequester(String)");
		}

		/// <summary>
		///
		/// </summary>
		private void Run()
		{
			if (trace_.EntryEnabled) trace_.Entry("Run()");

			Exception firstException = null;

			try
			{
				while (true)
				{
					IMessage xmsMessage = null;
					try
					{
						xmsMessage = xmsConsumer_.Receive();
					}
					catch (Exception e)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("Run(object)", e, 1);
						firstException = e;
						// A failing Receive ends the loop. The finally block then fails every
						// waiting requester with this exception.
						break;
					}

					// A null message is skipped and the loop calls Receive again.
					if (xmsMessage != null)
					{
						// The entry is read but not removed, so removal is left to
						// RemoveRequester. A second reply with the same id would complete the same
						// requester again.
						AsyncTimedResult requestor = (AsyncTimedResult)requestors_[xmsMessage.JMSCorrelationID];
						if (requestor != null)
						{
							try
							{
								XmsChannelHelper.ValidateXMSReplyMessage(xmsMessage, parent_.Via.OriginalString);
								Message message = XmsChannelHelper.ConvertToWCFMessage(xmsMessage, encoder_, bufferManager_);

								if (trace_.DebugEnabled) TraceHelper.WcfResponseReceived(message);

								requestor.SetCompletedAsSuccess(message, false);
							}
							catch (Exception e)
							{
								if (trace_.EntryEnabled) trace_.catchBlock("Run(object)", e, 2);

								// Transform the exception for the requestor
								Exception e2 = ExceptionHelper.Create(
									typeof(CommunicationException),
									"BAD_REPLY_MSG_WCFCH0318",
									new object[] { parent_.Via.OriginalString },
									trace_, this, e);
								requestor.SetCompletedAsFailure(e2, false);
							}
						}
						else
						{
							// Replies for requesters that were already removed, for example after
							// a timeout, are dropped here.
							if (trace_.DebugEnabled) trace_.Debug("WARNING - Reply received with no requestor matching the correlID", xmsMessage.JMSCorrelationID);
						}
					}
				}
			}
			catch (IllegalStateException e)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("Run(object)", e, 3);
				// Do nothing.
				//  Event indicates that the Reply Actionor has already been
				//  terminated by another thread
			}
			catch (Exception e)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("Run(object)", e, 4);
				firstException = e;
			}
			finally
			{
				Hashtable table;
				lock (stateLock_)
				{
					// Prevent equeues while we're failing the IORs
					table = (Hashtable)(requestors_.Clone());

					if (firstException != null)
					{
						// Set the final exception
						foreach (AsyncTimedResult requestor in table.Values)
							requestor.SetCompletedAsFailure(firstException, false);
						threadExitException_ = firstException;
					}
					else
					{
						// With no recorded error (an IllegalStateException from the loop), waiters
						// complete with a null message and threadExitException_ stays null, so
						// AddRequester still accepts new requests.
						foreach (AsyncTimedResult requestor in table.Values)
							requestor.SetCompletedAsSuccess(null, false);
					}
				}
			}
		}
	}
}
