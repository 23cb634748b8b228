using System;
using System.Collections;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Comms;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB;
using IBM.XMS.SIB.Comms.Client.ProxyQueue;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;
using IBM.XMS.Comms.Multicast;
using IBM.XMS.Core;

using System.Text;

namespace IBM.XMS.SIB.Comms.Client
{
  /// <summary>
  ///  CATConnection is the communications layer representation of a
  ///  connection to an ME on which zero or more other connections
  ///  to that same ME can be built.
  /// </summary>

  // NOTE: the order in which locks are acquired and released is critical.
  // Any change may lead to deadlock or NOT_POSSIBLE_IN_CURRENT_STATE
  // exceptions. The following orders should be strictly adhered to:
  //
  // 1. ConsumerSession.receiveWithWait() and
  //    ReadAheadProxyQueue.processRestoredMessage():
  // a) Take ReadAheadBuffer object
  // b) Set isBlocked_
  // c) Call ConnectionProxy.receiveWithWait() which takes the methodLock_
  // d) Release methodLock_ (after reply received)
  // e) Wait on ReadAheadBuffer object until reply processed or timeout expires
  //    (or we are woken up due to shutting down)
  // f) Reset isBlocked_ if timed-out or shutting down
  // f) Release ReadAheadBuffer object
  // Thus the order in which locks are taken is: 1. Read ahead buffer, 2. method
  // A call to ConnectionProxy.closeReadaheadConsumers() (from
  // ReadAheadProxyQueue.shuttingDown()) will take the ReadAheadBuffer object
  // lock so this call should not be done while any other locks are being held.
  //
  // 2. Executing a transacted send:
  // a) Take methodLock_
  // b) Take LocalTransactionProxy object
  // c) Take send lock
  // d) Do ActivitySession exchange
  // e) Do MessageProcessor exchange
  // f) Release send lock
  // g) Release methodLock_ (after MP reply)
  // h) Release LocalTransactionProxy object
  // The LocalTransactionProxy object lock is dealt with by the calling API code
  // (Session.java) and therefore not shown here. Once this lock is taken only
  // simple operations should be done by the calling API code - none that will
  // cause loops, call external code or result in exceptions being thrown.
  //
  // 3. Executing non-transacted send or any ConnectionProxy or SessionProxy
  // exchange:
  // e) Take methodLock_
  // d) Take send lock
  // e) Do MessageProcessor exchange
  // f) Release send lock
  // g) Release methodLock_
  //
  // 4. Closing a conversation
  // This is done from ProxySessionControl when we receive a CloseSession or Close
  // Connection message. This is performed under the control of the MessageListener
  // and so no other exchanges can be taking place.
  // a) Mark connection/session as closed
  // b) Call ProxyHandshakeManager.deregister()
  // c) Call ProxyConversationGroup.markAllConversationsClosed()
  // d) Call ProxyConversation.close() and Conversation.close()(not synchronized)
  // The ProxyQueueConversationGroups are appropriately registered with the
  // ProxyConversationGroup and so the messages for these Conversations will be
  // processed by the ProxySessionControl, they will be closed via this route. If a
  // groups itself is closed it will be discarded without adding to any connection
  // or session closure.
  //
  // 5. Heartbeat expiry
  // The heartbeat timeout code is effectively single threaded within the conversation
  // and will be noticed by the Conversation calling upMessage() on the
  // ProxyHandshakeManager. (d) and (e) above will apply. There is no need for extra
  // locking.
  /// </summary>
  /// <remarks>
  ///  Normally this behaviour would be achieved by subclassing CATConversation
  ///  but as we my wish to have a client and server cat inherit from here (in the
  ///  future)
  ///  we insert a singular subclass into the inheritance hierarchy
  /// </remarks>
#pragma warning disable 1591 // No XML documentation available for sib.

internal class ConnectionProxy : Proxy, ISICoreConnection
{
  /// <summary>
  /// Trace component shared by every instance; all entry, exit and debug output in this class goes
  /// through it and is gated on its EntryEnabled and DebugEnabled flags.
  /// </summary>
  private static readonly TraceComponent tc = Tr.Register(typeof(ConnectionProxy),
                                                          "XmsSibComms",
                                                          "IBM.XMS.NLS.CWSICMessages");

  // bytes to send in Add[Self]ConsumerMessage() and Create[Self]ConsumerSessionRequest
  // - if this value is -ve it has been taken from the environment
  private static readonly int HIGH_QUEUE_BYTES = ConfigFileDefs.GetHighQueueBytes(ReadAheadDefs.HIGH_QUEUE_BYTES);
  // whether to exchange transacted sends
  private static readonly bool exchangeTransactedSends = ConfigFileDefs.GetExchangeTransactedSends(false);

  // Completion codes treated as exceptions when creating a unique id
  private static readonly CompletionCode[] createUniqueIdExcepts_ = new CompletionCode[] { CompletionCode.SessionDroppedException, CompletionCode.Exception };

  /// <summary>
  /// Message formatter taken from the trace component; every exception text raised here is built
  /// through it from a resource key.
  /// </summary>
  private NLSHelper nls_ = tc.NLSHelper;
  // Initial id is created during handshake and used once only
  private byte[] initialUniqueId_ = null;
  // Message engine uuid
  private String meUuid_ = null;
  // Resolved user ID
  private String resolvedUserId_ = null;

  // Lock which is taken by all methods which send and receive NN messages
  // which collects and processes replies.
  // The order in which locks are acquired and released is critical.
  // See the comment block at the start of the class for details.
  private readonly Object methodLock_ = new Object();

  // Lock for close() method
  protected readonly ReaderWriterLock closeLock_ = new ReaderWriterLock();

  // Whether to exchange express sends
  private bool exchangeExpressSends = ConfigFileDefs.GetExchangeExpressSends(false);

  /// <summary>
  /// Static constructor runs once per process before first use and only writes an identifying debug
  /// line when debug tracing is on.
  /// </summary>
  static ConnectionProxy()
  {
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ConnectionProxy.cs, netClient, nn200, nn200-L140304 1.23.1.1");
    }
  }

  // Flags for use with Add[Self]ConsumerMessage() and
  // Create[Self]ConsumerSessionRequest
  [Flags]
  protected enum ConsumerFlags : short
  {
    /// <summary>
    /// Flag values are single bits so they can be OR-ed together and written as one short; changing
    /// a bit position changes the wire meaning the server reads.
    /// </summary>
    None = 0,
    ReadAhead   = 1 << 0,
    NoLocal     = 1 << 1,
    MultiConsumer = 1 << 2, // previously "HighLocalConnections"
    Unicast       = 1 << 3,
    Multicast     = 1 << 4,
    ReliableMulticast = 1 << 5,
    /// <summary>
    /// Set only for bifurcatable consumers, which in both consumer creation paths always have
    /// ReadAhead cleared first.
    /// </summary>
    Bifurcatable = 1 << 6
  }

