using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Client
{

/// <summary>
/// Base for the client end of a JFAP conversation. Subclasses supply CreateConversationState;
/// everything else here sends requests, checks replies and runs the handshake over the conversation
/// in Conversation.
/// </summary>
internal abstract class JFAPCommunicator
{
    /// <summary>Trace component for logging.</summary>
    ///
    private static readonly TraceComponent tc = Tr.Register(typeof(JFAPCommunicator),
                                                      "XmsSibComms",
                                                      "IBM.XMS.NLS.CWSICMessages");
    
    private static readonly NLSHelper nls = tc.NLSHelper;
    
    /// <summary>
    /// Shared by every instance. GetByteBuffer and WrapInByteBuffer take buffers from it, and
    /// ReturnBuffer gives them back to the same factory.
    /// </summary>
    private static IByteBufferFactory bufferFactory_ = ByteBufferFactory.Instance;

    /// <summary>
    /// Constants used during handshaking.
    /// </summary>
    /// 
    private const int MAX_MESSAGE_SIZE = 10000;
    /// <summary>
    /// Fallback heartbeat interval if the configuration supplies none. During negotiation it is
    /// also the floor for the interval kept in the handshake properties.
    /// </summary>
    private const short HEARTBEAT_INTERVAL = 300;
    /// <summary>
    /// The client offers these limits in the handshake. If the server names larger values, the
    /// offer still wins, because the reply is clamped with Math.Min.
    /// </summary>
    private const int MAX_TRANSMISSION_SIZE = 10000;
    /// <summary>
    /// Sent as the first byte of the handshake. The server must echo it back or the handshake
    /// fails.
    /// </summary>
    private const int HANDSHAKE_CLIENT = 1;
    
    /// <summary>
    /// API version information.
    /// </summary>
    ///
    protected const long API_MAJOR_VERSION = 6;
    /// <summary>
    /// Each part is narrowed to one byte when written into the handshake, so only values 0 to 255
    /// travel unchanged.
    /// </summary>
    protected const long API_MINOR_VERSION = 0;

    /// <summary>
    /// Sizes in bytes of the fields written into requests (a SIBUuid8 is 8 bytes).
    /// </summary>
    protected const int SIZE_OF_SHORT = 2;
    protected const int SIZE_OF_INT = 4;
    protected const int SIZE_OF_LONG = 8;
    protected const int SIZE_OF_SIBUUID = 8;

    /// <summary>
    /// The conversation state associated with this communicator.
    /// </summary>
    /// 
    private IConversationState convState_;

    /// <summary>
    /// Communications link associated with this communicator.
    /// </summary>
    /// 
    private IConversation conv_;


    /// <summary>
    /// Attach a new ConversationState to this conversation.
    /// </summary>
    ///
    protected abstract void CreateConversationState();

    /// <summary>
    /// Map a SIBus message priority to a JFAP MessagePriority.
    /// </summary>
    /// <param name="siBusMsgPriority">message priority as defined in SIBus</param>
    /// <returns>message priority as defined in JFAP</returns>
    /// 
    public static MessagePriority MapSIBusMsgPriorityToJFapMessagePriority(int siBusMsgPriority)
    {
        MessagePriority messagePriority;
        // Values above 11 clamp to High and values below 2 clamp to Low. Anything from 2 to 11 is
        // cast directly, so the MessagePriority members must line up with those numbers, e.g. 7
        // maps to whatever member has value 7.
        if (siBusMsgPriority > 11)
        {
            messagePriority = MessagePriority.High;
        } 
        else if (siBusMsgPriority < 2)
        {
            messagePriority = MessagePriority.Low;
        }
        else
        {
            messagePriority = (MessagePriority) siBusMsgPriority;
        }
        return messagePriority;
    }
    
    /// <summary>
    /// Map a JFAP MessagePriority to an IoPriority
    /// </summary>
    /// <param name="msgPriority">MessagePriority</param>
    /// <returns>IoPriority</returns>
    /// 
    public static IoPriority MapMessagePriorityToIoPriority(MessagePriority msgPriority)
    {
        // A plain numeric cast, so IoPriority and MessagePriority must keep matching underlying
        // values.
        return (IoPriority)msgPriority;
    }

    /// <summary>
    /// Create a new instance of the JFAPCommunicator class.
    /// </summary>
    /// 
    public JFAPCommunicator()
    {
        
    }


    /// <summary>
    /// Get and Set the conversation associated with this instance.
    /// </summary>
    /// 
    public IConversation Conversation
    {
        get
        {
            return conv_;
        }
        set
        {
            conv_ = value;
        }
    }


    /// <summary>
    /// Get and set the connectionObjectID for this session.
    /// </summary>
    /// 
    protected int ConnectionObjectId
    {
        get
        {
            // Fetches the conversation state from the conversation on first use, and throws if
            // there is no conversation or no state attached.
            ValidateConversationState();
            return convState_.ConnectionObjectID;
        }
        set
        {
            ValidateConversationState();
            convState_.ConnectionObjectID = value;
        }
    }


    /// <summary>
    /// Get and set the commsConnection object for this session.
    /// </summary>
    /// 
    protected ICommsConnection CommsConnection
    {
        get
        {
            ValidateConversationState();
            return convState_.CommsConnection;
        }
        set
        {
            ValidateConversationState();
            convState_.CommsConnection = value;
        }
    }


    /// <summary>
    /// Set the ISICoreConnection object.
    /// </summary>
    /// 
    protected ISICoreConnection ISICoreConnection
    {
        // Set-only. There is no getter through this class.
        set
        {
            ValidateConversationState();
            convState_.ISICoreConnection = value;
        }
    }


    /// <summary>
    /// Performs a synchronous send-follow-by-receive cycle using the communications link.
    /// </summary>
    /// <param name="data">an array of bytes to be sent (data in this buffer after position is
    /// sent)</param>
    /// <param name="sendSegType">Segment type to be sent</param>
    /// <param name="priority">Message priority</param>
    /// <param name="canPoolOnReceive">can Pool Data Buffer on Receive</param>
    /// <returns>the reply data</returns>
    protected ReplyData RequestReplyExchange(IByteBuffer data, JFAPSegmentType sendSegType,
        MessagePriority priority, bool canPoolOnReceive)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "RequestReplyExchange() ");

        // The null check comes first so that no request number is used up for a call that fails.
        if (data == null) 
        {
            if(tc.DebugEnabled)
                Tr.Debug(tc, "RequestReplyExchange(): data is null.");
            throw new ArgumentNullException("data", "data is null.");
        }

        // Peform Request-Reply exchange
        ushort reqno = NextRequestNumber();
        ReplyData replyData;

        if (tc.DebugEnabled)
            Tr.Debug(tc, "RequestReplyExchange segment conversation id: " + conv_.Id + " " + sendSegType.ToString() + " - " + sendSegType.ToString("D") + " (0x" + sendSegType.ToString("X") + ") using request number " + reqno);

        // Blocks until the reply for reqno arrives. The returned buffer is the caller's to release
        // with ReturnBuffer once read, as InitiateCommsHandshaking does.
        replyData = conv_.RequestReplyExchange(data, sendSegType, reqno, MapMessagePriorityToIoPriority(priority), canPoolOnReceive);

        if (tc.DebugEnabled)
            Tr.Debug(tc, "RequestReplyExchange completed successfully. Segment returned " + replyData.segmentType.ToString() + " - " + replyData.segmentType.ToString("D") + " (0x" + replyData.segmentType.ToString("X") + ")");

        if (tc.EntryEnabled)
            Tr.Exit(tc, "RequestReplyExchange() ");

        return replyData;
    }

    /// <summary>
    /// Performs a synchronous send-follow-by-receive cycle using the communications link.
    /// </summary>
    /// <param name="data">an array of bytes to be sent (data in this buffer after position is
    /// sent)</param>
    /// <param name="sendSegType">Segment type to be sent</param>
    /// <param name="priority">Message priority</param>
    /// <param name="canPoolOnReceive">can Pool Data Buffers on Receive</param>
    /// <returns>the reply data</returns>
    protected ReplyData RequestReplyExchange(IByteBuffer[] data, JFAPSegmentType sendSegType,
                                             MessagePriority priority, bool canPoolOnReceive)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "RequestReplyExchange() ");

        if (data == null) 
        {
            if(tc.DebugEnabled)
                Tr.Debug(tc, "RequestReplyExchange(): data is null.");
            throw new ArgumentNullException("data", "data is null.");
        }

        // Peform Request-Reply exchange
        ushort reqno = NextRequestNumber();
        ReplyData replyData;

        if (tc.DebugEnabled)
            Tr.Debug(tc, "RequestReplyExchange segment conversation id: " + conv_.Id + " " + sendSegType.ToString() + " - " + sendSegType.ToString("D") + " (0x" + sendSegType.ToString("X") + ") using request number " + reqno);

        // Same exchange as the single-buffer overload, but the buffers are passed to the
        // conversation as one array.
        replyData = conv_.RequestReplyExchange(data, sendSegType, reqno, MapMessagePriorityToIoPriority(priority), canPoolOnReceive);

        if (tc.DebugEnabled)
            Tr.Debug(tc, "RequestReplyExchange completed successfully. Segment returned " + replyData.segmentType.ToString() + " - " + replyData.segmentType.ToString("D") + " (0x" + replyData.segmentType.ToString("X") + ")");

        if (tc.EntryEnabled)
            Tr.Exit(tc, "RequestReplyExchange() ");

        return replyData;
    }


    /// <summary>
    /// Send data over the conversation without waiting for a reply.
    /// </summary>
    /// <param name="data">an array of bytes to be sent (data in this buffer after position is
    /// sent)</param>
    /// <param name="segmentType">Segment type to be sent</param>
    /// <param name="priority">Message priority</param>
    /// <param name="canPoolOnReceive">can pool data buffer on receive</param>
    protected void Send(IByteBuffer data, JFAPSegmentType segmentType, MessagePriority priority, bool canPoolOnReceive)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "Send() ");

        if (data == null) 
        {
            if(tc.DebugEnabled)
                Tr.Debug(tc, "Send(): data is null.");
            throw new ArgumentNullException("data", "data is null.");
        }

        // Every send takes a request number, even though no reply is matched against it.
        ushort reqno = NextRequestNumber();

        if (tc.DebugEnabled)
            Tr.Debug(tc, "Send segment conversation id: " + conv_.Id + " " + segmentType.ToString() + " - " + segmentType.ToString("D") + " (0x" + segmentType.ToString("X") + ") using request number " + reqno);

        // The three trailing nulls are passed straight to the conversation's Send.
        conv_.Send(data, segmentType, reqno, MapMessagePriorityToIoPriority(priority), canPoolOnReceive, null, null, null);

        if (tc.DebugEnabled)
            Tr.Debug(tc, "Send completed successfully. ");

        if (tc.EntryEnabled)
            Tr.Exit(tc, "Send() ");
    }

    /// <summary>
    /// Send data over the conversation without waiting for a reply.
    /// </summary>
    /// <param name="data">an array of bytes to be sent (data in this buffer after position is
    /// sent)</param>
    /// <param name="segmentType">Segment type to be sent</param>
    /// <param name="priority">Message priority</param>
    /// <param name="canPoolOnReceive">can pool data buffer on receive</param>
    protected void Send(IByteBuffer[] data, JFAPSegmentType segmentType, MessagePriority priority,
                        bool canPoolOnReceive)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "Send() ");

        if (data == null) 
        {
            if(tc.DebugEnabled)
                Tr.Debug(tc, "Send(): data is null.");
            throw new ArgumentNullException("data", "data is null.");
        }

        ushort reqno = NextRequestNumber();

        if (tc.DebugEnabled)
            Tr.Debug(tc, "Send segment conversation id: " + conv_.Id + " " + segmentType.ToString() + " - " + segmentType.ToString("D") + " (0x" + segmentType.ToString("X") + ") using request number " + reqno);

        conv_.Send(data, segmentType, reqno, MapMessagePriorityToIoPriority(priority), canPoolOnReceive, null, null, null);

        if (tc.DebugEnabled)
            Tr.Debug(tc, "Send completed successfully. ");

        if (tc.EntryEnabled)
            Tr.Exit(tc, "Send() ");
    }

    /// <summary>
    /// Gets the command completion code from the buffer.
    /// </summary>
    ///
    protected CompletionCode GetCommandCompletionCode(JFAPSegmentType segmentType, ReplyData replyData)
    {

        if (tc.EntryEnabled)
        {
            Tr.Entry(tc, "GetCommandCompletionCode() ");
        }

        CompletionCode completionCode;
        JFAPSegmentType receivedSegType = replyData.segmentType;
        
        // The reply either matches the expected segment type, is an Exception segment carrying a
        // code, or is treated as a lost connection.
        if (receivedSegType == segmentType)
        {
            completionCode = CompletionCode.NoException;
        }
        else if (receivedSegType == JFAPSegmentType.Exception)
        {

            // Peeks at the second short, which holds the completion code, then restores the
            // position. This way GetException can read the same bytes from the start afterwards.
            int position = replyData.data.Position;
            replyData.data.ReadShort();
            short completionCodeValue = replyData.data.ReadShort();
            completionCode = (CompletionCode)completionCodeValue;
            replyData.data.Position = position;

        }
        else 
        {

            // The received string has no space before "(0x", so the message text is not symmetric
            // with the expected string.
            string expected = segmentType.ToString("D") + " (0x" + segmentType.ToString("X")
                    + ")";
            string received = receivedSegType.ToString("D") + "(0x"
                    + receivedSegType.ToString("X") + ")";

            throw new SIConnectionLostException("JFAP Segment mismatch exception, expected: "
                    + expected + "received: " + received);
        }

        if (tc.EntryEnabled)
        {
            Tr.Exit(tc, "GetCommandCompletionCode() ");
        }

        return completionCode;

    }

    /// <summary>
    /// Check the command completion status
    /// </summary>
    ///
    protected void CheckCommandCompletionStatus(ReplyData reply, JFAPSegmentType expected)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "CheckCommandCompletionStatus()");

        CompletionCode cc = GetCommandCompletionCode(expected, reply);
        if (cc != CompletionCode.NoException)
        {
            // Reads the exception details from the reply buffer. This moves the buffer's position.
            throw GetException(reply.data, cc);
        }

        if (tc.DebugEnabled)
            Tr.Debug(tc, "CheckCommandCompletionStatus(): No exception.");


        if (tc.EntryEnabled)
            Tr.Exit(tc, "CheckCommandCompletionStatus()");
    }


    /// <summary>
    /// Method to read a single exception from the buffer
    /// </summary>
    /// <param name="bytes">the input bytes we use to read the exception</param>
    /// <param name="exceptionType">the exception type</param>
    /// <returns>the exception</returns>
    private static Exception ParseSingleException(IByteBuffer bytes, CompletionCode exceptionType)
    {
        // Read the DataElement
        DataId dataElement = 0;
        int reason = 0;
        string probeId = null;
        string message = null;
        CommsString commsString = null;

        // Read the number of data items
        short numDataItems = bytes.ReadShort();

        Exception newException = null;

        for (int j = 0; j < numDataItems; j++) 
        {
            dataElement = (DataId) bytes.ReadShort();
            // Unrecognised data ids are not skipped. Their bytes would be read as the next DataId,
            // so every id the server sends must appear here.
            switch (dataElement){
                case DataId.Message:
                {
                    // One CommsString instance is reused for both string items. Each Decode
                    // overwrites the previous text, which has already been copied out.
                    if (commsString == null)
                    {
                        commsString = new CommsString();
                    }
                    commsString.Decode(bytes);
                    message = commsString.String;
                    break;
                }
                case DataId.ProbeId:
                {
                    if (commsString == null)
                    {
                        commsString = new CommsString();
                    }
                    commsString.Decode(bytes);
                    probeId = commsString.String;
                    break;
                }
                case DataId.Reason:
                {
                    // Skip over the data type in the buffer
                    bytes.ReadShort();

                    // Read out the integer ...
                    reason = bytes.ReadInt();
                    break;            
                }
            }
        }

        // After we have read all data items, combine the message with the probeID
        if (probeId != null)
        {
            // Once there is a probe id, the message becomes the formatted resource string that
            // includes both the message and the probe id.
            message = nls.FormatResString("CORE_EXCEPTION_CWSCO8007", message, probeId);
        }

        if (tc.DebugEnabled)
            Tr.Debug(tc, "GetException(): Exception Id, Message, ProbeId, Reason = (" + exceptionType + ", "
                + message + ", " + probeId + ", " + reason + ")");

        // Now switch on the Exception type and the if-block corresponding to the exception type
        // will be executed
        switch (exceptionType)
        {
            case CompletionCode.AuthenticationException:
                {
                    newException = new SIAuthenticationException(message);
                    break;
                }
            case CompletionCode.ConnectionDroppedException:
                {
                    newException = new SIConnectionDroppedException(message);
                    break;
                }
            case CompletionCode.ConnectionLostException:
                {
                    newException = new SIConnectionLostException(message);
                    break;
                }
            case CompletionCode.ConnectionUnavailableException:
                {
                    newException = new SIConnectionUnavailableException(message);
                    break;
                }
            case CompletionCode.DestinationLockedException:
                {
                    newException = new SIDestinationLockedException(message);
                    break;
                }
            case CompletionCode.DiscriminatorSyntaxException:
                {
                    newException = new SIDiscriminatorSyntaxException(message);
                    break;
                }
            case CompletionCode.DurableSubscriptionAlreadyExistsException:
                {
                    newException = new SIDurableSubscriptionAlreadyExistsException(message);
                    break;
                }
            case CompletionCode.DurableSubscriptionMismatchException:
                {
                    newException = new SIDurableSubscriptionMismatchException(message);
                    break;
                }
            case CompletionCode.DurableSubscriptionNotFoundException:
                {
                    newException = new SIDurableSubscriptionNotFoundException(message);
                    break;
                }
            case CompletionCode.InsufficientDataForFactoryTypeException:
                {
                    newException = new SIInsufficientDataForFactoryTypeException(message);
                    break;
                }
            case CompletionCode.InvalidDestinationPrefixException:
                {
                    newException = new SIInvalidDestinationPrefixException(message);
                    break;
                }
            case CompletionCode.LimitExceededException:
                {
                    newException = new SILimitExceededException(message);
                    break;
                }
            case CompletionCode.NotAuthorizedException:
                {
                    newException = new SINotAuthorizedException(message);
                    break;
                }
            case CompletionCode.SelectorSyntaxException:
                {
                    newException = new SISelectorSyntaxException(message);
                    break;
                }
            case CompletionCode.SessionDroppedException:
                {
                    newException = new SISessionDroppedException(message);
                    break;
                }
            case CompletionCode.SessionUnavailableException:
                {
                    newException = new SISessionUnavailableException(message);
                    break;
                }
            case CompletionCode.TemporaryDestinationNotFoundException:
                {
                    newException = new SITemporaryDestinationNotFoundException(message);
                    break;
                }
            case CompletionCode.RollbackException:
                {
                    newException = new SIRollbackException(message);
                    break;
                }
            case CompletionCode.ResourceException:
                {
                    newException = new SIResourceException(message);
                    break;
                }
            case CompletionCode.NotPossibleInCurrentConfigurationException:
                {
                    newException = new SINotPossibleInCurrentConfigurationException(message);
                    break;
                }
            case CompletionCode.IncorrectCallException:
                {
                    newException = new SIIncorrectCallException(message);
                    break;
                }
            case CompletionCode.ErrorException:
                {
                    newException = new SIErrorException(message);
                    break;
                }
            // An unmapped completion code becomes a plain SIException, with its message wrapped in
            // a generic text.
            default:
                {
                    message = nls.FormatResString("UNKNOWN_CORE_EXCP_SICO8002", message);
                    newException = new SIException(message);
                    break;
                }
        }

        return newException;
    }

    /// <summary>
    /// Returns an Exception constructed from the bytes in the buffer.  The bytes
    /// are read from the buffer, and thus it is updated.
    /// </summary>
    /// <param name="bytes">the input bytes we use to read the list</param>
    /// <param name="exceptionType">the exception type</param>
    ///
    public static Exception GetException(IByteBuffer bytes, CompletionCode exceptionType)
    {
        if (tc.EntryEnabled)
        {
            Tr.Entry(tc, "GetException()");
        }

        // Read the number of lists of exceptions
        int exceptionDepth = bytes.ReadShort();
        Exception[] exceptionTree = new Exception[exceptionDepth];

        for (int i = 0; i < exceptionDepth; i++) 
        {
            // Skip over the data type in the buffer
            bytes.ReadShort();
            exceptionTree[i] = ParseSingleException(bytes, exceptionType);
        }

        // Links the chain from the inside out. Each element is rebuilt with the next one as its
        // inner exception, so with 3 levels, element 1 wraps element 2 and then element 0 wraps
        // the new element 1. Each exception type must have a (string, Exception) constructor.
        for (int i = exceptionDepth - 2; i >= 0; i--) 
        {
            // Rebuilding keeps only the message and the inner exception. Anything else set on the
            // parsed instance is lost.
            exceptionTree[i] = (Exception)Activator.CreateInstance(exceptionTree[i].GetType(), new Object[]{exceptionTree[i].Message, exceptionTree[i + 1]});
        }
        
        if (tc.EntryEnabled)
        {
            Tr.Exit(tc, "GetException()");
        }
        
        return exceptionTree[0];
    } // End of method GetException
    
    /// <summary>
    /// Create an instance of the CommsByteBuffer class.
    /// </summary>
    ///
    protected IByteBuffer GetByteBuffer(int size)
    {
        return bufferFactory_.Make(size);
    }
    
    /// <summary>
    /// Create an instance of the CommsByteBuffer class.
    /// The data provided by calling routine is wrapped in a byte buffer.
    /// </summary>
    ///
    protected IByteBuffer WrapInByteBuffer(byte[] data)
    {
        return bufferFactory_.Make(data);
    }
    
    /// <summary>
    /// Return a buffer obtained by a call to the GetByteBuffer or WrapInByteBuffer methods.
    /// </summary>
    ///
    protected void ReturnBuffer(IByteBuffer buf)
    {
        // Hands the buffer back to the shared factory. The caller must not use it afterwards.
        bufferFactory_.Release(buf);
        return;
    }


    /// <summary>
    /// Obtain a new request number from the ConversationState object associated
    /// with the communicator.
    /// </summary>
    /// <returns>a new request number</returns>
    /// 
    private ushort NextRequestNumber()
    {
        ValidateConversationState();
        return convState_.NextRequestNumber();
    }


    /// <summary>
    /// Check that the conversationState_ obtained from the ConversationState
    /// object in the conversation is valid. The method refreshes the conversationState_
    /// from the conversation if the reference is null.
    /// </summary>
    /// <exception cref="InvalidOperationException">if no conversation state object
    /// found</exception>
    /// 
    private void ValidateConversationState()
    {
        if (conv_ == null)
        {
            // Thrown as NullReferenceException rather than the InvalidOperationException used
            // below, so callers see two different exception types for the two failures.
            throw new NullReferenceException(nls.FormatResString("NO_CONVERSATION_SICO1008"));
        }

        // The state is looked up lazily and cached. Once it is found, later changes to
        // conv_.Attachment are not picked up here.
        if (convState_ == null)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "No conversation state found, get one.");

            // Look for a conversation state object in the conversation ...
            convState_ = (IConversationState)conv_.Attachment;

            if (convState_ == null)
            {
                // No conversation state object. This will cause a null pointer exceptio
                // if we just carry on and use it.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "No conversation state found.");

                throw new InvalidOperationException(nls.FormatResString("NO_CONVERSATION_STATE_SICO1009"));
            }
        }
    }
    
    
    
    /// <summary>
    /// Method to start the handshake negotiation process with the other end.
    /// </summary>
    /// 
    protected void InitiateCommsHandshaking()
    {
        // Entry tracing here depends on DebugEnabled, not EntryEnabled, even though the Exit at
        // the end checks EntryEnabled.
        if(tc.DebugEnabled)
            Tr.Entry(tc, "InitiateCommsHandshaking");
                
        // Both attachments must already be on the conversation, as CreateConversationState
        // arranges, or these casts and dereferences fail.
        ILinkLevelState llState = (ILinkLevelState) Conversation.LinkLevelAttachment;
        IHandshakeProperties properties = llState.HandshakeProperties;
        IConversationState convState = (IConversationState) Conversation.Attachment;
        ICommsConnection cc = convState.CommsConnection;
        string connInfo = "Unknown";
        if (cc != null)
        {
            connInfo = cc.ConnectionInfo;
        }

        // 1 - connection type
        // 6 - product version
        // 6 - FAP level
        // 12 - max message size
        // 8 - max transmission size
        // 6 - heartbeat interval
        // 6 - capabilities
        // 6 - product id

        // 51 bytes in all
        int buffersize = 51;

        IByteBuffer block = GetByteBuffer(buffersize);

        ////////////// Write out first byte - setting your type - client normally  
        block.Write((byte)JFAPCommunicator.HANDSHAKE_CLIENT);

        // Set the API version to be this one
        byte majorVersion = (byte)JFAPCommunicator.API_MAJOR_VERSION;
        byte minorVersion = (byte)JFAPCommunicator.API_MINOR_VERSION;

        block.WriteShort((short)HandshakeProperties.ProductVersion);
        block.WriteShort((short)2);
        block.Write(majorVersion);
        block.Write(minorVersion);

        // The client's own values are stored first. Any field the server leaves out of its reply
        // keeps the value offered here.
        properties.MajorVersion = majorVersion;
        properties.MinorVersion = minorVersion;

        // Add the FAPLevel
        block.WriteShort((short)HandshakeProperties.FAPLevel);
        block.WriteShort((short)2);
        block.WriteShort(VersionDefs.CURRENT_FAP_VERSION);

        properties.FAPLevel = VersionDefs.CURRENT_FAP_VERSION;

        // Add the claimed maxMessageSize ...
        block.WriteShort((short)HandshakeProperties.MaxMessageSize);
        block.WriteShort((short)8);
        // Written as an 8-byte long to match the length of 8 declared just before it.
        block.WriteLong(MAX_MESSAGE_SIZE);

        properties.MaxMessageSize = MAX_MESSAGE_SIZE;

        // Add the claimed MaxTransmission size
        block.WriteShort((short)HandshakeProperties.MaxTransmissionSize);
        block.WriteShort((short)4);
        block.WriteInt(MAX_TRANSMISSION_SIZE);

        properties.MaxTransmissionSize = MAX_TRANSMISSION_SIZE;


        // Read the heartbeat interval from the configuration, defaulting to HEARTBEAT_INTERVAL.
        short heartbeat = ConfigFileDefs.GetHeartBeatInterval(HEARTBEAT_INTERVAL);

        // Add the requested HeartBeat Interval
        block.WriteShort((short)HandshakeProperties.HeartbeatInterval);
        block.WriteShort((short)2);
        // The configured value may differ from HEARTBEAT_INTERVAL and is sent as is.
        block.WriteShort(heartbeat);

        if(tc.DebugEnabled)
            Tr.Debug(tc, "InitiateCommsHandshaking(): Heartbeat interval = " + heartbeat);

        properties.HeartbeatInterval = heartbeat;

        // Add the requested capabilities
        block.WriteShort((short)HandshakeProperties.Capabilities);
        block.WriteShort((short)2);
        // Offers the full capability mask. After the reply, bits 8, 16 and 32 (mask 56) are
        // cleared again if the FAP level drops to 1.
        block.WriteShort(CapabilityDefs.CAPABILITIES_FAP_VERSION_2);

        properties.Capabilities = CapabilityDefs.CAPABILITIES_FAP_VERSION_2;

        block.WriteShort((short)HandshakeProperties.ProductId);
        block.WriteShort((short)2);
        block.WriteShort((short)ProductId.DotNet);
        
        properties.ProductId = ProductId.DotNet;

        // Flip to prepare the buffer for a send.
        block.Flip();

        ReplyData replyData = null;

        // This runs outside the try, so if the exchange itself throws, the finally does not run
        // and no reply buffer needs returning.
        replyData = RequestReplyExchange(block, JFAPSegmentType.Handshake, MessagePriority.Medium, true);

        try
        {
            // An Exception reply is raised here as the mapped SIException, then caught below and
            // rewrapped as a lost connection.
            CheckCommandCompletionStatus(replyData, JFAPSegmentType.Handshake);

            // We've now done a successful send/receive followed by a check of the required segment type.
            // ie JFAPSegmentType.Handshake A response will be a sucessfull exchange but we need to check
            // to see if the contents are what we expect. If they are not then we need to stop continuing with
            // a connect. ie activate the connection.
            block = replyData.data;
        
            // Get the replyed connection ID
            byte connType = block.Read();
        
            // Check to see if the server has returned the correct connection type
            if (connType != JFAPCommunicator.HANDSHAKE_CLIENT)
            {
                // This checks EntryEnabled but writes a Debug record.
                if (tc.EntryEnabled)
                    Tr.Debug(tc, "Unexpected connection type returned - " + connType);

                throw new SIConnectionLostException(nls.FormatResString("UNABLE_TO_NEGOTIATE_CONNECTION_SICO1023"));
            }
        
            // Loop around until all field codes are handled
            while (block.Remaining)
            {
                HandshakeProperties fieldId = (HandshakeProperties) block.ReadShort();
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "fieldId = " + fieldId);
                switch (fieldId) 
                {
                    // Handle the x.y API version
                    case HandshakeProperties.ProductVersion:
                    {
                        // Skip the length short as it is a known length
                        block.ReadShort();
                    
                        byte ServerMajorVersion = block.Read();
                        byte ServerMinorVersion = block.Read();
                    
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Server Product versions " + ServerMajorVersion + ServerMinorVersion);
                        properties.MajorVersion = ServerMajorVersion;
                        properties.MinorVersion = ServerMinorVersion;
                        break;
                    }
                    // Handle FAPLevel - a level above ours means we have to disconnect.
                    case HandshakeProperties.FAPLevel:
                    {
                        // Skip the length short as it is a known length
                        block.ReadShort();
                    
                        short fapLevel = block.ReadShort();
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Negotiated FAP Level " + fapLevel);
                        // Update the FAP Level to this version ..
                        if (fapLevel > VersionDefs.CURRENT_FAP_VERSION)
                        {
                            throw new SIConnectionLostException(nls.FormatResString("UNABLE_TO_NEGOTIATE_CONNECTION_SICO1023", connInfo));                        
                        }
                        else
                        {
                            properties.FAPLevel = fapLevel;
                        }
                    
                        break;
                    }
                    // Handle Maximum Message Size
                    case HandshakeProperties.MaxMessageSize:
                    {
                        // Skip the length short as it is a known length
                        block.ReadShort();
                    
                        long maxMsgSize = block.ReadLong();
                        // Keeps the smaller of the server's value and the client's offer. For
                        // example, a server reply of 50000 gives 10000.
                        properties.MaxMessageSize = Math.Min(maxMsgSize, MAX_MESSAGE_SIZE);
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Negotiated Message Size " + maxMsgSize);
                        break;
                    }
                    //Handle MaxTransmissionSize
                    case HandshakeProperties.MaxTransmissionSize:
                    {
                        // Skip the length short as it is a known length
                        block.ReadShort();
                    
                        int maxTSize = block.ReadInt();
                        properties.MaxTransmissionSize = Math.Min(maxTSize, MAX_TRANSMISSION_SIZE);
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Negotiated Transmission Size " + maxTSize);
                        break;
                    }
                    // Handle heartbeat
                    case HandshakeProperties.HeartbeatInterval:
                    {
                        // Skip the length short as it is a known length
                        block.ReadShort();
                    
                        // Skip the heartbeat value as we have already set our value (from our configured location) and we are not going to follow the server value
                        // that has been sent back.
                        block.ReadShort();  
                    
                        // Only update if we were able to read a valid one from the configured location
                        if (heartbeat != 0)
                        {
                            // Never below 300. A configured 120 is recorded as 300 in the
                            // properties, yet the conversation itself still gets 120.
                            properties.HeartbeatInterval = Math.Max(heartbeat, HEARTBEAT_INTERVAL);
                        }
                        Conversation.HeartbeatInterval = heartbeat;

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Negotiated Heartbeat Interval " + heartbeat);
                        break;
                    }
                    // Handle capability set
                    case HandshakeProperties.Capabilities:
                    {
                        // Skip the length short as it is a known length
                        block.ReadShort();
                    
                        short caps = block.ReadShort();
                        properties.Capabilities = caps;
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Negotiated Capabilitiy Info. " + caps);
                        break;
                    }
                    // Handle server product id
                    case HandshakeProperties.ProductId:
                    {
                        // Skip the length short as it is a known length
                        short rawServerProductId = block.ReadShort();
                    
                        // Read the server product id
                        rawServerProductId = block.ReadShort();
                        // Goes through ushort so that server ids above 32767 do not become
                        // negative enum values.
                        ProductId serverProductId = (ProductId)(ushort)rawServerProductId;

                        if(tc.DebugEnabled)
                        {
                            string info = string.Format("InitiateCommsHandshaking(): Server product id {0} = {1}", serverProductId, serverProductId.ToString("D"));
                            Tr.Debug(tc, info);
                        }

                        properties.ProductId = serverProductId;
                        properties.ProductId = serverProductId;
                        break;
                    }
                    // Unknown properties
                    default:
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Unrecognized handshake property!");
                        throw new SIConnectionLostException(nls.FormatResString("INVALID_PROP_SICO8009", fieldId));
                    }
                }
            }
        }
        catch (SIException sie)
        {
            FFDCFilter.ProcessException(sie, "IBM.XMS.SIB.Comms.Client.JFAPCommunicator.InitiateCommsHandshaking", "XMS_JFAP_10", this);

            throw new SIConnectionLostException(nls.FormatResString("UNKNOWN_CORE_EXCP_SICO8002", sie));
        }
        finally
        {
            // Return the received data buffer to the BufferPool
            ReturnBuffer(replyData.data);
        }
        
        // For a FAP level 1 connection, clear the capabilities that need FAP level 2 or later.
        if(properties.FAPLevel == VersionDefs.FAP_VERSION_1)
           properties.Capabilities = (short)(properties.Capabilities & CapabilityDefs.CAPABILITIES_FAP_VERSION_2_MASK);
        
        if (tc.DebugEnabled)
        {
            Tr.Debug(tc, "InitiateCommsHandshaking(): MajorVersion = " + properties.MajorVersion);
            Tr.Debug(tc, "InitiateCommsHandshaking(): MinorVersion = " + properties.MinorVersion);
            Tr.Debug(tc, "InitiateCommsHandshaking(): FAPLevel = " + properties.FAPLevel);
            Tr.Debug(tc, "InitiateCommsHandshaking(): MaxMessageSize = " + properties.MaxMessageSize);
            Tr.Debug(tc, "InitiateCommsHandshaking(): MaxTransmissionSize = " + properties.MaxTransmissionSize);
            Tr.Debug(tc, "InitiateCommsHandshaking(): HeartbeatInterval = " + properties.HeartbeatInterval);
            Tr.Debug(tc, "InitiateCommsHandshaking(): Capabilities = " + properties.Capabilities);
            Tr.Debug(tc, "InitiateCommsHandshaking(): ProductId = " + properties.ProductId);
        }

        if(tc.EntryEnabled)
            Tr.Exit(tc, "InitiateCommsHandshaking");
    }
} // End class JFAPCommunicator

} // End namespace IBM.XMS.SIB.Comms.Client
