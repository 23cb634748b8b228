using System;
using IBM.XMS.Core;
using IBM.XMS.SIB.Comms;
using IBM.XMS.SIB.Comms.Client;
using IBM.XMS.SIB.Comms.Client.ProxyQueue;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.SIB.Comms.Client
{
  /// <summary>
  /// This class receives data on a conversation
  /// </summary>
  internal class ProxyReceiveListener : IConversationReceiveListener
  {
    #region Private Members

    /// <summary>
    /// Trace
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register( typeof( ProxyReceiveListener ),
                                                             "XmsSibComms",
                                                             "IBM.XMS.NLS.CWSICMessages"
                                                           );

    /// <summary>
    /// NLS reference
    /// </summary>
    private static readonly NLSHelper nls = tc.NLSHelper;

    #endregion

    #region IReceiveListener Members

    /// <summary>
    /// Called when a bad eye catcher is received. No buffer is supplied.
    /// </summary>
    /// <returns>Always null</returns>
    public IByteBuffer OnBadEyeCatcherReceived()
    {
      return null;
    }


    /// <summary>
    /// Called when new data is received along along a conversation.
    /// Processes the data and releases the IByteBuffer back to the
    /// pool.
    /// <p><b>BufferTypeHint: </b>
    /// This is the type of buffer used to receive the data.
    /// <p><b>PooledBufferHint: </b>
    /// Indicates whether the buffer was obtained from the CommsByteBufferPool.
    /// If the receive listener does not wish the buffer to be pooled this should
    /// be false.
    /// </summary>
    /// <param name="data">The buffer containing the data received.</param>
    /// <param name="segmentType">Uniquely identifies the JFAP segment type
    /// indicating the messages contained in the buffer.</param>
    /// <param name="requestNumber">The unique request number indentifying this
    /// exchange.</param>
    /// <param name="priority">The priority</param>
    /// <param name="pooledBufferHint">If the buffer was obtained from a pool</param>
    /// <param name="partOfExchange">Indicates whether this buffer constitutes part of a JFAP exchange</param>
    /// <param name="state">The context object passed in on the request</param>
    /// <param name="conversation">IConversation passed in on the request</param>
    public void OnNewData( IByteBuffer data, JFAPSegmentType segmentType,
                           ushort requestNumber, IoPriority priority,
                           IConversation conversation, bool pooledBufferHint,
                           bool partOfExchange, Object state
                         )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "OnNewData() " );

      if( tc.DebugEnabled ) Tr.Debug( tc, "OnNewData() : Params : " +
                                          "data = " + data +
                                          ", segmentType = "  + segmentType +
                                          ", requestNumber = " + requestNumber +
                                          ", priority = " + priority +
                                          ", pooledBufferHint = " + pooledBufferHint +
                                          ", partOfExchange = " + partOfExchange +
                                          ", conversation = " + conversation );
      
      // Defaults to releasing the buffer after dispatch; only the message cases hand ownership on
      // and clear it.
      bool release = true;

      // Every segment type not listed below is treated as a protocol mismatch and the conversation
      // is closed.
      switch( segmentType )
      {
        case JFAPSegmentType.AsyncMessage:
        {
          if( tc.DebugEnabled )
            Tr.Debug( tc, "OnNewData() : Received an Async Message" );
          // Set release to false because the buffer will be released as part
          // of processing the message.
          release = false;
          // Async messages carry a last-in-batch flag, so asyncMessage is true here and read ahead
          // is off.
          ProcessMessage( data, true, false, conversation );
          break;
        }
        case JFAPSegmentType.BrowseMessage:
        {
          if( tc.DebugEnabled )
            Tr.Debug( tc, "OnNewData() : Receive a Browse Message" );
          // Set release to false because the buffer will be released as part
          // of processing the message.
          release = false;
          // Browse messages carry no last-in-batch flag; ProcessMessage then reads one fewer short
          // from the header.
          ProcessMessage( data, false, true, conversation );
          break;
        }
        case JFAPSegmentType.ProxyMessage:
        {
          if( tc.DebugEnabled )
            Tr.Debug( tc, "OnNewData() : Received a Proxy message." );
          // Set release to false because the buffer will be released as part
          // of processing the message.
          release = false;
          // Proxy messages take the same path as browse messages, with no last-in-batch flag.
          ProcessMessage( data, false, true, conversation );
          break;
        }
        case JFAPSegmentType.EventOccurred:
        {
          if( tc.DebugEnabled )
            Tr.Debug( tc, "OnNewData() : Received an Event message." );

          // Process the event and then release the buffer.
          ProcessEvent( data, conversation );
          break;
        }
        case JFAPSegmentType.ConnectionInfo:
        {
          if( tc.DebugEnabled )
            Tr.Debug( tc, "OnNewData() : Received a Connection Info message." );

          // Process the connection info and then release the buffer.
          ProcessConnectionInfo( data, conversation );
          break;
        }
        case JFAPSegmentType.SendSchemaNoReply:
        {
          if( tc.DebugEnabled )
            Tr.Debug( tc, "OnNewData(): Received a message schema." );

          // Process the schema and then release the buffer.
          ProcessSchema( data, conversation );
          break;
        }
        default:
        {
          // Just log and connection lost here.This generally means that we are out
          // of step with the ME so break the connection.
          // Connection Lost is handled by calling the OnError interface. We also 
          // need to solicit it from the underlying conversation
          String commsConnectionInfo = ((ClientConversationState)conversation.Attachment).CommsConnection.ConnectionInfo;

          // Shows both the enum name and its hex value so that an unnamed segment type can still
          // be identified in the trace.
          String segmentTypeRepresentation = segmentType + " (" + 
            segmentType.ToString("X") + ")";

          String text = nls.FormatResString("UNEXPECTED_MESS_RECVD_CWSCO1010", 
            new Object[]{segmentTypeRepresentation, commsConnectionInfo});
          // The exception is built only to produce the message text; it is not thrown or passed
          // on.
          new SIConnectionLostException( text );

          if( tc.DebugEnabled ) Tr.Debug( tc, "OnNewData() : "+text );

          try
          {
            // Closing the conversation is how the connection-lost handling is started; a failure
            // to close is recorded and then swallowed.
            conversation.Close();
          }
          catch( SIConnectionLostException ex )
          {
            FFDCFilter.ProcessException( ex, 
                                         "IBM.XMS.SIB.Comms.Client.ProxyReceiveListener.OnNewData",
                                         "XMS_SIBCOMMS_18",
                                         this 
                                       );
            if( tc.DebugEnabled ) Tr.Debug( tc, "OnNewData() : "+ex.Message );
          }
          break;
        }
      }

      // The buffer was a pool buffer so release it back to the pool.
      if ( pooledBufferHint )
      {
        // The buffer is released only when it came from the pool and no message case took
        // ownership of it. Without the pool hint the buffer is never released here.
        if( release )
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "OnNewData() : Releasing IByteBuffer" );
          data.Release();
        }
      }

      if( tc.EntryEnabled ) Tr.Exit( tc, "OnNewData() " );
    } // onNewData.


    /// <summary>
    /// This method is called when there is a problem on the receive side of
    /// the conversation.
    /// The exception CommsException will normally be passed to this method with
    /// its "inConversation" value set to true.
    /// </summary>
    /// <param name="exception">Details of the problem that occurred.</param>
    /// <param name="segmentType">Uniquely identifies the JFAP segment type
    /// indicating the messages contained in the buffer.</param>
    /// <param name="requestNumber">The unique request number identifying this
    /// exchange.</param>
    /// <param name="priority">The priority</param>
    /// <param name="conversation">IConversation passed in on the request</param>
    /// <param name="state">The context object passed in on the request</param>
    public void OnError(SIConnectionLostException exception, JFAPSegmentType segmentType,
                        ushort requestNumber, IoPriority priority, IConversation conversation,
                        Object state
                       )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "OnError() " );

      if( tc.DebugEnabled )
      {
        String segmentTypeRep = String.Format( "SegmentType : {0} = {1} (0x{2}",
                                               segmentType,
                                               segmentType.ToString( "d" ),
                                               segmentType.ToString( "X" )
                                             );
        Tr.Debug( tc, "OnError() : Received an error :" );
        Tr.Debug( tc, String.Format( "Params : segmentType = {0}, requestNumber = {1}, " +
                                     "priority = {2}, conversation = {3}",
                                     segmentTypeRep, requestNumber, priority, conversation
                                   )
                );
        Tr.Debug( tc, "Primary exception " + exception.Message );
      }

      // A null conversation or null attachment means there is no connection to notify, so the
      // error is only traced.
      if( conversation != null )
      {
        ClientConversationState state1 = (ClientConversationState)conversation.Attachment;
        if( state1 != null )
        {
          // Just as a connection lost exception occurred where the conversation 
          // found out the connection had been lost while listening for data. 
          // The information was passed up via the OnError method of this class. 
          // Call InvokeCallback with an error while Listening event. 
          // This will inform users of the comms connection that there is a 
          // communications error.
          // Obtain the connection.
          ISICoreConnection conn = state1.ISICoreConnection;
          // No session is passed, and the event id routes this to CommsFailure on each listener.
          InvokeCallback( conn, null, exception, EventId.JFAPInternalError );
        }
      }

      if( tc.EntryEnabled ) Tr.Exit( tc, "OnError() " );
    } //onError


    #endregion

    #region Private methods

    /// <summary>
    /// Deals with the incoming Messages
    /// Adds the data in the received buffer to the proxy queue associated with the
    /// incoming message.  If there is no matching proxy queue the data is discarded.
    /// The buffer must not be released, this is handled by the onNewData method
    /// in this class when the entire exchange message is sent.
    /// </summary>
    /// <param name="data">The incoming buffer</param>
    /// <param name="asyncMessage">True if we are processing an async message</param>
    /// <param name="enableReadAhead">True if read ahead should be enabled</param>
    /// <param name="conversation">The conversation on which the data arrived</param>
    private void ProcessMessage( IByteBuffer data, 
                                 Boolean asyncMessage, 
                                 Boolean enableReadAhead, 
                                 IConversation conversation
                               )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "ProcessMessage() " );

      if ( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : Params : " +
                                           "data = " + data + ", asyncMessage = " +
                                           asyncMessage + ", enableReadAhead = " +
                                           enableReadAhead + ", conversation = " +
                                           conversation
                                     );
      try
      {
        // Get the connection object id which is not used in this layer.
        short connectionObjectId = data.ReadShort();
        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : ConnectionObjectId = "+connectionObjectId );

        // Get the client session id that enables us to locate the messages consumer
        short clientSessionId = data.ReadShort();
        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : clientSessionId = "+clientSessionId );

        Boolean lastInBatch = false;

        // Only async messages carry the last in batch flag.
        if ( asyncMessage ) 
        {
          short lastInBatchFlag = data.ReadShort();
          if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : lastInBatchFlag = "+lastInBatchFlag );
          // Only the value 1 marks the last message of a batch; any other value is read as false.
          if ( lastInBatchFlag == 1 ) lastInBatch = true;
        }

        // Get the batch size
        short messageBatch = data.ReadShort();
        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : messageBatch = "+messageBatch );

        // Get the length of the JfapSegment. Although we need to read it from the buffer
        // it is not used in the JfapSegment decoding.
        int messageLength = (int)data.ReadLong();
        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : messageLength = "+messageLength );

        // The remaining part of the buffer is processed in the Proxy queue
        if ( tc.DebugEnabled ) Tr.Debug( tc, "buffer position = "+data.Position );
        if ( tc.DebugEnabled ) Tr.Debug( tc, "buffer limit = "+data.Limit ); 

        // We need to find the correct Proxy queue which
        // was created when we accepted the ProxyQueueAttach.
        ClientConversationState ccs =
          (ClientConversationState)conversation.Attachment;

        IProxyQueueConversationGroup proxyQueueGroup =
          ccs.ProxyQueueConversationHGroup;

        // This conversation seems wrong. Throw an exception.
        if( proxyQueueGroup == null )
        {
          System.Exception noGroupEx = new System.Exception(
                      nls.FormatResString( "NO_PROXY_CONV_GROUP_CWSCO1011", new Object[0] ));
          if (tc.DebugEnabled) Tr.Debug( tc,
                             "ProcessMessage() : No proxy conversation group." );
          throw noGroupEx;
        }

        // The client session id is the key that picks the consumer's proxy queue within this
        // conversation group.
        IProxyQueue proxyQueue = proxyQueueGroup.Find( clientSessionId );

        // We found no matching proxy queue. Throw an exception.
        if( proxyQueue == null )
        {
          System.Exception noQueueEx = new System.Exception(
                            nls.FormatResString( "UNABLE_TO_FIND_PROXY_QUEUE_CWSCO1012", new Object[0] )
                            );
          if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessMessage() : " + noQueueEx.Message );
          throw noQueueEx;
        }

        // Just put the data into the proxy queue. Put takes care of most things here, the
        // data is then de-marshelled into the user data.
        proxyQueue.Put( data, messageBatch, lastInBatch );
      }
      finally
      {
        if( tc.EntryEnabled ) Tr.Exit( tc, "ProcessMessage() " );
      }
    } // ProcessMessage


    /// <summary>
    /// Processes a received event
    /// </summary>
    /// <param name="data">The data containing the exception</param>
    /// <param name="conversation">The conversation the data was received on</param>
    private void ProcessEvent( IByteBuffer data, IConversation conversation )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "ProcessEvent() " );

      if( tc.DebugEnabled )
      {
        String msg = String.Format( "ProcessEvent() : Params: data = {0}, conversation = {1}",
                                     data, conversation );
        Tr.Debug( tc, msg );
      }

      // Get the messageBatch. Not used in this layer.
      data.ReadShort();

      // Get the EventId
      EventId eventId = (EventId)data.ReadShort();

      try
      {
        // The cast to EventId accepts any short, so undefined values are filtered here and only
        // traced.
        if( System.Enum.IsDefined( typeof( EventId ), eventId ) )
        {
          // Test whether this is a ME Quiesce or Shutdown event
          if( eventId == EventId.MEQuiescing || eventId == EventId.METerminated )
          {
            if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessEvent() : Received an ME event" );
            // Get the ME conversation state
            ClientConversationState conversationState =
              (ClientConversationState)conversation.Attachment;
            // Obtain the connection
            ISICoreConnection coreConnection = conversationState.ISICoreConnection;
            String meName = coreConnection.MEName;

            // Inform the connection about the event
            InvokeCallback( coreConnection, null, null, eventId );

            // Retrieve all the conversations that share the same endpoint (link)
            // and check to see if they have the same MEName
            IConversation[] conversations = conversation.ConversationsSharingSameLink;

            // Other conversations on the same link are notified only when their MEName matches, so
            // they all hear the quiesce or terminate event once. The receiving conversation was
            // already notified above.
            for( int i = 0, size = conversations.Length; i < size; i++ )
            {
              if( conversations[ i ] != conversation )
              {
                conversationState = (ClientConversationState)conversations[ i ].Attachment;
                coreConnection = conversationState.ISICoreConnection;
                if( coreConnection.MEName.Equals( meName ) )
                {
                  // Inform the connection about the event
                  InvokeCallback( coreConnection, null, null, eventId );
                }
              }
            }
          }
          // Test whether it is an async exception. This will occur if a Proxy queue needed
          // to revert to a browse cursor but was unable to locate the first browsed message.
          else if( eventId == EventId.AsyncException )
          {
            if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessEvent() : Received an Async exception event." );
            try
            {
              // The proxy queue id comes before the exception data that GetException parses.
              short proxyQId = data.ReadShort();

              // Need to preserve these two fields to restore the buffers position, complicated.
              int index=data.Position;
              data.ReadShort(); // skipping invalid length
              CompletionCode exceptionId = (CompletionCode)(data.ReadShort());

              // reset the index
              data.Position = index;
              // recreate the exception by reading in its detail from the buffer.
              SIException exception = (SIException)JFAPCommunicator.GetException( data,
                                                                                 exceptionId );

              // Need to find the conversation group. Get that from the.
              IProxyQueueConversationGroup conversationGroup =
                ((ClientConversationState)conversation.Attachment).ProxyQueueConversationHGroup;

              // This conversation seems wrong.
              if( conversationGroup == null )
              {
                String msg = nls.FormatResString( "NO_PROXY_CONV_GROUP_CWSCO1011", new Object[0] );
                if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessEvent(): " + msg );
                System.Exception ex = new System.Exception( msg );
                throw ex;
              }

              // Find the Proxy queue.
              IProxyQueue proxyQueue = conversationGroup.Find( proxyQId );
              if( proxyQueue == null )
              {
                // The destination is not known so just log a message.
                String msg = nls.FormatResString( "UNABLE_TO_FIND_PROXYQUEUE_CWSCO1012", new Object[0] );
                System.Exception ex = new System.Exception( msg );
                if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessEvent() : " + ex );
                throw ex;
              }
              // Deliver the exception if the proxy queue belongs to an
              // asynchronous consumer.
              if( proxyQueue is IAsynchConsumerProxyQueue )
              {
                IAsynchConsumerProxyQueue proxyConsumerQueue = (IAsynchConsumerProxyQueue)proxyQueue;
                proxyConsumerQueue.DeliverException( exception );
              }
              else
              {
                if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessEvent()"+
                  " : Unable to deliver exception to proxy queue of type: "+
                  proxyQueue
                );
              }
            }
            catch( SIConnectionLostException ex )
            {
              FFDCFilter.ProcessException( ex,
                                      "IBM.XMS.SIB.Comms.Client.ProxyReceiveListener.ProcessEvent",
                                      "XMS_SIBCOMMS_19",
                                      this
                                      );
              if( tc.DebugEnabled )
                Tr.Debug( tc, "ProcessEvent() : " +
                              "Unable to parse exception details" + ex
                        );
            }
          }
        }
        else
        {
          if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessEvent(): Unknown exception id: " +
                                              eventId + "(" + eventId.ToString("X") + ")");
        }
      }
      finally
      {
        if ( tc.EntryEnabled ) Tr.Exit( tc, "ProcessEvent() " );
      }
    } // ProcessEvent

    /// <summary>
    /// Recreate an exception from a data buffer after identifying the comparable
    /// exception id.
    /// </summary>
    /// <param name="exceptionId">The completion code of the exception</param>
    /// <param name="message">The text explaining the exception</param>
    /// <returns>The exception object</returns>
    private SIException RecreateException( CompletionCode exceptionId, String message )
    {
      SIException exception = null;
      switch( exceptionId )
      {
        case CompletionCode.AuthenticationException:
          exception = new SIAuthenticationException( message );
          break;

        case CompletionCode.ConnectionDroppedException:
          exception = new SIConnectionDroppedException( message );
          break;

        case CompletionCode.ConnectionLostException:
          exception = new SIConnectionLostException( message );
          break;

        case CompletionCode.ConnectionUnavailableException:
          exception = new SIConnectionUnavailableException( message );
          break;

        case CompletionCode.DestinationLockedException:
          exception = new SIDestinationLockedException( message );
          break;

        case CompletionCode.DiscriminatorSyntaxException:
          exception = new SIDiscriminatorSyntaxException( message );
          break;

        case CompletionCode.DurableSubscriptionMismatchException:
          exception = new SIDurableSubscriptionMismatchException( message );
          break;

        case CompletionCode.DurableSubscriptionAlreadyExistsException:
          exception = new SIDurableSubscriptionAlreadyExistsException( message );
          break;

        case CompletionCode.DurableSubscriptionNotFoundException:
          exception = new SIDurableSubscriptionNotFoundException( message );
          break;

        case CompletionCode.InsufficientDataForFactoryTypeException:
          exception = new SIInsufficientDataForFactoryTypeException( message );
          break;

        case CompletionCode.InvalidDestinationPrefixException:
          exception = new SIInvalidDestinationPrefixException( message );
          break;

        case CompletionCode.LimitExceededException:
          exception = new SILimitExceededException( message );
          break;

        case CompletionCode.NotAuthorizedException:
          exception = new SINotAuthorizedException( message );
          break;

        case CompletionCode.SelectorSyntaxException:
          exception = new SISelectorSyntaxException( message );
          break;

        case CompletionCode.SessionDroppedException:
          exception = new SISessionDroppedException( message );
          break;

        case CompletionCode.SessionUnavailableException:
          exception = new SISessionUnavailableException( message );
          break;

        case CompletionCode.TemporaryDestinationNotFoundException:
          exception = new SITransactionException( message );
          break;

        case CompletionCode.ResourceException:
          exception = new SIResourceException( message );
          break;

        default:
          exception = new SIException( message );
          break;
      }
      return exception;
    } // RecreateException


    /// <summary>
    /// This method is used to inform callbacks interested in the connection
    /// that we have (or might have, as in the case of conversation state
    /// notification) a problem. This method is here rather
    /// then on the callback itself to ensure that no problems arise in the case
    /// where the callback is not unique to a connection.
    /// </summary>
    /// <param name="conn">The connection</param>
    /// <param name="session">The consumer session</param>
    /// <param name="exception">The exception to caused this interaction</param>
    /// <param name="eventId">The event</param>
    private void InvokeCallback( ISICoreConnection conn,
                                 IConsumerSession session,
                                 SIException exception,
                                 EventId eventId
                               )
    {
      // Does nothing when the connection is null. Each listener gets the same event in array
      // order.
      if( tc.EntryEnabled ) Tr.Entry( tc, "InvokeCallback() " );
      if( conn != null )
      {
        // Service the callback passing the exception and consumer session between them.
        ISICoreConnectionListener[] connectionListeners = conn.ConnectionListeners;
        for( int i = 0, size = connectionListeners.Length; i < size; i++ )
        {
          switch( eventId )
          {
            // Handle JFAP InternalError event.
            // We cannot call the conversation helper close method.
            // Just inform the connection that the core connection was lost. We are
            // in the process of breaking all connections to the physical link and
            // cleaning up, therefore the close method gets called by the receive
            // base code.
            case EventId.JFAPInternalError:
            {
              // The cast assumes that the JFAPInternalError event always comes with an
              // SIConnectionLostException or null, as OnError supplies.
              connectionListeners[ i ].CommsFailure( conn,
                                                    (SIConnectionLostException)exception );
              break;
            }
            // Handle a Me Quiescing event
            case EventId.MEQuiescing:
            {
              connectionListeners[ i ].MeQuiescing( conn );
              break;
            }
            // Handle a Me Shutdown event
            case EventId.METerminated:
            {
              connectionListeners[ i ].MeTerminated( conn );
              break;
            }
            // Handle an Async exception
            case EventId.AsyncException:
            {
              connectionListeners[ i ].AsynchronousException( session, exception );
              break;
            }
            default:
            {
              if( tc.DebugEnabled )
              {
                String msg = String.Format( "InvokeCallback(): Invalid event " +
                                           "id: {0} ({1}).", eventId,
                                            eventId.ToString( "X" )
                                          );
                Tr.Debug( tc, msg );
              }
              break;
            }
          }
        }
      }
      if( tc.EntryEnabled ) Tr.Exit( tc, "InvokeCallback() " );
    } // InvokeCallback

    /// <summary>
    /// This method processes the Connection Info message from the MP server.
    /// </summary>
    /// <param name="data">The data received.</param>
    /// <param name="conversation">The Conversation</param>
    private void ProcessConnectionInfo( IByteBuffer data, IConversation conversation )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "ProcessConnectionInfo() " );

      if( tc.DebugEnabled )
      {
        String msg = String.Format( "Params : data = {0}, conversation = {1}",
                                     data, conversation );

        Tr.Debug( tc, "ProcessConnectionInfo "+ msg );
      }

      // Create a client connection and make it an attachment on the conversation.

      ClientConversationState cConvState =
        ( ClientConversationState )conversation.Attachment;

      ClientLinkLevelState cLinkState = (ClientLinkLevelState)
                                        conversation.LinkLevelAttachment;

      // Get a CommsString to decode the strings into
      CommsString me = cConvState.GetCommsString();

      // Connection info layout is: object id, ME name, unique id length and bytes, ME UUID, then
      // the resolved user id. The order must match the sender.
      short connectionObjectId = data.ReadShort();

      // Get the MEName
      me.Decode( data );

      // The object id is stored only after the ME name has been decoded, and both come from the
      // same buffer pass.
      cConvState.ConnectionObjectID = connectionObjectId;

      cLinkState.HandshakeProperties.SourceMEName = 
        me.String;

      // Set the Core Connection as a state
      ConnectionProxy conn = new ConnectionProxy( conversation );

      // Put it in the conversation state
      cConvState.ISICoreConnection = conn;

      // Read the unique Id length
      short uniqueIdLength = data.ReadShort();

      // A zero length means no unique id was sent, and InitialUniqueId is left unset.
      if( uniqueIdLength != 0 )
      {
        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessConnectionInfo() : Got unique id of "+
                                            "length :" + uniqueIdLength
                                      );
        byte[] uniqueId = new byte[ uniqueIdLength ];

        data.Read( uniqueId );

        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessConnectionInfo() : Unique id :" + uniqueId );

        conn.InitialUniqueId = uniqueId;
      }
      else
      {
        if( tc.DebugEnabled ) Tr.Debug( tc, "ProcessConnectionInfo() : No unique Id was returned" );
      }

      // Read the Uuid
      me.Decode( data );
      if( tc.DebugEnabled )
        Tr.Debug( tc, "ProcessConnectionInfo(): Uuid: " + me.String );
      conn.SetMeUuid( me.String );

      // Retrieve the user id
      me.Decode( data );
      if( tc.DebugEnabled )
        Tr.Debug( tc, "ProcessConnectionInfo(): Resolved UserId: " + me.String );
      conn.SetResolvedUserId( me.String );

      // Release the CommsString
      cConvState.ReleaseCommsString( me );

      if( tc.EntryEnabled ) Tr.Exit( tc, "ProcessConnectionInfo() " );
    } // ProcessConnectionInfo


    /// <summary>
    /// Called when a new message schema is received.
    /// parses the message
    /// </summary>
    /// <param name="data">The data buffer containing the comp data.</param>
    /// <param name="conversation">The conversation that received the schema.</param>
    private void ProcessSchema( IByteBuffer data, IConversation conversation )
    {
      if ( tc.EntryEnabled ) Tr.Entry( tc, "ProcessSchema()" );

      if ( tc.DebugEnabled ) Tr.Debug( tc, "ProcessSchema(): data = " + data + ", conversation = " + conversation );

      // Get the ClientConversationState from the conversation.
      ClientConversationState ccs = (ClientConversationState)conversation.Attachment;

      // Copy the schema into a byte array
      byte[] schema = new byte[data.NumberRemaining];
      data.Read( schema );

      // Obtain the comms connection of the conversation
      ICommsConnection connection = ccs.CommsConnection;
      try
      {
        ClientLinkLevelState clLinkState =
          (ClientLinkLevelState) conversation.LinkLevelAttachment;

        CATHandshakeProperties handshakeProps =
          (CATHandshakeProperties) clLinkState.HandshakeProperties;

        int majorVersion = handshakeProps.MajorVersion;

        ICompHandshake compHandshake =
              (ICompHandshake) CompHandshakeFactory.GetInstance(
                               ConnectionType.WPM );
        // Ask the client side comp handshake instance to process the
        // schema for the negotiated version.
        compHandshake.CompData( connection, majorVersion, schema );
      }
      catch(System.Exception e)
      {
        // Any failure, including a bad cast of the handshake properties, is only traced and the
        // schema is dropped.
        if( tc.DebugEnabled )
          Tr.Debug( tc,
                  "ProcessSchema()" +
                  ": MFP Unable to create CompHandshake Singleton: " + e );
      }
    } // ProcessSchema()

    #endregion
  }
}