  /// <summary>
  /// Create a new connection proxy for the supplied Conversation. The Conversation submitted
  /// is the primary Conversation (the head) for this Connection.
  ///
  /// The handshaking for the primary Conversation has been completed prior to construction.
  /// </summary>
  /// <param name="conv">the Conversation for communications</param>
  public ConnectionProxy(IConversation conv) : base(conv, null)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "ctor");
    }

    if (tc.EntryEnabled)
    {
      Tr.Debug(tc, "ctor:Exit");
    }
  }

  internal ReaderWriterLock CloseLock
  {
    get
    {
      return closeLock_;
    }
  }

  /// <summary>
  /// Returns a unique id. The first call after the handshake hands back the id delivered then,
  /// without a server round trip; every later call asks the server.
  /// </summary>
  public byte[] CreateUniqueId()
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateUniqueId");
    }

    byte[] uniqueId = null;
    if (initialUniqueId_ != null)
    {
      // The unique ID normally arrived as part of the CAT connection
      // heartbeat processing.  Use the ID we saved earlier (but only
      // once!)
      uniqueId = initialUniqueId_;
      // Cleared so the handshake id is handed out exactly once; a second caller must go to the
      // server rather than receive a duplicate.
      initialUniqueId_ = null;
    }
    else
    {
      // Request body is just the two-byte connection object id.
      IByteBuffer data = GetByteBuffer(2);
      data.WriteShort((short) ConnectionObjectId);
      data.Flip();
      ReplyData obj = RequestReplyExchange(data,
                                           JFAPSegmentType.GetUniqueIdRequest,
                                           MessagePriority.Medium,
                                           true);

      try
      {
        CheckCommandCompletionStatus(obj, JFAPSegmentType.GetUniqueIdReply);
        IByteBuffer obuf = obj.data;
        // Reply is a short length followed by that many id bytes; a zero length yields an empty
        // array.
        short uniqueIdLength = obuf.ReadShort();
        uniqueId = new byte[uniqueIdLength];
        obuf.Read(uniqueId, 0, uniqueIdLength);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Id: ");
          Tr.Debug(tc, uniqueId.ToString());
        }
      }
      finally
      {
        // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
        obj.data.Release();
      }
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CreateUniqueId");
    }
    return uniqueId;
  }

  /// <summary>
  /// Builds a new connection on a clone of this conversation, copying identity, multicast settings
  /// and listeners, then registers it with the server.
  /// </summary>
  public ISICoreConnection CloneConnection()
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CloneConnection() ");
    }

    // Check for connection failure
    CheckAlreadyClosed();

    ConnectionProxy connectionProxy = null;
    // The request carries this conversation's id, not the clone's, so the server can tie the new
    // connection to the existing one.
    IByteBuffer data = GetByteBuffer(2);
    data.WriteShort((short)Conversation.Id);
    data.Flip();

    // The clone gets its own receive listener, and its conversation state must exist before the
    // state copy below casts the attachment.
    connectionProxy = new ConnectionProxy(Conversation.Clone(new ProxyReceiveListener()));
    connectionProxy.CreateConversationState();
    connectionProxy.CommsConnection = CommsConnection;
    // Set the message engine uuid on this connection
    connectionProxy.meUuid_ = MEUuid;
    // Set the resolved user Id on this connection
    connectionProxy.resolvedUserId_ = ResolvedUserId;

    // We want to keep the multicast and unicast values on all links
    ClientConversationState cloneState = (ClientConversationState)connectionProxy.Conversation.Attachment;
    // Multicast and unicast choices are copied before the exchange so the clone behaves like the
    // original on every later consumer creation.
    ClientConversationState oldState = (ClientConversationState)Conversation.Attachment;
    cloneState.MulticastEnabled = oldState.MulticastEnabled;
    cloneState.UnicastEnabled = oldState.UnicastEnabled;
    cloneState.MulticastInterface = oldState.MulticastInterface;

    // The exchange runs on the clone's conversation, and the reply supplies the clone's own
    // connection object id.
    ReplyData obj = connectionProxy.RequestReplyExchange(data,
                                                         JFAPSegmentType.CreateCloneConnectionRequest,
                                                         MessagePriority.Medium,
                                                         true);

    try
    {
      CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateCloneConnectionReply);
      IByteBuffer buffer = obj.data;
      // The clone has no usable object id until this reply is read, so nothing may use it for
      // requests before this point.
      connectionProxy.ConnectionObjectId = buffer.ReadShort();
      connectionProxy.ISICoreConnection = connectionProxy;

      // Attach all the connection listeners on our state to the clone
      ClientConversationState state = (ClientConversationState) Conversation.Attachment;

      // Listeners are copied from this connection's state, so callers notified about this
      // connection are also notified about the clone.
      ISICoreConnectionListener[] listeners = state.CatConnectionListeners.ConnectionListeners;
      for (int i = 0, sz = listeners.Length; i < sz; i++)
      {
        connectionProxy.AddConnectionListener(listeners[i]);
      }
    }
    finally
    {
      obj.data.Release();
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CloneConnection() ");
    }
    return connectionProxy;
  }

  /// <summary>
  /// Creates a local transaction and tells the server about it. The create is a one-way send, so no
  /// reply or error comes back from the server here.
  /// </summary>
  public ISIUncoordinatedTransaction CreateUncoordinatedTransaction()
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateUncoordinatedTransaction()");
    }

    LocalTransactionProxy transactionProxy = null;

    // Lock order is methodLock_ first, then the close read lock; Close takes the write lock, so a
    // close cannot run while this request is in flight.
    lock (methodLock_)
    {
      try
      {
        // grab a read lock
        closeLock_.AcquireReaderLock(Timeout.Infinite);

        try
        {

          // Check for connection failure
          CheckAlreadyClosed();

          // Create a new transaction
          transactionProxy = new LocalTransactionProxy(Conversation, this);
          // The transaction id is allocated on the client by the proxy constructor and sent to the
          // server below.
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "CreateUncoordinatedTransaction(): Created transaction proxy: " + transactionProxy.TransactionId);
          }

          // We need to create the Transaction id for the ActivitySession
          IByteBuffer tranCreationMessage = GetByteBuffer(4 + 2);
          // Body is 6 bytes: two-byte connection object id then the four-byte transaction id,
          // matching GetByteBuffer(4 + 2).
          tranCreationMessage.WriteShort((short) ConnectionObjectId);
          tranCreationMessage.WriteInt(transactionProxy.TransactionId);
          tranCreationMessage.Flip();
          Send(tranCreationMessage,
               JFAPSegmentType.CreateActivitySessionRequest,
               MessagePriority.High,
               true);
        }
        finally
        {
          // release the read lock
          closeLock_.ReleaseReaderLock();
        }
      }
      catch (ThreadInterruptedException exc)
      {
        // On interrupt the method still returns; transactionProxy may be null if the interrupt
        // came before it was built.
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateUncoordinatedTransaction(): Caught ThreadInterruptedException.");
        }
      }
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CreateUncoordinatedTransaction()");
    }

    return transactionProxy;

  }


  /// <summary>
  /// Receives one message from a destination, waiting up to timeout on the server. Takes
  /// methodLock_ and then the transaction's monitor, in that order.
  /// </summary>
  public ISIBusMessage ReceiveWithWait(ISITransaction transaction, Reliability unrecoverableReliability, ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, ISelectionCriteria criteria, Reliability reliability, int timeout, String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "ReceiveWithWait");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      String s1 = String.Format("ReceiveWithWait() : Params: transaction = {0}, unrecoverableReliability = {1}, ", transaction, unrecoverableReliability);
      String s2 = String.Format("destinationName = {0}, destinationType = {1}, criteria = {2} ", destinationAddress, destinationType, criteria);
      String s3 = String.Format("reliability = {0}, timeout = {1} alternateUser = {2}", reliability, timeout, alternateUser);
      Tr.Debug(tc, s1 + s2 + s3);
    }

    // Return value
    IJsMessage rc = null;

    // Unlike the other operations, this path does not take the close read lock, so it relies on
    // methodLock_ and the closed check alone.
    lock (methodLock_)
    {
      // Check for connection failure
      CheckAlreadyClosed();

      if (transaction != null)
      {
        // Locking the transaction serialises this receive with other work on the same transaction,
        // such as commit or rollback.
        lock (transaction)
        {
          LocalTransactionProxy lt;
          if ((lt = transaction as LocalTransactionProxy) != null)
          {
            // this generally doesn't apply - one gets a "SIErrorException getting active session object: javax.transaction.xa.XAException: Transaction has already committed or rolled back"
            // from pointValidation, but this does (e.g. begin consumer transaction, send nd, consume, rollback, receive => this gets thrown)
            if (!lt.IsValid)
            {
              // A completed local transaction cannot be reused; this rejects it before any bytes
              // go to the server.
              throw new SINotPossibleInCurrentStateException(
                  nls_.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
            }
          }
          rc = ReceiveInternal(transaction,
                               unrecoverableReliability,
                               destinationAddress,
                               destinationType,
                               criteria,
                               reliability,
                               timeout,
                               alternateUser);
        }
      }
      else
      {
        rc = ReceiveInternal(null,
                             unrecoverableReliability,
                             destinationAddress,
                             destinationType,
                             criteria,
                             reliability,
                             timeout,
                             alternateUser);
      }

    } // synchronized

    // Trace return from this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "ReceiveWithWait() : Ret = " + rc);
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "ReceiveWithWait");
    }
    return rc;
  }

  /// <summary>
  /// Removes a listener from the conversation's shared listener group; works even after close since
  /// no closed check is made.
  /// </summary>
  public void RemoveConnectionListener(ISICoreConnectionListener listener)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "RemoveConnectionListener()");
    }

    try
    {
      // check for a null listener
      if (listener == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "RemoveConnectionListener(): listener == null!");
        }
        // A null listener is rejected with ArgumentNullException rather than ignored.
        throw new ArgumentNullException("listener");
      }

      ClientConversationState state = (ClientConversationState) Conversation.Attachment;

      // get the CAT handshake manager's set of listeners
      CatConnectionListenerGroup group = state.CatConnectionListeners;

      // remove the listener
      group.Remove(listener);
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "RemoveConnectionListener()");
      }
    }
  }

  /// <summary>
  /// Clears every listener on the conversation; called from Close after the server has replied so
  /// no listener is kept alive by a closed connection.
  /// </summary>
  private void RemoveAllConnectionListeners()
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "RemoveAllConnectionListeners");
    }

    ClientConversationState state = (ClientConversationState) Conversation.Attachment;

    // get the CAT handshake manager's set of listeners
    CatConnectionListenerGroup group = state.CatConnectionListeners;

    // remove all the listeners
    group.RemoveAllElements();

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "RemoveAllConnectionListeners");
    }
  }

  /// <summary>
  /// Overload without a discriminator; passes null, which is encoded like any other discriminator
  /// string.
  /// </summary>
  public IProducerSession CreateProducerSession(ISIDestinationAddress destAddr, CoreDestinationType destType, IOrderingContext orderContext, String alternateUser)
  {
    return CreateProducerSession(destAddr, null, destType, orderContext, alternateUser);
  }

  /// <summary>
  /// Creates a producer session on the server for a destination. The ordering context's use count
  /// is raised here and owned by the session afterwards.
  /// </summary>
  public IProducerSession CreateProducerSession(ISIDestinationAddress destinationAddress, String discriminator, CoreDestinationType destinationType, IOrderingContext orderContext, String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateProducerSession()");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "CreateProducerSession() : Params: destinationAddress = " + destinationAddress
                            + ", destinationType = " + destinationType.ToString()
                            + ", discriminator = " + discriminator
                            + ", orderContext = " + orderContext
                            + ", alternateUser = " + alternateUser);
    }

    // Declare variables
    IProducerSession producerSession = null;

    // Kept as a typed reference so the same context object can be handed to the new producer
    // session.
    OrderingContextProxy oContext = null;

    // Lock order: methodLock_, then the close read lock, matching the order described at the top
    // of the class.
    lock (methodLock_)
    {
      try
      {
        // grab a read lock
        closeLock_.AcquireReaderLock(Timeout.Infinite);

        try
        {
          // Check for connection failure
          CheckAlreadyClosed();
        
          if (orderContext != null)
          {
            oContext = (OrderingContextProxy) orderContext;
            // Use count is incremented before the exchange and not decremented on failure in this
            // method.
            oContext.IncrementUseCount();
          }

          // Convert destinationAddress into bytes
          IByteBuffer destAddrBytes = GetDestinationAddressAsBytes(destinationAddress);

          // Encode the discriminator as a MFP string to save round trips.
          ClientConversationState state = (ClientConversationState) Conversation.Attachment;
          // The discriminator string comes from the conversation state's pool and is not handed
          // back to the pool in this method.
          CommsString discString = state.GetCommsString();
          discString.SetString(discriminator);

          // by alternateUser as a MFP string to save round trips.
          CommsString altUserString = new CommsString(alternateUser);

          // Size example: 6 bytes for object id, context id and destination type, plus address
          // bytes, 2 for the discriminator length, its bytes, and the alternate user's encoding.
          IByteBuffer buffer = GetByteBuffer(6 + destAddrBytes.NumberRemaining + 2 + discString.Length + altUserString.EncodingLength);
          buffer.WriteShort((short)ConnectionObjectId);

          if (orderContext != null)
          {
            // Write id
            buffer.WriteShort(((OrderingContextProxy)orderContext).Id);
          }
          else
          {
            // Zero stands for no ordering context on the wire.
            buffer.WriteShort(CommsConstants.NO_ORDER_CONTEXT);
          }

          // Write the destination type
          buffer.WriteShort((short)destinationType);

          // Write the destination address
          buffer.Write(destAddrBytes);
          // The address buffer is released as soon as its bytes are copied into the request.
          destAddrBytes.Release();

          // Write the encoded discriminator preceded by its length
          buffer.WriteShort(discString.Length);
          buffer.Write(discString.Bytes);

          // Write the alternate user
          altUserString.Encode(buffer);

          buffer.Flip();

          ReplyData obj = RequestReplyExchange(buffer,
                                              JFAPSegmentType.CreateProducerSessionRequest,
                                              MessagePriority.Medium,
                                              true);

          try
          {
            // The reply buffer is handed to the session proxy constructor, which reads the
            // session's details from it before the finally releases it.
            CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateProducerSessReply);
            producerSession = new ProducerSessionProxy(Conversation,
                                                      this,
                                                      oContext,
                                                      obj.data,
                                                      destinationAddress);
          }
          finally
          {
            // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
            obj.data.Release();
          }
        }
        finally
        {
          // release the read lock
          closeLock_.ReleaseReaderLock();
        } 
      }
      catch (ThreadInterruptedException exc)
	    {
	    }
    } // synchronized

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CreateProducerSession() ");
    }

    return producerSession;
  }


  /// <summary>
  /// Fetches a destination's settings from the server and builds a configuration object from the
  /// reply. This method takes no lock.
  /// </summary>
  public IDestinationConfiguration GetDestinationConfiguration(ISIDestinationAddress destinationAddress)
  {
    // Destination configuration to return
    IDestinationConfiguration destinationConfiguration = null;

    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "GetDestinationConfiguration()");
    }

    try
    {
      // NB we are about to do a request-reply exchange so checking below
      // that we've not been closed does represent a slight timing window.
      // The reply will complete if the connection is closed and our reply
      // has not reached the server

      // Check for connection failure
      CheckAlreadyClosed();

      // Needed for the pooled strings used to decode each text field of the reply.
      ClientConversationState state = (ClientConversationState)Conversation.Attachment;

      // Buffer converted from destination address
      IByteBuffer destinationNameBytes = GetDestinationAddressAsBytes(destinationAddress);

      // Construct request buffer
      IByteBuffer request = GetByteBuffer(2 + destinationNameBytes.NumberRemaining);
      request.WriteShort((short)ConnectionObjectId);
      request.Write(destinationNameBytes);
      request.Flip();

      // Issue request and wait for reply
      ReplyData obj = RequestReplyExchange(request,
                                           JFAPSegmentType.GetDestinationConfigurationRequest,
                                           MessagePriority.Medium,
                                           true);

      try
      {
        CheckCommandCompletionStatus(obj, JFAPSegmentType.GetDestinationConfigReply);
        IByteBuffer reply = obj.data;

        // The reply fields are read strictly in wire order; reordering any read corrupts every
        // field after it.
        int priority = reply.ReadInt();
        int maxFailedDeliveries = reply.ReadInt();
        Reliability reliability = (Reliability)(reply.ReadShort());
        Reliability maxReliability = (Reliability)(reply.ReadShort());
        CoreDestinationType destinationType = (CoreDestinationType)(reply.ReadShort());

        // Read the flags
        short flags = reply.ReadShort();

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Default Priority     :", "" + priority);
          Tr.Debug(tc, "Max failed deliveries:", "" + maxFailedDeliveries);
          Tr.Debug(tc, "Default Reliability  :", "" + reliability);
          Tr.Debug(tc, "Max Reliability      :", "" + maxReliability);
          Tr.Debug(tc, "Destination Type     :", "" + destinationType);
          Tr.Debug(tc, "Destination Flags    :", "" + flags);
        }

        // Flag bits: 1 send allowed, 2 receive allowed, 4 receive exclusive, 8 noLocal allowed.
        // For example flags 5 means send allowed and receive exclusive.
        bool sendAllowed = ((flags & 1) != 0);
        bool receiveAllowed = ((flags & 2) != 0);
        bool receiveExclusive = ((flags & 4) != 0);
        bool noLocalAllowed = ((flags & 8) != 0);

        // Read uuid string
        CommsString encoderUuid = state.GetCommsString();
        // Each text field is a short length followed by that many bytes; the pooled string is
        // returned right after decoding.
        short uuidLength = reply.ReadShort();
        byte[] uuidBytes = new byte[uuidLength];
        reply.Read(uuidBytes);
        encoderUuid.SetBytes(uuidBytes);
        String uuid = encoderUuid.String;
        state.ReleaseCommsString(encoderUuid);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "UUID:", uuid);
        }

        // Read description string
        CommsString encoderDescription = state.GetCommsString();
        short descriptionLength = reply.ReadShort();
        byte[] descriptionBytes = new byte[descriptionLength];
        reply.Read(descriptionBytes);
        encoderDescription.SetBytes(descriptionBytes);
        String description = encoderDescription.String;
        state.ReleaseCommsString(encoderDescription);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Description:", description);
        }

        // Read exceptionDestination name
        CommsString encoderExceptionDestination = state.GetCommsString();
        short exceptionDestinationLength = reply.ReadShort();
        byte[] exceptionDestinationBytes = new byte[exceptionDestinationLength];
        reply.Read(exceptionDestinationBytes);
        encoderExceptionDestination.SetBytes(exceptionDestinationBytes);
        String exceptionDestinationNameString = encoderExceptionDestination.String;
        state.ReleaseCommsString(encoderExceptionDestination);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ExceptionDestination name:", exceptionDestinationNameString);
        }

        // Read name string
        CommsString encoderName = state.GetCommsString();
        short nameLength = reply.ReadShort();
        byte[] nameBytes = new byte[nameLength];
        reply.Read(nameBytes);
        encoderName.SetBytes(nameBytes);
        String nameString = encoderName.String;
        state.ReleaseCommsString(encoderName);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Name:", nameString);
        }

        // Read destination address
        ISIDestinationAddress destinationNameObj = CommsUtils.GetSIDestinationAddress(reply);

        // Read properties
        Hashtable propertyHashTable = new Hashtable();

        // Count of name and value pairs; a repeated name overwrites the earlier value in the
        // table.
        short properties = reply.ReadShort();
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Number of name value pairs: ", "" + properties);
        }

        for (int j = 0; j < properties; j++)
        {
          // Read property name string
          CommsString encoderName1 = state.GetCommsString();
          short nameLength1 = reply.ReadShort();
          byte[] nameBytes1 = new byte[nameLength1];
          reply.Read(nameBytes1);
          encoderName1.SetBytes(nameBytes1);
          String nameString1 = encoderName1.String;
          state.ReleaseCommsString(encoderName1);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Name:", nameString1);
          }

          // Read property value string
          CommsString encoderName2 = state.GetCommsString();
          short nameLength2 = reply.ReadShort();
          byte[] nameBytes2 = new byte[nameLength2];
          reply.Read(nameBytes2);
          encoderName2.SetBytes(nameBytes2);
          String nameString2 = encoderName2.String;
          state.ReleaseCommsString(encoderName2);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Value:", nameString2);
          }
          propertyHashTable[nameString1] = nameString2;
        }

        // Read foreign bus destination addresses
        ISIDestinationAddress[] foreignBusDestinationAddresses = null;

        // A zero count leaves the foreign bus address array null rather than empty.
        short numForeignBusDestinationAddresses = reply.ReadShort();
        if (numForeignBusDestinationAddresses != 0)
        {
          foreignBusDestinationAddresses = new ISIDestinationAddress[numForeignBusDestinationAddresses];
          for (int i = 0; i < numForeignBusDestinationAddresses; i++)
          {
            foreignBusDestinationAddresses[i] = CommsUtils.GetSIDestinationAddress(reply);
          }
        }

        try
        {
          // Construct destination configuration
          destinationConfiguration = new DestinationConfigurationImpl(foreignBusDestinationAddresses,
                                                                     priority,
                                                                     reliability,
                                                                     description,
                                                                     propertyHashTable,
                                                                     destinationType,
                                                                     exceptionDestinationNameString,
                                                                     maxFailedDeliveries,
                                                                     maxReliability,
                                                                     nameString,
                                                                     uuid,
                                                                     destinationNameObj,
                                                                     sendAllowed,
                                                                     receiveAllowed,
                                                                     receiveExclusive,
                                                                     noLocalAllowed);

        }
        catch (Exception e)
        {
          // Any failure building the configuration is reported as a lost connection.
          throw new SIConnectionLostException(nls_.FormatResString("UNABLE_TO_CREATE_DESTINATION_DEF_SICO1004", e));
        }
      }
      finally
      {
        // release if grabbed (in CheckAppException if caused)
        obj.data.Release();
      }
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetDestinationConfiguration()");
      }
    }

    return destinationConfiguration;
  }


  /// <summary>
  /// Asks the server to create a temporary destination with the given prefix and returns its
  /// address. Takes no lock.
  /// </summary>
  public ISIDestinationAddress CreateTemporaryDestination(Distribution distribution, String destinationPrefix)
  {
    // The temporary destination name/Id that we create here
    ISIDestinationAddress destinationAddress = null;

    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateTemporaryDestination() ");
    }

    // Trace entry to this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "CreateTemporaryDestination() : Params: distribution = " + distribution + ", destinationPrefix = " + destinationPrefix);
    }

    try
    {
      // NB we are about to do a request-reply exchange so checking below
      // that we've not been closed does represent a slight timing window.
      // The reply will complete if the connection is closed and our reply
      // has not reached the server

      // Check for connection failure
      CheckAlreadyClosed();

      ClientConversationState state = (ClientConversationState)Conversation.Attachment;

      // Encode the tempDest prefix as a MFP string to save round trips.

      CommsString tempDestPrefix = state.GetCommsString();
      // The pooled string is reused below to decode the returned destination name, so it is
      // released only in the finally.
      tempDestPrefix.String = destinationPrefix;

      // Construct the request message
      IByteBuffer request = GetByteBuffer(4 + tempDestPrefix.EncodingLength);
      request.WriteShort((short)ConnectionObjectId);
      request.WriteShort((short)distribution);
      tempDestPrefix.Encode(request);
      request.Flip();

      // Issue request-reply exchange
      ReplyData obj = RequestReplyExchange(request,
                                           JFAPSegmentType.CreateTempDestinationRequest,
                                           MessagePriority.Medium,
                                           true);

      try
      {
        CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateTempDestinationResponse);
        IByteBuffer byteBuffer = obj.data;

        short destinationUuidLength = byteBuffer.ReadShort();
        SIBUuid8 destinationUuid = null;
        // A zero-length uuid means no uuid is given and the address is built with a null uuid.
        if (destinationUuidLength != 0)
        {
          byte[] destinationUuidBytes = new byte[destinationUuidLength];
          byteBuffer.Read(destinationUuidBytes);
          destinationUuid = new SIBUuid8(destinationUuidBytes);
        }

        short destinationNameLength = byteBuffer.ReadShort();
        byte[] destinationNameBytes = new byte[destinationNameLength];
        byteBuffer.Read(destinationNameBytes);
        // Overwrites the prefix with the full name the server chose.
        tempDestPrefix.Bytes = destinationNameBytes;

        CommsString busName = state.GetCommsString();
        short busNameLength = byteBuffer.ReadShort();
        byte[] busNameBytes = new byte[busNameLength];
        byteBuffer.Read(busNameBytes);
        busName.SetBytes(busNameBytes);
        String busNameStr = busName.String;
        state.ReleaseCommsString(busName);

        try
        {
          destinationAddress = ((JsDestinationAddressFactory)SIDestinationAddressFactory.Instance).CreateJsDestinationAddress(tempDestPrefix.String,
                                                                                                                              false,
                                                                                                                              destinationUuid,
                                                                                                                              busNameStr);
        }
        catch (Exception e)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "CreateTemporaryDestination(): Can't get JsDestinationFactory: " + e);
          }

          // Factory failures are rewrapped so callers only see SIException.
          throw new SIException(e.Message, e);
        }
      }
      finally
      {
        // release if grabbed (in CheckAppException if caused)
        obj.data.Release();

        // Release the CommsString
        state.ReleaseCommsString(tempDestPrefix);
      }
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateTemporaryDestination() : rc = " + destinationAddress);
      }
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "CreateTemporaryDestination() ");
      }
    }

    return destinationAddress;
  }


  /// <summary>
  /// Creates a durable subscription on the server. Nothing is returned; failure surfaces as an
  /// exception from the completion check.
  /// </summary>
  public void CreateDurableSubscription(String subscriptionName, String durableSubscriptionHome, ISIDestinationAddress destinationAddress, ISelectionCriteria criteria, Boolean supportsMultipleConsumers, Boolean nolocal, String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateDurableSubscription()");
    }

    try
    {
      // Trace entry into this method
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateDurableSubscription(): subscriptionName = " + subscriptionName);
        Tr.Debug(tc, "CreateDurableSubscription(): durableSubscriptionHome = " + durableSubscriptionHome);
        Tr.Debug(tc, "CreateDurableSubscription(): destinationAddress = " + destinationAddress);
        Tr.Debug(tc, "CreateDurableSubscription(): criteria = " + criteria);
        Tr.Debug(tc, "CreateDurableSubscription(): supportsMultipleConsumers = " + supportsMultipleConsumers);
        Tr.Debug(tc, "CreateDurableSubscriber(): nolocal = " + nolocal);
        Tr.Debug(tc, "CreateDurableSubscriber(): alternateUser = " + alternateUser);
      }

      lock (methodLock_)
      {
        try
        {
          // grab a read lock
          closeLock_.AcquireReaderLock(Timeout.Infinite);

          try
          {
            // Check for connection failure
            CheckAlreadyClosed();

            ClientConversationState state = (ClientConversationState)Conversation.Attachment;

            // Encode the subscriptionName and durableSubscriptionHome as a MFP string to save round trips.
            CommsString subscriptionNameString = state.GetCommsString();
            CommsString durableSubscriptionHonmeString = state.GetCommsString();
            subscriptionNameString.String = subscriptionName;
            durableSubscriptionHonmeString.String = durableSubscriptionHome;

            // Convert destinationAddress into bytes
            IByteBuffer destinationAddressAsBytes = GetDestinationAddressAsBytes(destinationAddress);

            // Convert selection criteria into bytes
            IByteBuffer selectionCriteriaAsBytes = GetSelectionCriteriaAsBytes(criteria);

            // by alternateUser as a MFP string to save round trips.
            CommsString altUserString = new CommsString(alternateUser);

            // Construct request message
            IByteBuffer request = GetByteBuffer(4 +
                 destinationAddressAsBytes.NumberRemaining +
                 subscriptionNameString.EncodingLength +
                 durableSubscriptionHonmeString.EncodingLength +
                 selectionCriteriaAsBytes.NumberRemaining +
                 altUserString.EncodingLength);
            // Request layout: object id, flag short, destination address, subscription name, home,
            // selection criteria, alternate user.
            request.WriteShort((short)ConnectionObjectId);
            ConsumerFlags attributes = ConsumerFlags.None;
            if (nolocal)
               attributes |= ConsumerFlags.NoLocal;
            // Multiple-consumer support is sent using the Multicast flag bit, so the server reads
            // it from that bit.
            if (supportsMultipleConsumers)
               attributes |= ConsumerFlags.Multicast;
            request.WriteShort((short) attributes);
            request.Write(destinationAddressAsBytes);
            // Address and criteria buffers are released right after being copied into the request.
            destinationAddressAsBytes.Release();
            subscriptionNameString.Encode(request);
            durableSubscriptionHonmeString.Encode(request);
            request.Write(selectionCriteriaAsBytes);
            selectionCriteriaAsBytes.Release();
            altUserString.Encode(request);
            request.Flip();

            // Issue request-reply exchange
            ReplyData obj = RequestReplyExchange(request,
                                                 JFAPSegmentType.CreateDurableSubscriptionRequest,
                                                 MessagePriority.Medium,
                                                 true);

            try
            {
              CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateDurableSubResponse);
            }
            finally
            {
              // release if grabbed (in CheckAppException if caused)
              obj.data.Release();
              // Release the CommsStrings
              state.ReleaseCommsString(subscriptionNameString);
              state.ReleaseCommsString(durableSubscriptionHonmeString);
            }
          }
          finally
          {
            // release the read lock
            closeLock_.ReleaseReaderLock();
          } 
        }
        catch (ThreadInterruptedException exc)
        {
          // An interrupt while waiting for the close lock is only traced; the subscription is then
          // not created and no exception is raised.
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "CreateDurableSubscription(): Caught thread interrupted exception!");
          }
        }
      } // synchronized
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "CreateDurableSubscription()");
      }
    }
  }


  /// <summary>
  /// Creates a consumer on an existing durable subscription, optionally with a read-ahead queue
  /// that receives messages pushed by the server.
  /// </summary>
  public IConsumerSession CreateConsumerSessionForDurableSubscription(String subscriptionName, String durableSubscriptionHome, ISIDestinationAddress destinationAddress, ISelectionCriteria criteria, bool supportsMultipleConsumers, bool nolocal, Reliability reliability, bool enableReadAhead, Reliability unrecoverableReliability, Boolean bifurcatable, String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateConsumerSessionForDurableSubscription()");
    }

    // Return object (to be created)
    ConsumerSessionProxy consumerSessionProxy = null;

    try
    {
      // Trace entry into this method
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): subscriptionName = " + subscriptionName);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): durableSubscriptionHome = " + durableSubscriptionHome);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): destinationAddress = " + destinationAddress);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): criteria = " + criteria);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): reliability = " + reliability);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): enableReadAhead = " + enableReadAhead);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): supportsMultipleConsumers = " + supportsMultipleConsumers);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): nolocal = " + nolocal);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): bifurcatable = " + bifurcatable);
        Tr.Debug(tc, "CreateConsumerSessionForDurableSubscription(): alternateUser = " + alternateUser);
      }

      lock (methodLock_)
      {
        try
        {
          // grab a read lock
          closeLock_.AcquireReaderLock(Timeout.Infinite);
          try
          {
            // Check for connession failure
            CheckAlreadyClosed();

            // Bifurcatable consumers cannot have read-ahead processing
            if (bifurcatable == true)
            {
              // Read-ahead is forced off for bifurcatable consumers, so no proxy queue is made and
              // the ReadAhead flag is not sent.
              enableReadAhead = false;
            }

            ClientConversationState state = (ClientConversationState)Conversation.Attachment;

            // Create correct type of queue if enabling read ahead,
            // otherwise null
            IAsynchConsumerProxyQueue queue = null;
            if (enableReadAhead)
            {
              // The proxy queue group is created lazily on first need and stored on the
              // conversation state so later sessions share it.
              IProxyQueueConversationGroup proxyQueueConversations = state.ProxyQueueConversationHGroup;
              if (proxyQueueConversations == null)
              {
                ProxyQueueConversationGroupFactory factory = ProxyQueueConversationGroupFactory.Instance ;
                proxyQueueConversations = factory.Create(Conversation);
                state.ProxyQueueConversationGroup = proxyQueueConversations;
              }
              queue = proxyQueueConversations.CreateReadAheadProxyQueue(unrecoverableReliability);
            }


            // Encode the subscriptionName and durableSubscriptionHome as a MFP string to save round trips.
            CommsString subscriptionNameString = state.GetCommsString();
            CommsString durableSubscriptionHonmeString = state.GetCommsString();
            subscriptionNameString.String = subscriptionName;
            durableSubscriptionHonmeString.String = durableSubscriptionHome;

            // Convert destinationAddress into bytes
            IByteBuffer destinationAddressAsBytes = GetDestinationAddressAsBytes(destinationAddress);

            // Convert selection criteria into bytes
            IByteBuffer selectionCriteriaAsBytes = GetSelectionCriteriaAsBytes(criteria);

            // by alternateUser as a MFP string to save round trips.
            CommsString altUserString = new CommsString(alternateUser);

            // Construct request message
            IByteBuffer request = GetByteBuffer(14 +
                 destinationAddressAsBytes.NumberRemaining +
                 subscriptionNameString.EncodingLength +
                 durableSubscriptionHonmeString.EncodingLength +
                 selectionCriteriaAsBytes.NumberRemaining +
                 altUserString.EncodingLength);
            request.WriteShort((short)ConnectionObjectId);
            if (queue != null)
            {
              request.WriteShort(queue.Id);
            }
            else
            {
              // Zero queue id tells the server there is no read-ahead queue.
              request.WriteShort((short)0);
            }
            ConsumerFlags flags = ConsumerFlags.None;
            if (enableReadAhead)
            {
              flags |= ConsumerFlags.ReadAhead;
            }
            if (nolocal)
              flags |= ConsumerFlags.NoLocal;
            if (supportsMultipleConsumers)
              flags |= ConsumerFlags.Multicast;
            if (bifurcatable == true)
            {
              flags |= ConsumerFlags.Bifurcatable;
            }

            request.WriteShort((short) flags);
            request.WriteShort((short)reliability);
            // Configured byte threshold for the consumer's queue, read once per process.
            request.WriteInt(HIGH_QUEUE_BYTES);
            request.WriteShort((short)unrecoverableReliability);
            request.Write(destinationAddressAsBytes);
            destinationAddressAsBytes.Release();
            subscriptionNameString.Encode(request);
            durableSubscriptionHonmeString.Encode(request);
            request.Write(selectionCriteriaAsBytes);
            selectionCriteriaAsBytes.Release();
            altUserString.Encode(request);
            request.Flip();

            // Issue request-reply exchange
            ReplyData obj = RequestReplyExchange(request,
                                                  JFAPSegmentType.CreateConsumerForDurableSubscriptionRequest,
                                                  MessagePriority.Medium,
                                                  true);

            try
            {
              try
              {
                CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateConsumerForDurableSubReply);
              }
              catch (SIException finalInvalid)
              {
                // On failure the queue is discarded from the group so no orphan queue waits for
                // messages that never come.
                if (queue != null)
                {
                  state.ProxyQueueConversationHGroup.Bury(queue);
                }
                throw finalInvalid;
              }

              // Get processor Id
              IByteBuffer reply = obj.data;

              // The reply starts with the message processor id; the session proxy gets the same
              // buffer to read the rest.
              long mpid = reply.ReadLong();
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Message processor Id:", "" + mpid);
              }

              consumerSessionProxy = new ConsumerSessionProxy(Conversation,
                                                              this,
                                                              obj.data,
                                                              queue,
                                                              unrecoverableReliability,
                                                              false,
                                                              false,
                                                              destinationAddress,
                                                              mpid,
                                                              true);

              // the ProxyQueue needs to know about the ConsumerSession
              if (queue != null)
              {
                // Linked after construction so queued messages can be delivered to this session.
                queue.ConsumerSession = consumerSessionProxy;
              }
            }
            finally
            {
              // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
              obj.data.Release();

              // Release the CommsStrings
              state.ReleaseCommsString(subscriptionNameString);
              state.ReleaseCommsString(durableSubscriptionHonmeString);
            }
          }
          finally
          {
            // release the read lock
            closeLock_.ReleaseReaderLock();
          } 
        }
        catch (ThreadInterruptedException exc)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "CreateDurableSubscription(): Caught thread interrupted exception!");
          }
        }
      } // synchronized
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "CreateDurableSubscription()");
      }
    }
    return consumerSessionProxy;
  }


  /// <summary>
  /// Sends one message, optionally in a transaction and ordering context. Lock order is
  /// methodLock_, close read lock, then the transaction.
  /// </summary>
  public void Send(ISIBusMessage msg,
                   ISITransaction transaction,
                   ISIDestinationAddress destinationAddress,
                   CoreDestinationType destinationType,
                   IOrderingContext orderContext,
                   String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "Send()");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "Send() : Params: message = " + msg +
                            "transaction = " + transaction +
                            "destinationAddres = " + destinationAddress +
                            "destinationType = " + destinationType +
                            "orderContext = " + orderContext +
                            "alternateUser = " + alternateUser);
    }

    lock (methodLock_)
    {
      try
      {
        // grab a read lock
        closeLock_.AcquireReaderLock(Timeout.Infinite);

        try
        {
          // Check for connection failure
          CheckAlreadyClosed();
        
          // The ordering context's use count is raised for the length of the send and dropped in
          // the finally, even if the send fails.
          if (orderContext != null)
          {
            ((OrderingContextProxy)orderContext).IncrementUseCount();
          }

          if (transaction != null)
          {
            lock (transaction)
            {
              LocalTransactionProxy lt;
              if ((lt = transaction as LocalTransactionProxy) != null)
              {
                // this generally does not apply - one gets a "SIErrorException getting active session object: javax.transaction.xa.XAException: Transaction has already committed or rolled back"
                // from pointValidation, but this does (e.g. begin consumer transaction, send nd, consume, rollback, receive => this gets thrown)
                if (!lt.IsValid)
                {
                  // A completed local transaction is rejected before encoding or sending anything.
                  throw new SINotPossibleInCurrentStateException(
                      nls_.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
                }
              }
              SendInternal(msg,
                            transaction,
                            destinationAddress,
                            destinationType,
                            orderContext,
                            alternateUser);
            }
          }
          else
          {
            SendInternal(msg,
                          null,
                          destinationAddress,
                          destinationType,
                          orderContext,
                          alternateUser);
          }
        }
        finally
        {
          // release the read lock
          closeLock_.ReleaseReaderLock();

          if (orderContext != null)
          {
            ((OrderingContextProxy)orderContext).DecrementUseCount();
          }
        }
      }
      catch (ThreadInterruptedException exc)
      {
        throw;
      }
    } // synchronized

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "Send()");
    }
  }


  /// <summary>
  /// Encodes the message and sends it either one-way or as a request and reply. Caller must already
  /// hold methodLock_ and the close read lock.
  /// </summary>
  private void SendInternal(ISIBusMessage msg,
                   ISITransaction transaction,
                   ISIDestinationAddress destinationAddress,
                   CoreDestinationType destinationType,
                   IOrderingContext orderContext,
                   String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "SendInternal()");
    }

    ClientConversationState state = (ClientConversationState)Conversation.Attachment;

    // Encode the message into an array of byte[]'s
    IList fragments;
    try
    {
      // Encoding may split the message into several byte arrays; each becomes one buffer in the
      // payload.
      fragments = ((IJsMessage)msg).Encode(state.CommsConnection);
    }
    catch (MessageEncodeFailedException e)
    {
      FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConnectionProxy.SendInternal", "XMS_SIBCOMMS_10", this, new Object[] {msg});
      throw new SIResourceException(e);
    }

    // Create the payload of the message by mapping the buffers into
    // ByteBuffers.
    System.Collections.ArrayList payloadByteBuffers = new System.Collections.ArrayList(fragments.Count + 1);

    int messageLength = 0;
    for (int i = 0; i < fragments.Count; i++)
    {
      IByteBuffer byteBuffer = WrapInByteBuffer((byte[])fragments[i]);
      // The total payload length is written into the header so the server knows how many bytes
      // follow, e.g. fragments of 100 and 40 give 140.
      messageLength += byteBuffer.Limit;
      payloadByteBuffers.Add(byteBuffer);
    }

    // prepend with control information
    {
      IByteBuffer destinationAddressBytes = GetDestinationAddressAsBytes(destinationAddress);
      CommsString altUserString = new CommsString(alternateUser);

      // Header size: 2 object id, address bytes, 4 for context id and destination type, 4
      // transaction id, 8 length, plus alternate user.
      IByteBuffer byteBuffer = GetByteBuffer(2 + destinationAddressBytes.NumberRemaining +
                                             4 + 4 +
                                             8 + altUserString.EncodingLength);
      byteBuffer.WriteShort((short)ConnectionObjectId);
      if (orderContext != null)
      {
        byteBuffer.WriteShort(((OrderingContextProxy)orderContext).Id);
      }
      else
      {
        byteBuffer.WriteShort(CommsConstants.NO_ORDER_CONTEXT);
      }
      if (transaction != null)
      {
        // Transaction id zero on the wire means not transacted.
        byteBuffer.WriteInt(((LocalTransactionProxy)transaction).TransactionId);
      }
      else
      {
        byteBuffer.WriteInt(CommsConstants.NO_TRANSACTION);
      }
      byteBuffer.WriteShort((short)destinationType);
      altUserString.Encode(byteBuffer);
      byteBuffer.Write(destinationAddressBytes);
      destinationAddressBytes.Release();
      byteBuffer.WriteLong((long) messageLength);
      byteBuffer.Flip();
      // The header must be the first buffer, ahead of the message fragments.
      payloadByteBuffers.Insert(0, byteBuffer);
    }

    // Determine what priority to send this message at.
    int msg_pri = msg.Priority;
    // The message's own priority decides the transport priority, so higher priority messages can
    // overtake lower ones on the link.
    MessagePriority ppriority = JFAPCommunicator.MapSIBusMsgPriorityToJFapMessagePriority(msg_pri);
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "Sending with JFAP priority of " + ppriority + "= " + ppriority.ToString("d"));
    }

    IByteBuffer[] payloadBuffers = (IByteBuffer[])payloadByteBuffers.ToArray(typeof(IByteBuffer));

    // Transacted and express sends are not exchanged unless configured to be.
    if ((transaction != null && !exchangeTransactedSends) ||
        (((msg.Reliability == Reliability.NONE) ||
        (msg.Reliability == Reliability.EXPRESS_NONPERSISTENT)) && !exchangeExpressSends))
    {
      Send(payloadBuffers,
             JFAPSegmentType.Send,
             ppriority,
             false);
      //if we are given a transaction update it's lowest priority message that's been sent
      if (transaction != null)
      {
        ((LocalTransactionProxy)transaction).UpdateLowestMessagePriority(ppriority);
      }
    }
    else
    {
      ReplyData obj = RequestReplyExchange(payloadBuffers,
                                          JFAPSegmentType.ExchangeConnMessageRequest,
                                          ppriority,
                                          false);

      try
      {
        CheckCommandCompletionStatus(obj, JFAPSegmentType.SendConnMessageResponse);
      }
      finally
      {
        // release if grabbed (in CheckAppException if caused)
        obj.data.Release();
      }
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "SendInternal");
    }
  }



  /// <summary>
  /// Deletes a durable subscription on the server by name and home.
  /// </summary>
  public void DeleteDurableSubscription(String subscriptionName, String durableSubscriptionHome)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "DeleteDurableSubscription()");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "DeleteDurableSubscription(): subscriptionName = " + subscriptionName);
      Tr.Debug(tc, "DeleteDurableSubscription(): durableSubscriptionHome = " + durableSubscriptionHome);
    }

    try
    {
      lock (methodLock_)
      {
        try
        {
          // grab a read lock
          closeLock_.AcquireReaderLock(Timeout.Infinite);

          try
          {
            // Check for connection failure
            CheckAlreadyClosed();

            ClientConversationState state = (ClientConversationState)Conversation.Attachment;

            // Encode the subscriptionName and durableSubscriptionHome as a MFP strings to save round trips.
            CommsString subscriptionNameString = state.GetCommsString();
            CommsString durableSubscriptionHonmeString = state.GetCommsString();
            subscriptionNameString.String = subscriptionName;
            durableSubscriptionHonmeString.String = durableSubscriptionHome;

            // Construct request message
            IByteBuffer request = GetByteBuffer(2 +
                 subscriptionNameString.EncodingLength +
                 durableSubscriptionHonmeString.EncodingLength);
            request.WriteShort((short)ConnectionObjectId);
            subscriptionNameString.Encode(request);
            durableSubscriptionHonmeString.Encode(request);
            request.Flip();

            // Issue request-reply exchange
            ReplyData obj = RequestReplyExchange(request,
                                                 JFAPSegmentType.DeleteDurableSubscriptionRequest,
                                                 MessagePriority.Medium,
                                                 true);

            try
            {
              CheckCommandCompletionStatus(obj, JFAPSegmentType.DeleteDurableSubResponse);
            }
            finally
            {
              // release if grabbed (in CheckAppException if caused)
              obj.data.Release();
              // Release the CommsStrings
              state.ReleaseCommsString(subscriptionNameString);
              state.ReleaseCommsString(durableSubscriptionHonmeString);
            }
          }
          finally
          {
            // release the read lock
            closeLock_.ReleaseReaderLock();
          } 
        }
        catch (ThreadInterruptedException exc)
        {
          // An interrupt is only traced and the subscription is left in place.
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeleteDurableSubscription(): Caught thread interrupted exception!");
          }
        }
      }
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "DeleteDurableSubscription()");
      }
    }
  }


  /// <summary>
  /// Closes the connection once; later calls do nothing. The write lock waits for every request
  /// holding the read lock to finish first.
  /// </summary>
  public void Close()
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "Close() ");
    }

    try
    {
      // Grab the lock used to prevent MP and ME closing the connection
      // at the same time
      closeLock_.AcquireWriterLock(Timeout.Infinite);

      try
      {
        if (!IsClosed)
        {
          // Notify CAT conversation manager of impending close
          ClientConversationState state = (ClientConversationState)Conversation.Attachment;
          // Inbound queue conversations are warned before the server is asked to close, so their
          // listeners expect the shutdown.
          IProxyQueueConversationGroup proxyQueueConversationGroup = state.ProxyQueueConversationHGroup;

          if (proxyQueueConversationGroup != null)
          {
            // This flags that all inbound conversations are about to be closed and signals each listener
            proxyQueueConversationGroup.CloseNotification();
          }

          // Only the two-byte object id is written; the buffer has room for more.
          IByteBuffer request = GetByteBuffer(2 + 8);
          request.WriteShort((short) ConnectionObjectId);
          request.Flip();
          ReplyData obj = RequestReplyExchange(request,
                                               JFAPSegmentType.CloseConnectionRequest,
                                               MessagePriority.Medium,
                                               true);

          try
          {
            CheckCommandCompletionStatus(obj, JFAPSegmentType.CloseConnectionReply);
          }
          finally
          {
            // release if grabbed (in CheckAppException if caused)
            obj.data.Release();
          }
          // Marked closed only after the server replies; if the completion check throws, the
          // connection stays open and listeners are kept.
          this.Closed = true;

          // No need to hang onto any connection listeners
          RemoveAllConnectionListeners();

          // Ask conversation to close itself
          Conversation.Close();

          // Inbound conversations close last, after the main conversation.
          if (proxyQueueConversationGroup != null)
          {
            // We close any inbound conversations
            proxyQueueConversationGroup.Close();
          }
        }
      }
      finally
      {
        closeLock_.ReleaseWriterLock();
      }
    }
    catch (ThreadInterruptedException e)
    {
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Close() : Caught ThreadInterruptedException : " + e);
      }
    }
    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "Close() ");
    }
  }

  //////////////////////////////////////////
  // Discretionary User Interface methods //
  //////////////////////////////////////////

  public ISIXAResource SIXAResource
  {
    get
    {
      // This property always throws.
      throw new SIException("ISIXAResource Unusable in prototype");
    }
  }

  /// <summary>
  /// Same as ReceiveWithWait with a timeout of zero, so the server returns at once. This one also
  /// takes the close read lock.
  /// </summary>
  public ISIBusMessage ReceiveNoWait(ISITransaction transaction,
                                  Reliability unrecoverableReliability,
                                  ISIDestinationAddress destinationAddress,
                                  CoreDestinationType destinationType,
                                  ISelectionCriteria criteria,
                                  Reliability reliability,
                                  String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "ReceiveNoWait");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      String s1 = String.Format("ReceiveNoWait() : Params: transaction = {0}, unrecoverableReliability = {1}, ", transaction, unrecoverableReliability);
      String s2 = String.Format("destinationAddress = {0}, destinationType = {1}, criteria = {2}, reliability = {3} alternateUser = {4}", destinationAddress, destinationType, criteria, reliability, alternateUser);
      Tr.Debug(tc, s1 + s2);
    }

    // Return value
    IJsMessage rc = null;

    lock (methodLock_)
    {
      try
      {
        // grab a read lock
        closeLock_.AcquireReaderLock(Timeout.Infinite);

        try
        {
          // Check for connection failure
          CheckAlreadyClosed();

          if (transaction != null)
          {
            lock (transaction)
            {
              LocalTransactionProxy lt;
              if ((lt = transaction as LocalTransactionProxy) != null)
              {
                // this generally does not apply - one gets a "SIErrorException getting active session object: javax.transaction.xa.XAException: Transaction has already committed or rolled back"
                // from pointValidation, but this does (e.g. begin consumer transaction, send nd, consume, rollback, receive => this gets thrown)
                if (!lt.IsValid)
                {
                  throw new SINotPossibleInCurrentStateException(
                      nls_.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
                }
              }
              rc = ReceiveInternal(transaction,
                                  unrecoverableReliability,
                                  destinationAddress,
                                  destinationType,
                                  criteria,
                                  reliability,
                                  0,
                                  alternateUser);}
          }
          else
          {
            rc = ReceiveInternal(null,
                                unrecoverableReliability,
                                destinationAddress,
                                destinationType,
                                criteria,
                                reliability,
                                0,
                                alternateUser);
          }
        }
        finally
        {
          // release the read lock
          closeLock_.ReleaseReaderLock();
        }
      }
      catch (ThreadInterruptedException exc)
	    {
	  	}
    } // synchronized

    // Trace return from this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "ReceiveNoWait() : Ret = " + rc);
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "ReceiveNoWait");
    }
    return rc;
  }

  /// <summary>
  /// Builds and sends a receive request and decodes the returned message. Caller holds methodLock_.
  /// </summary>
  private IJsMessage ReceiveInternal(ISITransaction transaction,
                                  Reliability unrecoverableReliability,
                                  ISIDestinationAddress destinationAddress,
                                  CoreDestinationType destinationType,
                                  ISelectionCriteria criteria,
                                  Reliability reliability,
                                  Int32 timeout,
                                  String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "ReceiveInternal");
    }

    if (tc.DebugEnabled)
    {
      String s1 = String.Format("ReceiveInternal() : Params: transaction = {0}, unrecoverableReliability = {1}, ", transaction, unrecoverableReliability);
      String s2 = String.Format("destinationAddress = {0}, destType = {1}, criteria = {2}, ", destinationAddress, destinationType, criteria);
      String s3 = String.Format("reliability = {0}, timeOut = {1} alternateUser = {2}", reliability, timeout, alternateUser);
      Tr.Debug(tc, s1 + s2 + s3);
    }

    IByteBuffer destinationAddressArray = GetDestinationAddressAsBytes(destinationAddress);

    IByteBuffer selectionCriteriaArray = GetSelectionCriteriaAsBytes(criteria);

    // by alternateUser as a MFP string to save round trips.
    CommsString altUserString = new CommsString(alternateUser);

    // Return value
    IJsMessage message = null;

    // Size example: 4 object id and reliability, 8 timeout, 4 destination type and unrecoverable
    // reliability, 4 transaction id, plus variable parts.
    IByteBuffer byteBuffer = GetByteBuffer(4 +
                                            8 +
                                            4 +
                                            4+ destinationAddressArray.NumberRemaining +
                                            selectionCriteriaArray.NumberRemaining +
                                            altUserString.EncodingLength);
    byteBuffer.WriteShort((short)ConnectionObjectId);
    if (transaction != null)
    {
      // Receives send the proxy id of the transaction, while sends use its TransactionId.
      byteBuffer.WriteInt((int)((LocalTransactionProxy)transaction).ProxyId);
    }
    else
    {
      byteBuffer.WriteInt(CommsConstants.NO_TRANSACTION);
    }
    byteBuffer.WriteShort((short)reliability);
    // Timeout is widened to 64 bits on the wire; zero means do not wait.
    byteBuffer.WriteLong((long)timeout);
    byteBuffer.WriteShort((short)destinationType);
    byteBuffer.WriteShort((short) unrecoverableReliability);
    byteBuffer.Write(destinationAddressArray);
    destinationAddressArray.Release();
    byteBuffer.Write(selectionCriteriaArray);
    selectionCriteriaArray.Release();
    altUserString.Encode(byteBuffer);
    byteBuffer.Flip();

    ReplyData obj = RequestReplyExchange(byteBuffer,
                                         JFAPSegmentType.ReceiveConnMessageRequest,
                                         MessagePriority.Medium,
                                         true);

    try
    {
      CheckCommandCompletionStatus(obj, JFAPSegmentType.ReceiveConnMessageReply);

      byteBuffer = obj.data;

      /* short flags = */
      byteBuffer.ReadShort();

      int length = (int)byteBuffer.ReadLong();

      // A negative length means no message; the method then returns null.
      if (length >= 0)
      {
        try
        {
          // The message is built straight from the reply's backing array at the current position.
          message = JsMessageFactory.Instance.CreateInboundJsMessage(byteBuffer.ByteArray, byteBuffer.Position, length);
        }
        catch (Exception e)
        {
          FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConnectionProxy.ReceiveInternal", "XMS_SIBCOMMS_9", this, new Object[] { byteBuffer });
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveInternal: Exception caught creating IJsMessage : " + e);
          }

          throw new SIConnectionLostException(nls_.FormatResString("UNABLE_TO_CREATE_JSMESSAGE_SICO1003", e));
        }
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ReceiveInternal() : Ret = " + message);
      }
    }
    finally
    {
      // release if grabbed (in CheckAppException if caused)
      obj.data.Release();
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "ReceiveInternal");
    }
    return message;
  }



  /// <summary>
  /// Creates a browser session backed by a proxy queue that receives browsed messages from the
  /// server.
  /// </summary>
  public IBrowserSession CreateBrowserSession(ISIDestinationAddress destinationAddress, CoreDestinationType destinationType, ISelectionCriteria criteria, String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateBrowserSession()");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "CreateBrowserSession(): destinationAddress = ", destinationAddress);
      Tr.Debug(tc, "CreateBrowserSession(): destinationType = " + destinationType);
      Tr.Debug(tc, "CreateBrowserSession(): criteria = " + criteria);
      Tr.Debug(tc, "CreateBrowserSession(): alternateUser = " + alternateUser);
    }

    try
    {
      // The return value
      BrowserSessionProxy theBrowserSession = null;

      lock (methodLock_)
      {
        try
        {
          // grab a read lock
          closeLock_.AcquireReaderLock(Timeout.Infinite);

          try
          {
            // Check for application errors
            CheckAlreadyClosed();

            // The group property creates the group on first use, so a queue is always available
            // here.
            IProxyQueueConversationGroup proxyQueueConversations = ProxyQueueConversationGroup;

            IBrowserProxyQueue queue = proxyQueueConversations.CreateBrowserProxyQueue();

            ClientConversationState state = (ClientConversationState)Conversation.Attachment;

            IByteBuffer destinationAddressArray = GetDestinationAddressAsBytes(destinationAddress);

            IByteBuffer selectionCriteriaArray = GetSelectionCriteriaAsBytes(criteria);

            // by alternateUser as a MFP string to save round trips.
            CommsString altUserString = new CommsString(alternateUser);
            // 10 fixed bytes: 2 object id, 2 queue id, 4 high queue bytes, 2 destination type.
            int messageLen = 10 + destinationAddressArray.NumberRemaining +
                    selectionCriteriaArray.NumberRemaining + altUserString.EncodingLength;

            IByteBuffer messageBuffer = GetByteBuffer(messageLen);
            messageBuffer.WriteShort((short)ConnectionObjectId);
            if (queue != null)
            {
              messageBuffer.WriteShort(queue.Id);
            }
            else
            {
              messageBuffer.WriteShort((short)0);
            }
            messageBuffer.WriteInt(HIGH_QUEUE_BYTES);
            messageBuffer.WriteShort((short)destinationType);
            messageBuffer.Write(destinationAddressArray);
            destinationAddressArray.Release();
            messageBuffer.Write(selectionCriteriaArray);
            selectionCriteriaArray.Release();
            altUserString.Encode(messageBuffer);
            messageBuffer.Flip();

            // FEEDBACK even if not explicit in spec - addressed explicitly as mfp string
            ReplyData obj = RequestReplyExchange(messageBuffer,
                                                JFAPSegmentType.CreateBrowserSessionRequest,
                                                MessagePriority.Medium,
                                                true);
            try
            {
              try
              {
                CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateBrowserSessionReply);
              }
              catch (SIException finalInvalid)
              {
                // playing with fire - if this Bury() doesn't clash when (put) executed by Close() ...
                state.ProxyQueueConversationHGroup.Bury(queue);
                throw finalInvalid;
              }

              theBrowserSession = new BrowserSessionProxy(Conversation,
                                                          this,
                                                          obj.data,
                                                          queue,
                                                          destinationAddress);

              // the ProxyQueue needs to know about the ConsumerSession
              queue.IBrowserSession = theBrowserSession;
            }
            finally
            {
              // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
              obj.data.Release();
            }
          }
          finally
          {
            // release the read lock
            closeLock_.ReleaseReaderLock();
          } 
        }
        catch (ThreadInterruptedException exc)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "CreateBrowserSession(): Caught ThreadInterruptedException.");
          }
        }
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateBrowserSession(): Returning: " + theBrowserSession);
      }
      return theBrowserSession;
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "CreateBrowserSession()");
      }
    }
  }

  /// <summary>
  /// Deletes a temporary destination. Takes no lock, so it can run alongside other requests and a
  /// close.
  /// </summary>
  public void DeleteTemporaryDestination(ISIDestinationAddress destinationAddress)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "DeleteTemporaryDestination()");
    }

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "DeleteTemporaryDestination(): Params: destinationAddress = " + destinationAddress);
    }

    // Check for connection failure
    CheckAlreadyClosed();

    // Convert the destinationAddress into bytes
    IByteBuffer destinationAddressArray = GetDestinationAddressAsBytes(destinationAddress);

    // Construct request buffer
    IByteBuffer reqBuffer = GetByteBuffer(2 + destinationAddressArray.NumberRemaining);
    reqBuffer.WriteShort((short)ConnectionObjectId);
    reqBuffer.Write(destinationAddressArray);
    destinationAddressArray.Release();
    reqBuffer.Flip();

    // Issue request-reply exchange
    ReplyData obj = RequestReplyExchange(reqBuffer,
                                         JFAPSegmentType.DeleteTempDestinationRequest,
                                         MessagePriority.Medium,
                                         true);

    try
    {
      CheckCommandCompletionStatus(obj, JFAPSegmentType.DeleteTempDestinationResponse);
    }
    finally
    {
      // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
      obj.data.Release();
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "DeleteTemporaryDestination() ");
    }
  }

  /// <summary>
  /// Sends a message to an exception destination with a reason code and text inserts, always as a
  /// request and reply.
  /// </summary>
  public virtual void SendToExceptionDestination(ISIDestinationAddress address, ISIBusMessage message, int reason, String[] inserts, ISITransaction tran, string alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "SendToExceptionDestination",
                            new Object[] { address, message, "" + reason, "" + (inserts == null ? 0 : inserts.Length), tran, "" + alternateUser});
    }

    // Closed check comes first so a closed connection fails before any encoding work.
    CheckAlreadyClosed();

    // Encode the message into an array of byte[]'s
    ClientConversationState state = (ClientConversationState)Conversation.Attachment;
    IList fragments;
    try
    {
      fragments = ((IJsMessage)message).Encode(state.CommsConnection);
    }
    catch (MessageEncodeFailedException e)
    {
      FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConnectionProxy.SendToExceptionDestination", "XMS_SIBCOMMS_11", this, new Object[] {message});
      throw new SIResourceException(e);
    }

    // Create the payload of the message by mapping the buffers into
    // ByteBuffers.
    System.Collections.ArrayList payloadByteBuffers = new System.Collections.ArrayList();

    int messageLength = 0;
    for (int i = 0; i < fragments.Count; i++)
    {
      IByteBuffer byteBuffer = WrapInByteBuffer((byte[])fragments[i]);
      messageLength += byteBuffer.Limit;
      payloadByteBuffers.Add(byteBuffer);
    }

    // prepend with control information
    {
      IByteBuffer destinationAddressBytes = GetDestinationAddressAsBytes(address);
      CommsString altUserString = new CommsString(alternateUser);

      // Header: 2 object id, address, 4 transaction id, 4 reason, 8 length, plus alternate user.
      IByteBuffer byteBuffer = GetByteBuffer(2 + destinationAddressBytes.NumberRemaining +
                                            4 +
                                            4 +
                                            8 + altUserString.EncodingLength);
      byteBuffer.WriteShort((short)ConnectionObjectId);

      if (tran != null)
      {
        byteBuffer.WriteInt(((LocalTransactionProxy)tran).TransactionId);
      }
      else
      {
        byteBuffer.WriteInt(CommsConstants.NO_TRANSACTION);
      }
      byteBuffer.Write(destinationAddressBytes);
      destinationAddressBytes.Release();
      byteBuffer.WriteInt(reason);
      altUserString.Encode(byteBuffer);
      // Total fragment bytes, like the send header, so the server can find the insert count after
      // the message.
      byteBuffer.WriteLong(messageLength);
      byteBuffer.Flip();
      payloadByteBuffers.Insert(0, byteBuffer);
    }

    if (inserts == null)
    {
      // A null inserts array is treated as empty, so a zero count is always written.
      inserts = new string[] {};
    }
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "Adding " + inserts.Length + " insert(s)");
    }
    // The insert count comes after the message fragments, then each insert as a length-prefixed
    // string.
    IByteBuffer insertControlBytes = GetByteBuffer(2);
    insertControlBytes.WriteShort(inserts != null ? (short) inserts.Length : (short) 0);
    insertControlBytes.Flip();
    payloadByteBuffers.Add(insertControlBytes);

    // One pooled string is reused for every insert and returned once at the end.
    CommsString commsString = state.GetCommsString();
    for (int insertNo = 0; insertNo < inserts.Length; insertNo++)
    {
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Adding insert [" + insertNo + "]: " + inserts[insertNo]);
      }
      commsString.SetString(inserts[insertNo]);
      IByteBuffer insertBytes = GetByteBuffer(2 + commsString.Length);
      insertBytes.WriteShort(commsString.Length);
      insertBytes.Write(commsString.Bytes);
      insertBytes.Flip();
      payloadByteBuffers.Add(insertBytes);
    }
    state.ReleaseCommsString(commsString);

    IByteBuffer[] payloadBuffers = (IByteBuffer[]) payloadByteBuffers.ToArray(typeof(IByteBuffer));

    ReplyData obj = RequestReplyExchange(payloadBuffers,
                                         JFAPSegmentType.SendToExceptionDestinationRequest,
                                         MessagePriority.Medium,
                                         true);

    try
    {
      CheckCommandCompletionStatus(obj, JFAPSegmentType.SendToExceptionDestinationReply);
    }
    finally
    {
      // release if grabbed (in CheckAppException if caused)
      obj.data.Release();
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "SendToExceptionDestination");
    }
  }

  /// <summary>
  /// Returns the listeners held on this conversation's state; clones hold their own copies.
  /// </summary>
  public ISICoreConnectionListener[] ConnectionListeners
  {
    get
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ConnectionListeners.get()");
      }

      ClientConversationState state = (ClientConversationState)Conversation.Attachment;

      // get the CAT handshake manager's set of listeners
      CatConnectionListenerGroup group = state.CatConnectionListeners;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ConnectionListeners.get()");
      }

      return group.ConnectionListeners;
    }
  }

  /// Implementation of the ISICoreConnection interface
  public Boolean IsEquivalentTo(ISICoreConnection rhs)
  {
    // note: does not rely on .Equals()
    if (rhs.MEName.Equals(MEName) &&
        ((ConnectionProxy)rhs).Conversation.SharesSameLinkAs(this.Conversation))
    {
      return true;
    }
    return false;
  }

  public string MEName
  {
    get
    {
      // The engine name comes from the link handshake, so it is the same for every conversation on
      // that link.
      ClientLinkLevelState state = (ClientLinkLevelState)Conversation.LinkLevelAttachment;
      return state.HandshakeProperties.SourceMEName;
    }
  }

  public string MEUuid
  {
    get
    {
      return meUuid_;
    }
  }

  /// <summary>
  /// Creates an ordering context on the client only; no server exchange happens.
  /// </summary>
  public IOrderingContext CreateOrderingContext()
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateOrderingContext");
    }

    // Check for application errors
    CheckAlreadyClosed();

    OrderingContextProxy context = null;

    // Second closed check under the locks covers a close that finished between the first check and
    // taking the locks.
    lock (methodLock_)
    {
      // grab a read lock
      closeLock_.AcquireReaderLock(Timeout.Infinite);

      try
      {
        // FEEDBACK - check <i>Sessions</i> for explanation why this is
        // still needed after getting methodLock_ lock & read closelock.
        // Check for connection failure & closeLock to protect conversation group
        CheckAlreadyClosed();

        // Create a context.  There is no exchange with the server.
        context = new OrderingContextProxy(Conversation, this);
      }
      finally
      {
        // release the read lock
        closeLock_.ReleaseReaderLock();
      }
    } // synchronized

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CreateOrderingContext");
    }

    return context;
  }

  public String ResolvedUserId
  {
    get
    {
      return resolvedUserId_;
    }
  }

  /// Implementation of the ISICoreConnection interface
  public void AddConnectionListener(ISICoreConnectionListener listener)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "AddConnectionListener()");
    }

    try
    {
      // check for a null listener
      if (listener == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "AddConnectionListener(): listener == null!");
        }
        throw new ArgumentNullException("listener");
      }

      // check that the connection is still valid
      CheckAlreadyClosed();

      ClientConversationState state = (ClientConversationState)Conversation.Attachment;

      // add the listener to CAT handshake manager's set of listeners
      CatConnectionListenerGroup group = state.CatConnectionListeners;

      // add the listener
      group.Add(listener);
    }
    finally
    {
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "AddConnectionListener()");
      }
    }
  }


