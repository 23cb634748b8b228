namespace IBM.XMS.SIB.Comms.Client
{
    using System;
    using System.Threading;

    using IBM.XMS.Util;
    using IBM.XMS.Formats.MFP;
    using IBM.XMS.SIB;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
    using IBM.XMS.Core;

    /// <summary>
    /// A proxy object for BifurcatedConsumerSession that links the Java runtime 
	/// component with the CAT component.
    /// </summary>      
	internal class BifurcatedConsumerSessionProxy : DestinationSessionProxy,
		IBifurcatedConsumerSession {
  
		/// Trace utility
		private static readonly TraceComponent tc = Tr.Register(typeof(BifurcatedConsumerSessionProxy),
								  CommsConstants.MSG_GROUP,
								  CommsConstants.MSG_BUNDLE);
        
		private ReaderWriterLock closeLock_;

		private NLSHelper nls_ = BifurcatedConsumerSessionProxy.tc.NLSHelper; 

        /// <summary>
        /// Construct a new BifurcatedConsumerSessionProxy
        /// </summary>
        /// 
        /// <param name="con">The JFAP <code>Conversation</code> to use for wire 
        /// communication</param>
        /// <param name="cp">The parent <code>ConnectionProxy</code></param>        
        /// <param name="buf">Data about this ConsumerSession from server</param>     
		public BifurcatedConsumerSessionProxy(IConversation con, ConnectionProxy cp, 
			IByteBuffer buf) : base(con, cp) 
        {

			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "BifurcatedConsumerSessionProxy");
			}
            
            // The session id must be inflated before any request, because every request writes
            // ProxyId and reading it unset throws.
            InflateData(buf);
			// The lock is shared with the parent connection, so reader locks held here block the
			// connection's writer-side close and vice versa.
			closeLock_ = cp.CloseLock;            

			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "BifurcatedConsumerSessionProxy");
			}                         
        }
        
		/// <summary>
		/// Delete specified message(s) under a transaction.
		/// </summary>
		///
		/// <param name="msgHandles">SIMessageHandle[]
		/// An array of JFAP handles of the messages.</param>
		/// <param name="tran">The transaction handle of Transactions classes. 
		/// Null if the transaction is NONE.</param>
		///
		/// <exception cref="SIException">
		/// The exception is thrown when 
		/// (1) Failed in processing JFAP protocol
		/// (2) Server side exception.
		/// </exception>
		///
		/// <exception cref="SIConnectionDroppedException">The exception
		/// thrown when connection is lost at the server side.</exception>
		///
		/// <exception cref="SISessionUnavailableException">
		/// The exception is thrown when the sesson has been closed, 
		/// either by a call to close or due to some error on the server.
		/// </exception>
		///
		/// <exception cref="SIResourceException">Failure due to communication error
		/// with the ME.</exception>
		public virtual void DeleteSet(SIMessageHandle[] msgHandles, ISITransaction tran)
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "DeleteSet", (msgHandles.Length + " msg handles"), tran);
			}          
			
            // This ensures that we don't close the connection
            // while this operation is in progress
            closeLock_.AcquireReaderLock(-1);

			try 
            {
                
				CheckAlreadyClosed();

				// Worked size for two handles: 2 * (8 + uuid length) + 4 + 2 + 2 + 4; the last int
				// is the transaction id.
				int size = SIMessageHandleLength * msgHandles.Length + 
					SIZE_OF_INT +  //one integer for set size
					SIZE_OF_SHORT +  //one Short for connection object ID
					SIZE_OF_SHORT +  //one Short for proxy ID
					SIZE_OF_INT;

				// We add the length of the element representing the transactionid
				IByteBuffer buffer = GetByteBuffer(size);

				// Write out the common data to the request.
				buffer.WriteShort((short)this.ConnectionObjectId);
				buffer.WriteShort(ProxyId);

				// Write out the transaction id
				if (tran == null) {
					// Zero on the wire stands for no transaction.
					buffer.WriteInt(CommsConstants.NO_TRANSACTION);
				}
				else {
					// Only LocalTransactionProxy transactions are accepted; any other
					// implementation fails the cast.
					buffer.WriteInt(((LocalTransactionProxy)tran).TransactionId);
				}                            
				AppendHandlesToByteBuffer(msgHandles, buffer);

				// Flip switches the buffer from writing to reading so the exchange sends exactly
				// the bytes written.
				buffer.Flip();
				
				ReplyData data = RequestReplyExchange(buffer, JFAPSegmentType.DeleteSet, 
					MessagePriority.Medium, true);
                
				try {
					CheckCommandCompletionStatus(data, JFAPSegmentType.DeleteSetReply);
				}
				finally {
					// The reply buffer is released whether or not the completion check throws, so
					// a server error does not leak it.
					data.data.Release();
				}

			}
			finally {
				// Released in finally so a failed exchange never leaves the connection unable to
				// close.
				closeLock_.ReleaseReaderLock();
			}
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "DeleteSet");
			}
		}

		/// <summary>
		/// Browse specified messages from destination.
		/// </summary>
		///
		/// <param name="msgHandles">CWSIPMessage[]
		/// An array of JFAP handles of the messages.</param>
		///
		/// <returns>The CWISIPMessage[] of JFAP messages browsed</returns>
		///
		/// <exception cref="SIException">
		/// The exception is thrown when 
		/// (1) Failed in processing JFAP protocol
		/// (2) Server side exception.
		/// </exception>
		///
		/// <exception cref="SIConnectionDroppedException">The exception
		/// thrown when connection is lost at the server side.</exception>
		///
		/// <exception cref="SISessionUnavailableException">
		/// The exception is thrown when the sesson has been closed, 
		/// either by a call to close or due to some error on the server.
		/// </exception>
		///
		/// <exception cref="SIResourceException">Failure due to communication error
		/// with the ME.</exception>
		public virtual ISIBusMessage[] ReadSet(SIMessageHandle[] msgHandles) 
        {

			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "ReadSet", (msgHandles.Length + " msg handles"));
			}
            
			ISIBusMessage[] msgSiSet = null;
            
			// This ensures that we don't close the connection while this operation
			// is in progress
			closeLock_.AcquireReaderLock(-1);

			try 
            {
                                
				CheckAlreadyClosed();
                
				// No transaction id is written for a read, so the size carries one int fewer than
				// DeleteSet.
				int size = SIMessageHandleLength * msgHandles.Length + 
					SIZE_OF_INT +  //one integer for set size
					SIZE_OF_SHORT +  //one Short for connection object ID
					SIZE_OF_SHORT;  //one Short for proxy ID

				IByteBuffer buffer = GetByteBuffer(size);
				
				// Write out the common data to the request.
				buffer.WriteShort((short)this.ConnectionObjectId);
				buffer.WriteShort(ProxyId);

				AppendHandlesToByteBuffer(msgHandles, buffer);
				
                buffer.Flip();
							
				ReplyData data = RequestReplyExchange(buffer, JFAPSegmentType.ReadSet, 
					MessagePriority.Medium, true);
                
				try 
                {
					CheckCommandCompletionStatus(data, JFAPSegmentType.ReadSetReply);
					
					IByteBuffer replyData = data.data;
					// The reply holds a count followed by that many length-prefixed messages.
					int setSize = ReadSetSize(replyData);

					msgSiSet = new ISIBusMessage[setSize];
					for (int i = 0; i < setSize; i++) 
					{                       
						msgSiSet[i] = GetJMOFromBuffer(replyData);                        
					}
				}
				finally {
					// Free the reply buffer
					data.data.Release();                
				}
			}
			finally {
				closeLock_.ReleaseReaderLock();				
				if (tc.EntryEnabled) 
                {
					Tr.Exit(tc, "ReadSet");			
				}
			}
			return msgSiSet;
		}
       
		/// <summary>
		/// Browses and removes from the unlocked queue the first Jetstream message 
        /// with given handles, and returns its SI object representation.
		/// </summary>
		///
		/// <returns>The CWSIPMessage[] of JFAP messages browsed and removed from 
		/// unlocked queue</returns>
		///
		/// <exception cref="SIException">
		/// The exception is thrown when 
		/// (1) Failed in processing JFAP protocol
		/// (2) Server side exception.
		/// </exception>
		///
		/// <exception cref="SIConnectionDroppedException">The exception
		/// thrown when connection is lost at the server side.</exception>
		///
		/// <exception cref="SISessionUnavailableException">
		/// The exception is thrown when that broker left the bus.
		/// </exception>
		///
		/// <exception cref="SIResourceException">Failure due to communication error
		/// with the ME.</exception>
		public virtual ISIBusMessage[] ReadAndDeleteSet(SIMessageHandle[] msgHandles, 
			ISITransaction tran) 
        {

			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "ReadAndDeleteSet", (msgHandles.Length + " msg handles"), tran);
			}
            
			ISIBusMessage[] msgSiSet = null;
            
			// This ensures that we don't close the connection while this operation is 
			// in progress
			closeLock_.AcquireReaderLock(-1);

			try 
            {
                
				CheckAlreadyClosed();

				// Same layout as DeleteSet: ids, transaction id, then the handle list.
				int size = SIMessageHandleLength * msgHandles.Length + 
					SIZE_OF_INT +  //one integer for set size
					SIZE_OF_SHORT +  //one Short for connection object ID
					SIZE_OF_SHORT +  //one Short for proxy ID
					SIZE_OF_INT;

				IByteBuffer buffer = GetByteBuffer(size);
				
				// Write out the common data to the request.
				buffer.WriteShort((short)this.ConnectionObjectId);
				buffer.WriteShort(ProxyId);

				// Write out the transaction id
				if (tran == null) {
					buffer.WriteInt(CommsConstants.NO_TRANSACTION);
				}
				else {
					buffer.WriteInt(((LocalTransactionProxy)tran).TransactionId);
				}                            
				AppendHandlesToByteBuffer(msgHandles, buffer);

                buffer.Flip();

				ReplyData data = RequestReplyExchange(buffer, JFAPSegmentType.ReadAndDeleteSet, 
					MessagePriority.Medium, true);
                
				try 
                {
					CheckCommandCompletionStatus(data, JFAPSegmentType.ReadAndDeleteSetReply);
					IByteBuffer replyData = data.data;
					int setSize = ReadSetSize(replyData);
                    msgSiSet = new ISIBusMessage[setSize];
                    for (int i = 0; i < setSize; i++) 
                    {
                        msgSiSet[i] = GetJMOFromBuffer(replyData);                        
                    }
				}
				finally {                    
					// Free the reply buffer
					data.data.Release();                
				}
			}
			finally {
				closeLock_.ReleaseReaderLock();
				if (tc.EntryEnabled) 
                {
					Tr.Exit(tc, "ReadAndDeleteSet");
				}
			}
			return msgSiSet;
		}
        
		/// <summary>
		/// Unlock specified set of messages. Messages will be put back at the head 
        /// of the unlocked queue. No change in the order of the messages.
		///
		/// This is an asynchronous operation.
		/// </summary>
		///
		/// <param name="msgHandles">CWSIPMessage[]
		///  An array of JFAP handles of the messages.</param>
		///
		/// <exception cref="SIException">
		/// The exception is thrown when 
		/// (1) Failed in processing JFAP protocol
		/// (2) Server side exception.
		/// </exception>
		///
		/// <exception cref="SIConnectionDroppedException">The exception
		/// thrown when connection is lost at the server side.</exception>
		///
		/// <exception cref="SISessionUnavailableException">
		/// The exception is thrown when that broker left the bus.
		/// </exception>
		///
		/// <exception cref="SIResourceException">Failure due to communication error
		/// with the ME.</exception>
		public virtual void UnlockSet(SIMessageHandle[] msgHandles) 
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "UnlockSet", (msgHandles.Length + " msg handles"));
			}
            
			// This ensures that we don't close the connection while this operation is in progress
			closeLock_.AcquireReaderLock(-1);

			try 
            {
				CheckAlreadyClosed();
                
				// Layout matches ReadSet: connection id, proxy id, then the count and handles.
				int size = SIMessageHandleLength * msgHandles.Length + 
					SIZE_OF_INT +  //one integer for set size
					SIZE_OF_SHORT +  //one Short for connection object ID
					SIZE_OF_SHORT;  //one Short for proxy ID


				IByteBuffer buffer = GetByteBuffer(size);
				
				// Write out the common data to the request.
				buffer.WriteShort((short)this.ConnectionObjectId);
				buffer.WriteShort(ProxyId);

				AppendHandlesToByteBuffer(msgHandles, buffer);

                buffer.Flip();			
                
				ReplyData data = RequestReplyExchange(buffer, JFAPSegmentType.UnlockSet, 
					MessagePriority.Medium, true);
                
				try {
					CheckCommandCompletionStatus(data, JFAPSegmentType.UnlockSetReply);
				}
				finally {                    
					// Free the reply buffer
					data.data.Release();                
				}
			}
			finally {
				closeLock_.ReleaseReaderLock();
			}
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "UnlockSet");
			}
		}
        

        /// <summary>
		/// Override the super class Close method to close the Session object.
		/// </summary>
        /// 
        /// <exception cref="SIResourceException">
		/// A problem with the messaging server has occurred. 
        /// </exception>
        /// 
        /// <exception cref="SIConnectionUnavailableException">The communication link with 
        /// the messaging server is already closed.
        /// Thrown if communications have been terminated as a result of an error.
        /// </exception>
        /// 
        /// <exception cref="SIConnectionLostException">The communication link 
		/// has been lost while communicating with the server. The link may eventually recover. 
        /// The underlying cause may be a messaging server that fails or ends.
		/// </exception>
        /// 
        /// <exception cref="SILimitExceededException">Unable to send
		/// outbound user data to a messaging server because the size of the data is too big. 
        /// Data in 'user data' fields is deemed to have increased in size when re-written as 
        /// a valid Message Object.
        /// This exception is not thrown in the Send Only case.
        /// </exception>
		/// 
		/// <exception cref="SIConnectionDroppedException">The communication link with the
		/// messaging server is already closed.
		/// Thrown if communications have been completed normally.
        /// </exception>
        /// 
        /// <exception cref="SISessionUnavailableException">The system has
        /// restricted access to a particular Destination.
        /// </exception>
		///
		/// <exception cref="SIImplicitCreationFailedException">
        /// Implicit creation of destination has failed because no
        /// destination template was found that corresponds to destination Name and Discriminator.
        /// In this case destination Name and Discriminator are contained within this
        /// SIDestinationAddress.
        /// </exception>
		///
		/// <exception cref="SINotAuthorizedException">
        /// Permission to perform some API operation is not authorized.
		/// </exception>
		///
		/// <exception cref="SISessionDroppedException">The session has
		/// been closed due to an internal error or a meCondition that was
		/// notified to the reciever's ExceptionListener.
		/// </exception>
		public override void Close() 
        {
		
            if(tc.EntryEnabled) 
            {
                Tr.Entry(tc, "Close");
            }
            
            // Closing an already closed session is a no-op with no server flow.
            if(!IsClosed) 
            {
                try 
                {
                    int size = 
                        BifurcatedConsumerSessionProxy.SIZE_OF_SHORT + //one Short for ConnectionObjectID
                        BifurcatedConsumerSessionProxy.SIZE_OF_SHORT; //one Short for Proxy ID;
                
                    // The writer lock waits for every in-flight set operation holding a reader
                    // lock to finish before the close request is sent.
                    closeLock_.AcquireWriterLock(Timeout.Infinite);

                    IByteBuffer buffer = GetByteBuffer(size);
				
                    // Write out the common data to the request.
                    buffer.WriteShort((short)this.ConnectionObjectId);
                    buffer.WriteShort(ProxyId);

                    buffer.Flip();
                
                    ReplyData data = RequestReplyExchange(buffer, JFAPSegmentType.CloseConsumerSess,
                        MessagePriority.Medium, true /* Flush immediately */);
                    try 
                    {
                        CheckCommandCompletionStatus(data, 
                            JFAPSegmentType.CloseConsumerSessReply);
                    }
                    finally 
                    {
                        // Release the reply buffer
                        data.data.Release();                
                    }
                    // The session is only marked closed after the server confirms; a failed close
                    // leaves it open so it can be retried.
                    Closed = true;
                }
                finally
                {
                    // This runs even when the acquire itself was not reached, as when the size
                    // computation or a throw precedes it.
                    this.closeLock_.ReleaseWriterLock();
                }

            }

            if(tc.EntryEnabled) 
            {
                Tr.Exit(tc, "Close");
            }
        }

        private ISIBusMessage GetJMOFromBuffer(IByteBuffer buf) 
        {
            if (tc.EntryEnabled) 
            {
                Tr.Entry(tc, "GetJMOFromBuffer", buf);
            }

            ISIBusMessage msg = null;
            
            long messageLength = buf.ReadLong();
            try 
            {
                // The declared length must fit in the bytes left in the backing array; a negative
                // or oversized value from the wire is rejected before the int cast.
                if (messageLength < 0 || messageLength > buf.ByteArray.Length - buf.Position)
                {
                    throw new ArgumentOutOfRangeException("messageLength");
                }
                int jetstreamMessageSize = (int)messageLength;
                msg = Formats.MFP.SIB.JsMessageFactory.Instance.CreateInboundJsMessage(
                    buf.ByteArray,
                    buf.Position,
                    jetstreamMessageSize);
                // The position is advanced past the message so the next call reads the following
                // length prefix.
                buf.Position = buf.Position + jetstreamMessageSize;
            }
            catch (Exception e) 
            {
                FFDCFilter.ProcessException(e, 
                    "BifurcatedConsumerSessionProxy", "GetJMOFromBuffer#1", this);
                // Any decode failure, including the range check above, is reported as a lost
                // connection.
                throw new SIConnectionLostException(
                    nls_.FormatResString("UNABLE_TO_CREATE_JSMESSAGE_SICO1028", e));
            }

            if (tc.EntryEnabled) 
            {
                Tr.Exit(tc, "GetJMOFromBuffer");
            }
            return msg;
        }

        private int ReadSetSize(IByteBuffer buf)
        {
            int setSize = buf.ReadInt();
            int available = buf.ByteArray.Length - buf.Position;
            // Each message needs at least an 8-byte length prefix, so a count above remaining / 8
            // cannot be valid and would otherwise size a huge array; for 80 bytes left, at most
            // 10.
            if (setSize < 0 || setSize > available / SIZE_OF_LONG)
            {
                throw new SIConnectionLostException(
                    nls_.FormatResString("UNABLE_TO_CREATE_JSMESSAGE_SICO1028",
                        new ArgumentOutOfRangeException("setSize")));
            }
            return setSize;
        }

        private int SIMessageHandleLength 
        {
            get 
            {
                // systemMessageValue is a long
                // systemMessageSourceUuid is SIBUuidLength
                return SIZE_OF_LONG + SIZE_OF_SIBUUID;
            }
        }
     
        private void AppendHandlesToByteBuffer(SIMessageHandle[] siMsgHandles, 
            IByteBuffer buffer) 
        {
            
            // The count is written first and must match the number of handles that follow.
            buffer.WriteInt(siMsgHandles.Length);

            for (int i=0; i<siMsgHandles.Length; i++)
            {
                // Only JsMessageHandle instances are supported; other handle types fail the cast.
                JsMessageHandle handle = (JsMessageHandle)siMsgHandles[i];
                buffer.WriteLong(handle.SystemMessageValue);
                buffer.Write(handle.SystemMessageSourceUuid.ToByteArray());
                if (tc.DebugEnabled) 
                {
                    Tr.Debug(tc, "message handle: " + siMsgHandles[i]);
                }

            }
            
        }

    }
}