// prototype info says that reliability and unrecov are the first two not last 2 params
  public IConsumerSession CreateConsumerSession(ISIDestinationAddress destinationAddress,
                                                CoreDestinationType destinationType,
                                                ISelectionCriteria criteria,
                                                Reliability reliability,
                                                Boolean enableReadAhead,
                                                Boolean noLocal,
                                                Reliability unrecoverableReliability,
                                                Boolean bifurcatable,
                                                String alternateUser)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateConsumerSession()");
    }

    // Return object (to be created)
    ConsumerSessionProxy consumerSessionProxy = null;

    // Trace entry into this method
    if (tc.DebugEnabled)
    {
      Tr.Debug(tc, "CreateConsumerSession() : Params: destinationAddress = " + destinationAddress +
                            " destType = " + destinationType.ToString() +
                            ", criteria = " + criteria +
                            ", reliability = " + reliability +
                            ", enableReadAhead = " + enableReadAhead +
                            ", noLocal =  " + noLocal +
                            ", unrecoverableReliability = " + unrecoverableReliability +
                            ", bifurcatable = " + bifurcatable +
                            ", alternateUser = " + alternateUser);
    }

    // Create the consumer session.  An ID is returned from the MS
    // so that it can be matched to requests from the MP

    // Ensure bifurcatable consumers cannot have read ahead enabled
    if(bifurcatable == true)
    {
      enableReadAhead = false;
    }

    ClientConversationState state = (ClientConversationState) Conversation.Attachment;

    // Multicast only if this connection allows it; trying unicast first applies when multicast is
    // on and unicast is off.
    bool multicastEnabled = state.MulticastEnabled;
    bool tryUnicastFirst = state.MulticastEnabled && !state.UnicastEnabled;

    // Multicast is only supported for the topic space destination type
    if (destinationType != CoreDestinationType.TopicSpace)
    {
       if (tc.DebugEnabled)
          Tr.Debug(tc, "Disabling multicast for this destination type: " + destinationType);
       multicastEnabled = false;
    }

    // Multicast messages come unasked, onto the read-ahead proxy queue that is converted below
    enableReadAhead = enableReadAhead || multicastEnabled;

    lock (methodLock_)
    {
      try
      {
        // grab a read lock
        closeLock_.AcquireReaderLock(Timeout.Infinite);

        try
        {
          // Check for application errors
          CheckAlreadyClosed();

          // Get a proxy queue
          IAsynchConsumerProxyQueue proxyQueue = null;  // The proxy queue

          IProxyQueueConversationGroup proxyQueueConversations = null;

          if (enableReadAhead)
          {
            // Get our proxy queue conversations

            proxyQueueConversations = state.ProxyQueueConversationHGroup;
            if (proxyQueueConversations == null)
            {
              ProxyQueueConversationGroupFactory factory = ProxyQueueConversationGroupFactory.Instance ;
              proxyQueueConversations = factory.Create(Conversation);
              state.ProxyQueueConversationGroup = proxyQueueConversations;
            }
            proxyQueue = proxyQueueConversations.CreateReadAheadProxyQueue(unrecoverableReliability);
          }


          IByteBuffer destinationAddressArray = GetDestinationAddressAsBytes(destinationAddress);

          IByteBuffer selectionCriteriaArray = GetSelectionCriteriaAsBytes(criteria);

          CommsString altUserString = new CommsString(alternateUser);

          IByteBuffer buffer = GetByteBuffer(2 + 14 + destinationAddressArray.NumberRemaining +
                                              selectionCriteriaArray.NumberRemaining +
                                              altUserString.EncodingLength);
          buffer.WriteShort((short)ConnectionObjectId);
          if (proxyQueue != null)
          {
            buffer.WriteShort(proxyQueue.Id);
          }
          else
          {
            buffer.WriteShort((short)0);
          }

          ConsumerFlags flags = ConsumerFlags.None;
          if (enableReadAhead)
          {
            flags |= ConsumerFlags.ReadAhead;
          }
          if (noLocal)
            flags |= ConsumerFlags.NoLocal;

          // Multicast is requested when enabled or when unicast is to be tried first.
          if (multicastEnabled || tryUnicastFirst)
            flags |= ConsumerFlags.Multicast;

          // Unicast is offered unless this connection is set to try unicast first.
          if (!tryUnicastFirst)
             flags |= ConsumerFlags.Unicast;

          if(bifurcatable == true)
          {
            flags |= ConsumerFlags.Bifurcatable;
          }

          buffer.WriteShort((short) flags);
          buffer.WriteShort((short)reliability);
          buffer.WriteInt(HIGH_QUEUE_BYTES);

          buffer.WriteShort((short)destinationType);
          // Unspecified unrecoverable reliability is sent and stored as assured persistent.
          if (unrecoverableReliability == Reliability.UNSPECIFIED)
          {
              unrecoverableReliability = Reliability.ASSURED_PERSISTENT;

          }
          buffer.WriteShort((short)unrecoverableReliability);
          buffer.Write(destinationAddressArray);
          destinationAddressArray.Release();
          buffer.Write(selectionCriteriaArray);
          selectionCriteriaArray.Release();
          altUserString.Encode(buffer);
          buffer.Flip();

          // FEEDBACK even if not explicit in spec - addressed explicitly as mfp sring
          ReplyData obj = RequestReplyExchange(buffer,
                                              JFAPSegmentType.CreateConsumerSessionRequest,
                                              MessagePriority.Medium,
                                              true);

          try
          {
            try
            {
              CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateConsumerSessReply);
            }
            catch (Exception finalInvalid)
            {
              // playing with fire - if this Bury() doesn't clash when (put) executed by Close() ...
              if (proxyQueue != null)
              {
                state.ProxyQueueConversationHGroup.Bury(proxyQueue);
              }
              throw finalInvalid;
            }

            // Get processor Id
            IByteBuffer reply = obj.data;

            // Reply starts with the processor id and then the server's consumer flags, which
            // decide the delivery mode.
            long mpid = reply.ReadLong();
            short flagsFromRemote = reply.ReadShort();
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Message Processor Id", "" + mpid);
              Tr.Debug(tc, "Consumer flags", "" + flagsFromRemote);
            }

            // Examine the consumer flags to see whether
            // the remote server (or the connection factory)
            // has forced us to use unicast.
            bool mcast = false;
            bool rmm = false;
            // Multicast only when both sides agree; the reply then carries address, port and
            // stream.
            if (multicastEnabled && ((flagsFromRemote & (short)ConsumerFlags.Multicast) != 0))
            {
               // we can go multicast

               mcast = true;
               rmm = (flagsFromRemote & (short)ConsumerFlags.ReliableMulticast) != 0;

               CommsString encoder = state.GetCommsString();

               // Read the IP address
               short len = reply.ReadShort();
               byte[] bytes = new byte[len];
               reply.Read(bytes);
               encoder.SetBytes(bytes);
               String multicastIpAddress = encoder.String;

               // Read the port
               int port = reply.ReadShort();
               // Port travels as a signed short; adding 65536 restores ports above 32767, e.g. -1
               // becomes 65535.
               if (port < 0)
                  port += 65536;

               // Read the RMM stream
               len = reply.ReadShort();
               bytes = new byte[len];
               reply.Read(bytes);
               encoder.SetBytes(bytes);
               String rmmStream = encoder.String;
               state.ReleaseCommsString(encoder);

               if (tc.DebugEnabled)
               {
                  Tr.Debug(tc, "A multicast session will be used:",
                       new String[] {"Multicast IP Address: " + multicastIpAddress,
                                     "Data port           : " + port,
                                     "RMM Stream          : " + rmmStream,
                                     "Use reliable RMM    : " + rmm});
               }

               // Work out the correct interface to use
               IMulticastReceiver instance =
                  IBM.XMS.SIB.Comms.Multicast.MulticastReceiver.GetInstance(multicastIpAddress,
                                                                            state.MulticastInterface,
                                                                            rmmStream,
                                                                            rmm,
                                                                            port);

               // Convert the queue to a muilticast proxy queue
               proxyQueue = proxyQueueConversations.ConvertMulticastProxyQueue(proxyQueue,
                                                                               instance);

            }
            else if (!multicastEnabled && ((flagsFromRemote & (short)ConsumerFlags.Multicast) != 0))
            {
               // The server has asked us to go multicast even though
               // we did not ask for it!!

               if (tc.DebugEnabled)
                  Tr.Debug(tc, "The server told us to go multicast even though we did not ask for it");

               // The server chose multicast though the client did not enable it; session creation
               // fails.
               throw new SIException(nls_.FormatResString("SERVER_REQUESTED_MULTICAST_SICO1026", null, null));
            }
            else if (multicastEnabled && ((flagsFromRemote & (short)ConsumerFlags.Multicast) == 0))
            {
               // We doubt this will ever happen because we would normally
               // just shut down the TCP connection if multicast was not available

               if (tc.DebugEnabled)
                  Tr.Debug(tc, "The server does not support multicast");

               ClientConversationState s = (ClientConversationState)Conversation.Attachment;
               // Client wanted multicast and the server refused; session creation fails rather
               // than falling back.
               throw new SIException(nls_.FormatResString("MULTICAST_NOT_AVAILABLE_SICO2031", s.ISICoreConnection.MEName, null));
            }
            else
            {
               multicastEnabled = false;
            }

            consumerSessionProxy = new ConsumerSessionProxy(Conversation,
                                                             this,
                                                             obj.data,
                                                             proxyQueue,
                                                             unrecoverableReliability,
                                                             mcast,
                                                             rmm,
                                                             destinationAddress,
                                                             mpid,
                                                             false);
          }
          finally
          {
            // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
            obj.data.Release();
          }

          // the ProxyQueue needs to know about the ConsumerSession
          if (proxyQueue != null)
          {
            // Set after the reply is released; the consumer is null here if construction failed.
            proxyQueue.ConsumerSession = consumerSessionProxy;
          }
        }
        finally
        {
          // release the read lock
          closeLock_.ReleaseReaderLock();
        } 
      }
      catch (ThreadInterruptedException exc)
	    {
	  }
    }

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CreateConsumerSession() ");
    }

    return consumerSessionProxy;
  }

  /// <summary>
  /// Creates a bifurcated consumer session for an existing consumer id. An interrupt while waiting
  /// for the close lock is not caught here.
  /// </summary>
  public virtual IBifurcatedConsumerSession CreateBifurcatedConsumerSession(long id)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "CreateBifurcatedConsumerSession", new Object[] { "" + id });
    }

    BifurcatedConsumerSessionProxy bifurcatedConsumerSessionProxy = null;

    lock (methodLock_)
    {
      closeLock_.AcquireReaderLock(Timeout.Infinite);

      try
      {
        // Check for application errors
        CheckAlreadyClosed();

        // Body is the two-byte object id and the eight-byte consumer id.
        IByteBuffer buffer = GetByteBuffer(2 + 8);
        buffer.WriteShort((short)ConnectionObjectId);
        buffer.WriteLong(id);
        buffer.Flip();

        // FEEDBACK even if not explicit in spec - addressed explicitly as mfp sring
        ReplyData obj = RequestReplyExchange(buffer,
                                            JFAPSegmentType.CreateBifurcatedSessionRequest,
                                            MessagePriority.Medium,
                                            true);

        try
        {
          CheckCommandCompletionStatus(obj, JFAPSegmentType.CreateBifurcatedSessionReply);

          bifurcatedConsumerSessionProxy = new BifurcatedConsumerSessionProxy(Conversation, this, obj.data);

        }
        finally
        {
          // release of grabbed Item (in CheckAppException if caused), now obsolete, is our responsibility
          obj.data.Release();
        }
      }
      finally
      {
        // release the read lock
        closeLock_.ReleaseReaderLock();
      } 

    } //end synchronize (methodLock_)

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "CreateBifurcatedConsumerSession", new Object[] { "" + id });
    }

    return bifurcatedConsumerSessionProxy;
  }

  public String ApiLevelDescription
  {
    get
    {
      StringBuilder apiDescriptor = new StringBuilder();

      // Formatted as major.minor, e.g. major 6 and minor 0 give "6.0".
      apiDescriptor.AppendFormat("{0}.{1}", ApiMajorVersion, ApiMinorVersion);
      return apiDescriptor.ToString();
    }
  }

  public Int64 ApiMajorVersion
  {
    get
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ApiMajorVersion::get ");
      }

      ClientLinkLevelState ll = (ClientLinkLevelState)Conversation.LinkLevelAttachment;
      CATHandshakeProperties props = (CATHandshakeProperties)ll.HandshakeProperties;

      // This check is needed for older clients which are not aware that the
      // codebases are now at the same version.
      long majorVersion = (props.MajorVersion > 6) ? 6 : props.MajorVersion;
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ApiMajorVersion::get ");
      }
      return majorVersion;
    }
  }

  public Int64 ApiMinorVersion
  {
    get
    {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "ApiMinorVersion::get() ");
        }

        ClientLinkLevelState ll = (ClientLinkLevelState)Conversation.LinkLevelAttachment;
        CATHandshakeProperties props = (CATHandshakeProperties)ll.HandshakeProperties;

        // Extract the minor version part, zero if it runs over extent and shows 'old' version
        long minorVersion = 0;
        // Below 6 the minor version is passed through; above 6 it is zero, matching the major
        // version being capped at 6.
        if (props.MajorVersion < 6)
        {
          minorVersion = props.MinorVersion;
        }
        else if (props.MajorVersion > 6)
        {
          minorVersion = 0;
        }
        else if (props.MinorVersion < 0)
        {
          minorVersion = props.MinorVersion;
        }
        else
        {
          // We are at version 6.0
          minorVersion = 0;
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ApiMinorVersion::get ");
        }
        return minorVersion;
    }
  }

  // Equivalent to CoreSPIConnection method of same name
  // <p>Used to ensure new method calls are rejected after connection closure.
  // Check this occurs before anything else in the method.
  private void CheckAlreadyClosed()
  {
    if (IsClosed)
    {
      throw new SISessionUnavailableException(nls_.FormatResString("CONNECTION_CLOSED_SICO1014"));
    }
  }

  /// <summary>
  /// Set during the handshake; CreateUniqueId uses and then clears it.
  /// </summary>
  public byte[] InitialUniqueId
  {
     set
     {
       if (tc.EntryEnabled)
       {
         Tr.Entry(tc, "InitialUniqueId : set ");
       }
       initialUniqueId_ = value;
       if (tc.EntryEnabled)
       {
         Tr.Exit(tc, "InitialUniqueId : set ");
       }
     }
  }

  /// <summary>
  /// A cached ProxyQueueConversationGroup for this connection
  /// </summary>
  private IProxyQueueConversationGroup ProxyQueueConversationGroup
  {
    get
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ProxyQueueConversationGroup.get()");
      }

      ClientConversationState state = (ClientConversationState)Conversation.Attachment;

      // The client sends all messages to a conversation group and
      // so can only obtain that which contains inbound messages
      // from the server via the Conversation itself (to keep a
      // consistent view of the world).
      IProxyQueueConversationGroup conversationGroup = state.ProxyQueueConversationHGroup;

      if (conversationGroup == null)
      {
        ProxyQueueConversationGroupFactory factory = ProxyQueueConversationGroupFactory.Instance;
        conversationGroup = factory.Create(Conversation);
        state.ProxyQueueConversationGroup = conversationGroup;
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ProxyQueueConversationGroup.get(): Returning : " + conversationGroup);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ProxyQueueConversationGroup.get()");
      }

      return conversationGroup;
    }
  }

  internal void SetMeUuid(String meUuid)
  {
    meUuid_ = meUuid;
  }

  internal void SetResolvedUserId(String resolvedUserId)
  {
    resolvedUserId_ = resolvedUserId;
  }

  /// <remarks> Serialises destination address into an array of bytes. </remarks>
  private IByteBuffer GetDestinationAddressAsBytes(ISIDestinationAddress destinationAddress)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "GetDestinationAddressAsBytes()");
    }

    // We're not doing away with SIBDestinationAddresses yet, hence this cast
    IJsDestinationAddress address = (IJsDestinationAddress)destinationAddress;

    ClientConversationState state = (ClientConversationState) Conversation.Attachment;
    CommsString destNameString = state.GetCommsString();
    CommsString busNameString = state.GetCommsString() ;

    byte[] destMeUuidBytes = null;
    if (destinationAddress != null)
    {
      destNameString.String = address.DestinationName;
      if (address.ME != null)
      {
        destMeUuidBytes = address.ME.ToByteArray();
      }
      busNameString.SetString(address.BusName);
    }

    if (destMeUuidBytes == null)
    {
      // Empty uuid is written as length zero with no bytes following.
      destMeUuidBytes = new byte[0];
    }

    int length = destNameString.EncodingLength + busNameString.EncodingLength + destMeUuidBytes.Length + 2;
    IByteBuffer buffer = GetByteBuffer(length);

    buffer.WriteShort((short) destMeUuidBytes.Length);
    if (destMeUuidBytes.Length != 0)
    {
      buffer.Write(destMeUuidBytes);
    }
    destNameString.Encode(buffer);
    busNameString.Encode(buffer);

    state.ReleaseCommsString(destNameString);
    state.ReleaseCommsString(busNameString);

    buffer.Flip();
    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "GetDestinationAddressAsBytes()");
    }

    return buffer;
  }

  /// <remarks>
  /// Serializes the selection criteria into an array of bytes -
  /// which are compacted as SelectionCriteria may be null
  /// We can not assume that we can use a ThreadLocal for this encoding
  ///  due to issues with the transaction completion method invocations and
  ///  non-will propogation for accepted requests.
  /// </remarks>
  private IByteBuffer GetSelectionCriteriaAsBytes(ISelectionCriteria criteria)
  {
    if (tc.EntryEnabled)
    {
      Tr.Entry(tc, "GetSelectionCriteriaAsBytes", criteria);
    }

    ClientConversationState state = (ClientConversationState) Conversation.Attachment;
    CommsString discStr = state.GetCommsString();
    CommsString selStr = state.GetCommsString();

    // Construct a buffer
    short domain = 0;

    if (criteria != null)
    {
      discStr.SetString(criteria.Discriminator);
      selStr.SetString(criteria.SelectorString);
      domain = (short)criteria.SelectorDomain;
    }
    IByteBuffer buffer = GetByteBuffer(2 + discStr.EncodingLength + selStr.EncodingLength);
    buffer.WriteShort(domain);
    discStr.Encode(buffer);
    selStr.Encode(buffer);
    buffer.Flip();

    state.ReleaseCommsString(discStr);
    state.ReleaseCommsString(selStr);

    if (tc.EntryEnabled)
    {
      Tr.Exit(tc, "GetSelectionCriteriaAsBytes");
    }

    return buffer;
  }
}
#pragma warning restore 1591
} // IBM.XMS.SIB.Comms.Client
