using System;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using IBM.XMS;
using IBM.WMQ;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;

using IBM.XMS.WCF.NLS;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Class containing Helper methods for the IBM XMS implementation of the WCF Channel.
    /// </summary>
    internal static class XmsChannelHelper
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsChannelHelper));

        /// <summary>
        /// Checks to see whether an exception was thrown on a non-channel thread or a Timeout has occurred, and then
        /// throws the Exception or TimeoutException where appropriate.
        /// </summary>
        /// <param name="op">The operation being performed.</param>
        /// <param name="e">The Exception thrown, null if none.</param>
        /// <param name="timeout">The indication of whether or not a Timeout has occurred</param>
        /// <param name="endpointURI">The destination's endpoint.</param>
        internal static void CheckExceptionAndTimeout(OperationType op, Exception e, string timeout, string endpointURI)
        {
            // Exceptions take precedence over timeouts. When both are reported, only the
            // communications exception is raised and the timeout text is dropped.
            if (trace_.EntryEnabled) trace_.Entry("CheckExceptionAndTimeout(OperationType,Exception,String,String)", new Object[] { op, e, timeout, endpointURI });

            // If there was an exception thrown on the non channel thread then we need to throw a communications exception
            if (e != null)
            {
                // ThrowCommsException always throws, so the timeout branch below runs only when no
                // exception was passed in.
                ThrowCommsException(op, e, endpointURI);
            }
            // If a timeout has occurred then we need to throw a Timeout exception.
            else if (timeout != null)
            {
                ThrowTimeoutException(op, timeout, endpointURI);
            }
            // This line is reached only when both e and timeout are null, which is the one path
            // that returns normally.
            if (trace_.EntryEnabled) trace_.Exit("CheckExceptionAndTimeout(OperationType,Exception,String,String)");
        }
        /// <summary>
        /// Throws a WCF TimeoutException
        /// </summary>
        /// <param name="op">The operation when the exception occurred.</param>
        /// <param name="timeout">The timeout value</param>
        /// <param name="endpointURI">The destination's endpoint.</param>
        internal static void ThrowTimeoutException(OperationType op, string timeout, string endpointURI)
        {
            if (trace_.EntryEnabled) trace_.Entry("ThrowTimeoutException(OperationType,String,String)", new Object[] { op, timeout, endpointURI });

            string message;
            // The message key picks the localized text. The timeout value and endpoint URI are
            // passed as its two inserts, in that order.
            switch (op)
            {
                case OperationType.OPEN:
                    message = "OPEN_TIMEOUT_WCFCH0313";
                    break;

                case OperationType.CLOSE:
                    message = "CLOSE_TIMEOUT_WCFCH0312";
                    break;

                case OperationType.RECEIVE:
                    message = "RECEIVE_TIMEOUT_WCFCH0310";
                    break;

                case OperationType.SEND:
                    message = "SEND_TIMEOUT_WCFCH0311";
                    break;

                default:
                    message = "TIMEOUT_WCFCH0005";
                    break;
            }
            // The exception is always of type TimeoutException, whatever the operation, so callers
            // can catch it the same way in every case.
            Exception exception = ExceptionHelper.Create(typeof(TimeoutException),message, new object[] { timeout, endpointURI }, trace_, null);
            if (trace_.EntryEnabled) trace_.throwBlock("ThrowTimeoutException(OperationType,String,String)", exception);
            throw exception;
        }
        /// <summary>
        /// Throws a WCF communications exception.
        /// </summary>
        /// <param name="op">The operation when the exception occurred.</param>
        /// <param name="innerException">the exception caught.</param>
        /// <param name="endpointURI">The destination's endpoint.</param>
        internal static void ThrowCommsException(OperationType op, Exception innerException, string endpointURI)
        {
            if (trace_.EntryEnabled) trace_.Entry("ThrowCommsException(OperationType,Exception,String)", new Object[] { op, innerException, endpointURI });

            Type exceptionType;
            string message;
            // A failure to open maps to EndpointNotFoundException so WCF callers can tell an
            // unreachable destination apart from a failure on a channel that is already open.
            switch (op)
            {
                case OperationType.OPEN:
                    exceptionType = typeof(EndpointNotFoundException);
                    message = "OPEN_ERROR_WCFCH0309";
                    break;

                case OperationType.CLOSE:
                    exceptionType = typeof(CommunicationException);
                    message = "CLOSE_ERROR_WCFCH0308";
                    break;

                case OperationType.RECEIVE:
                    exceptionType = typeof(CommunicationException);
                    message = "RECEIVE_ERROR_WCFCH0306";
                    break;

                case OperationType.SEND:
                    exceptionType = typeof(CommunicationException);
                    message = "SEND_ERROR_WCFCH0307";
                    break;

                default:
                    exceptionType = typeof(CommunicationException);
                    message = "COMMS_ERROR_WCFCH0008";
                    break;
            }

            // An aborted inner exception keeps its aborted type, so callers still see an abort
            // rather than a general communications failure. The message key chosen above for the
            // operation is kept.
            if (innerException is CommunicationObjectAbortedException)
            {
                exceptionType = typeof(CommunicationObjectAbortedException);
            }

            Exception exception = ExceptionHelper.Create(exceptionType, message, new object[] { endpointURI }, trace_, null, innerException);
            if (trace_.EntryEnabled) trace_.throwBlock("ThrowCommsException(OperationType,Exception,String)", exception);
            throw exception;
        }
        /// <summary>
        /// Validates a timeout value to determine if it has a valid value, otherwise an exception is thrown.
        /// </summary>
        /// <param name="timeout">The timeout to be validated.</param>
        internal static void ValidateTimeout(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("ValidateTimeout(TimeSpan)", new Object[] { timeout});

            // Zero is allowed and means no wait; only negative spans are rejected.
            // TimeSpan.MaxValue also passes this check.
            if (timeout < TimeSpan.Zero)
            {
                Exception exception = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004",new object[] { timeout }, trace_, null);
                if (trace_.EntryEnabled) trace_.throwBlock("ValidateTimeout(TimeSpan)", exception);
                throw exception;
            }
            if (trace_.EntryEnabled) trace_.Exit("ValidateTimeout(TimeSpan)");
        }

        /// <summary>
        /// Writes the message contents, properties and headers for a SOAP JMS message.
        /// </summary>
        /// <param name="msg">The JMS message to write contents of the WCF message into.</param>
        /// <param name="msgBody">The buffer containing the serialized WCF message.</param>
        /// <param name="jmsRepyTo">The Destination to reply to.</param>
        /// <param name="endpointURL">The destinations URI.</param>
        /// <param name="targetService">The target service of the message.</param>
        /// <param name="soapAction">The SOAP action of the WCF message.</param>
        /// <param name="correlId">The correlation Id of the message.</param>
        /// <param name="oneWay">True is to indicate a One-Way request, otherwise a request/reply JMS type is set.</param>
        internal static void WriteSoapJMSRequestMessageContents(IBytesMessage msg, ArraySegment<byte> msgBody, IDestination jmsRepyTo, string endpointURL, string targetService, string soapAction, byte[] correlId, bool oneWay)
        {
            if (trace_.EntryEnabled) trace_.Entry("WriteSoapJMSRequestMessageContents(IBytesMessage,ArraySegment<byte>,IDestination,String,String,String,byte [ ],Boolean)", new Object[] { 
                                                                                                                                                                    msg, 
                                                                                                                                                                    msgBody, 
                                                                                                                                                                    jmsRepyTo, 
                                                                                                                                                                    endpointURL, 
                                                                                                                                                                    targetService, 
                                                                                                                                                                    soapAction, 
                                                                                                                                                                    correlId, 
                                                                                                                                                                    oneWay });

            // The endpointURL is provided to indicate where the request message is being sent to.
            msg.SetStringProperty("endpointURL", endpointURL);
            // The targetService is provided to indicate the service the message is destined for.
            msg.SetStringProperty("targetService", targetService);
            // The ContentType is provided to indicate that the message is a SOAP 1.1 message.
            msg.SetStringProperty("contentType", "text/xml; charset=utf-8");
            // A Transport Version of 1 is provided as there is no version setting for JMS binding, so 1 is hardcoded here.
            msg.SetStringProperty("transportVersion", "1");
            // The SOAP action of the message is set if there is one.
            msg.SetStringProperty("soapAction", soapAction);

            // Ensure we are using UTF-8 (1208) as our data translation
            msg.SetIntProperty("JMS_IBM_Character_Set", 1208);
            // For backout, causing the message to go to the DLQ ready for investigation by a MQ Admnistrator
            msg.SetIntProperty("JMS_IBM_Report_Discard_Msg", MQC.MQRO_DISCARD_MSG);

            // A datagram expects no reply; a request does. Replies are written with message
            // type 2 in WriteSoapJMSReplyMessageContents.
            if (oneWay)
            {
                // If this is supposed to be a OneWay, set the datagram message type.
                msg.SetIntProperty("JMS_IBM_MsgType",MQC.MQMT_DATAGRAM);
            }
            else
            {
                // If this is supposed to be a request/reply, set the request message type.
                msg.SetIntProperty("JMS_IBM_MsgType",MQC.MQMT_REQUEST);
            }
            // Report options are only worth asking for when there is somewhere to send the
            // reports, so they are set only together with a ReplyTo destination.
            if (jmsRepyTo != null)
            {
                // If there is a destination to reply to, set the JMS ReplyTo destination and report options
                msg.JMSReplyTo = jmsRepyTo;
                msg.SetIntProperty("JMS_IBM_Report_Exception", MQC.MQRO_EXCEPTION_WITH_FULL_DATA);
                msg.SetIntProperty("JMS_IBM_Report_Expiration", MQC.MQRO_EXPIRATION_WITH_FULL_DATA);
            }
            // The same bytes become the MQMD MsgId and, in "ID:"-prefixed hex, the JMS
            // CorrelationID, so a reply correlated on either form matches this request.
            if (correlId != null)
            {
                msg.SetBytesProperty("JMS_IBM_MQMD_MsgId", correlId);
                msg.JMSCorrelationID = RequestIdGenerator.Bin2Hex(correlId);
            }

            // Write the actual contents of the WCF message to the JMS message.
            msg.WriteBytes(msgBody.Array, msgBody.Offset,msgBody.Count);

            if (trace_.EntryEnabled) trace_.Exit("WriteSoapJMSRequestMessageContents(IBytesMessage,ArraySegment<byte>,IDestination,String,String,String,byte [ ],Boolean)");
        }
        /// <summary>
        /// Writes the message contents, properties and headers for a SOAP JMS reply message.
        /// </summary>
        /// <param name="msg">The JMS message to write contents of the WCF message into.</param>
        /// <param name="msgBody">The array containing the serialized WCF message.</param>
        /// <param name="offset">The offset of where the message begins in the msgBody.</param>
        /// <param name="length">The length of the message in the msgBody</param>
        /// <param name="msgId">The message Id of the reply message being built.</param>
        /// <param name="correlId">The correlation Id of the reply message being built.</param>
        internal static void WriteSoapJMSReplyMessageContents(IBytesMessage msg, byte[] msgBody, int offset, int length, byte[] msgId, string correlId)
        {
            if (trace_.EntryEnabled) trace_.Entry("WriteSoapJMSReplyMessageContents(IBytesMessage,byte [ ],int,int,byte [ ],String)", new Object[] { msg, msgBody, offset, length, msgId,correlId });

            // A null msgId leaves the MsgId for the provider to assign. The CorrelationID below is
            // still set even when it is null.
            if (msgId != null)
            {
                // Write the MessageId property for the reply
                msg.SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
            }
            // Write the CorrelationId property for the reply
            msg.JMSCorrelationID = correlId;
            // The ContentType is provided to indicate that the message is a SOAP 1.1 message.
            msg.SetStringProperty("contentType", "text/xml; charset=utf-8");
            // A Transport Version of 1 is provided as there is no version setting for JMS binding, so 1 is hardcoded here.
            msg.SetStringProperty("transportVersion", "1");
            // Ensure we are using UTF-8 (1208) as our data translation
            msg.SetIntProperty("JMS_IBM_Character_Set", 1208);
            // MsgType 2 marks a reply, which pairs with the request type 1 set in
            // WriteSoapJMSRequestMessageContents.
            msg.SetIntProperty("JMS_IBM_MsgType", 2);

            // A null body sends a reply that carries properties only. In that case offset and
            // length are ignored.
            if (msgBody != null)
            {
                // Write the actual contents of the WCF message to the JMS message.
                msg.WriteBytes(msgBody, offset, length);
            }

            if (trace_.EntryEnabled) trace_.Exit("WriteSoapJMSReplyMessageContents(IBytesMessage,byte [ ],int,int,byte [ ],String)");
        }

        /// <summary>
        /// Converts a consumed JMS message into a corresponding WCF Message.
        /// </summary>
        /// <param name="msg">the JMS message to be converted.</param>
        /// <param name="encoder">The message encoder to be used to convert the message.</param>
        /// <param name="bufferManager">The buffer manager to be used.</param>
        /// <returns>the WCF message.</returns>
        internal static Message ConvertToWCFMessage(IMessage msg, MessageEncoder encoder, BufferManager bufferManager)
        {
            if (trace_.EntryEnabled) trace_.Entry("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", new Object[] { msg, encoder, bufferManager });

            // A null message is only recorded in an FFST here. Processing then goes on, and a null
            // msg will fail on the first access below.
            if (msg == null)
            {
                FFDCHelper.WriteFFST("XmsChannelHelper.ConvertToWCFMessage", "WCF002001", null, null);
            }

            byte[] tempBuffer = null;
            Message wcfMessage = null;

            try
            {
                if (msg is IBytesMessage)
                {
                    IBytesMessage bMsg = (IBytesMessage)msg;
                    if (trace_.DebugEnabled) trace_.Debug("IBytesMessage: ", new Object[] { bMsg });

                    // An empty bytes body leaves wcfMessage null, and the method then returns null
                    // instead of throwing.
                    if (bMsg.BodyLength > 0)
                    {
                        // TakeBuffer may return a larger array than asked for, so the segment uses
                        // the count ReadBytes actually returned, not the array length.
                        tempBuffer = bufferManager.TakeBuffer((int)bMsg.BodyLength);
                        int len = bMsg.ReadBytes(tempBuffer);
                        wcfMessage = encoder.ReadMessage(new ArraySegment<byte>(tempBuffer, 0, len), bufferManager);
                    }
                }
                else if (msg is ITextMessage)
                {
                    ITextMessage tMsg = (ITextMessage)msg;
                    String text = tMsg.Text;
                    byte[] textBuffer = null;
                    if (trace_.DebugEnabled) trace_.Debug("ITextMessage: ", new Object[] { tMsg });

                    // An empty or null text body also gives a null result rather than an
                    // exception.
                    if (text != null && text.Length > 0)
                    {
                        System.Text.UTF8Encoding utf8Bytes = new System.Text.UTF8Encoding();
                        textBuffer = utf8Bytes.GetBytes(text);
                        if (trace_.DebugEnabled) trace_.Debug(" - tempBuffer.GetLength(0): ", new Object[] { textBuffer.GetLength(0) });

                        // The pooled buffer can be larger than textBuffer, so the segment length
                        // comes from textBuffer and not from tempBuffer.
                        tempBuffer = bufferManager.TakeBuffer(textBuffer.GetLength(0));
                        Buffer.BlockCopy(textBuffer, 0, tempBuffer, 0, textBuffer.GetLength(0));

                        wcfMessage = encoder.ReadMessage(new ArraySegment<byte>(tempBuffer, 0, textBuffer.GetLength(0)), bufferManager);
                    }
                }
                else
                {
                    // Only bytes and text messages carry SOAP payloads. Any other message type is
                    // rejected here, and the catch below then wraps that rejection as a
                    // bad-message error.
                    Exception exception = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "COMMS_ERROR_WCFCH0302", new Object[] { msg.JMSMessageID }, trace_, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", exception, 1);
                    throw exception;
                }

                // Set the SOAP action on the WCF message, if there is one and we are using wsa:Addressing Version 0
                // where we do not expect the SOAP action to have been set from within the message. (Any other version
                // makes no sense to set this here as the SOAP action would be wrong as it should have been set in the
                // incoming header.
                if (wcfMessage != null && encoder.MessageVersion.Addressing == AddressingVersion.None)
                {
                    String soapAction = msg.GetStringProperty("soapAction");
                    if (soapAction != null && soapAction.Length > 0)
                    {
                        wcfMessage.Headers.Action = soapAction;
                    }
                    String endpoint = msg.GetStringProperty("endpointURL");
                    if (endpoint != null && endpoint.Length > 0)
                    {
                        // A bit of a workaround, as there is a bug in the ChannelFactory which prevents
                        // the EndpointAddress being modified with the endpoint URI that we were created on.
                        // for some situations.
                        wcfMessage.Headers.To = new Uri(endpoint);
                    }
                }
            }
            catch (Exception exception)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", exception);

                // Every failure in the conversion, including the unsupported-type exception thrown
                // above, comes out as a CommunicationException with the original as its inner
                // exception.
                Exception commsException = ExceptionHelper.Create(typeof(CommunicationException), "BAD_MESSAGE_WCFCH0314", new Object[] { msg.JMSMessageID }, trace_, null, exception);
                if (trace_.EntryEnabled) trace_.throwBlock("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", commsException, 2);
                throw commsException;
            }

            if (trace_.EntryEnabled) trace_.Exit("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", wcfMessage);
            return wcfMessage;
        }

        /// <summary>
        /// Takes a WCF message and returns the data as an ArraySegement[byte] containing the encoded data.
        /// </summary>
        /// <param name="message">the WCF message to be encoded.</param>
        /// <param name="remoteAddress">The endpoint's remote addrss.</param>
        /// <param name="encoder">The encoder being used to encode the data (SOAP 1.1).</param>
        /// <param name="bufferManager">The buffer manager being used for the created byte buffer</param>
        /// <returns>The encoded message data.</returns>
        internal static ArraySegment<byte> EncodeWCFMessage(Message message, EndpointAddress remoteAddress, MessageEncoder encoder, BufferManager bufferManager)
        {
            if (trace_.EntryEnabled) trace_.Entry("EncodeWCFMessage(Message,EndpointAddress,MessageEncoder,BufferManager)", new Object[] { message, remoteAddress, encoder, bufferManager });

            try
            {
                // With WS-Addressing, the remote address supplies the To and other addressing
                // headers. Without it, those headers cannot be written, so the Action is cleared
                // instead.
                if (message.Version.Addressing != AddressingVersion.None)
                {
                    if (remoteAddress != null)
                    {
                        remoteAddress.ApplyTo(message);
                    }
                }
                else
                {
                    // Without addressing, the message Action is cleared
                    message.Headers.Action = null;
                }

                // Written to a stream, which places no size limit on the encoded message, then
                // copied into a buffer from bufferManager, which holds the returned segment.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                encoder.WriteMessage(message, stream);
                ArraySegment<byte> encodedMessage = new ArraySegment<byte>(bufferManager.TakeBuffer((int)stream.Length), 0, (int)stream.Length);
                Buffer.BlockCopy(stream.GetBuffer(), 0, encodedMessage.Array, 0, encodedMessage.Count);

                if (trace_.EntryEnabled) trace_.Exit("EncodeWCFMessage(Message,EndpointAddress,MessageEncoder,BufferManager)", encodedMessage);
                return encodedMessage;
            }
            finally
            {
                // Always close the WCF message, as it is no longer required.
                message.Close();
            }
        }
        /// <summary>
        /// Processes the XMS message to see if it is a MQ Report message which requires throwing an exception.
        /// </summary>
        /// <param name="msg">XMS message received as a reply.</param>
        /// <param name="endpointURI">The endpoint URI.</param>
        internal static void ValidateXMSReplyMessage(IMessage msg,string endpointURI)
        {
            // A null msg passes validation silently.
            if (trace_.EntryEnabled) trace_.Entry("ValidateXMSReplyMessage(IMessage,String)", new Object[] { msg, endpointURI });

            // We don't expect to ever recieve a nul message, but just in case.
            if (msg != null)
            {
                // Check to see if we've recieved a MQ Report message (ie. MQToJMS message type = 4), and if so, throw an 
                // Exception. The reason being that in normal MQToJMS operation, a jms User can set a MQToJMS Report 
                // message type to get the MQ API Completion Code/Reason Code returned to them but with WCF, due to 
                // serialization and such, we cannot support custom MQToJMS Report Messages as the user is issuing a 
                // WCF operation as opposed to setting up a listener to a XMS MessageConsumer looking for the MQToJMS
                // Report message. So really, any MQToJMS message type 4 (Report Message) received should cause a 
                // transport exception to be thrown stating the report was returned (the user cannot control the report)
                // as opposed to setting up a MessageConsumer and looking it out for within their own business logic.
                if (XMSC.MQMT_REPORT.ToString().Equals(msg.GetStringProperty("JMS_IBM_MsgType")))
                {
                    Exception exception = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "REPORT_MSG_RETURNED_WCFCH0317",new Object[] { endpointURI }, trace_, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("ValidateXMSReplyMessage(IMessage,String)", exception);
                    throw exception;
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("ValidateXMSReplyMessage(IMessage,String)");
        }

        /// <summary>
        /// Creates a new XMS connection based upon the endpoint URI required.
        /// </summary>
        /// <param name="connFact">The XMS connection factories to be tried in turn.</param>
        /// <param name="clientConnectionMode">The client connection mode to be used.</param>
        /// <param name="endpointUri">The endpoint target URI.</param>
        /// <returns>An IConnection associated with the URI passed in.</returns>
        internal static IConnection CreateConnection(IConnectionFactory[] connFact, int clientConnectionMode, string endpointUri)
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateConnection(IConnectionFactory [ ],int,string)", new Object[] { connFact,clientConnectionMode,endpointUri });

            IConnection connection = null;
            Exception lastException = null;

            // The loop stops at the first factory that connects. The later factories are never
            // tried and keep their settings unchanged.
            for (int i = 0; connection == null && i < connFact.Length; i++)
            {
                // Resetting here means lastException is non-null after the loop only when the last
                // factory tried also failed.
                lastException = null;

                // If we have been overridden to use connection mode client unmanaged.
                if (clientConnectionMode == XmsWCFBindingProperty.CLIENT_UNMANAGED)
                {
                    // Check to see if the connection factory property connection mode has been set and if it has,
                    // check to see if it is Client mode, and if it is, then set it to client unmanaged.
                    if (connFact[i].GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 
                        XMSC.WMQ_CM_CLIENT)
                    {
                        // Client mode and we need client/unmanaged
                        connFact[i].SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 
                            XMSC.WMQ_CM_CLIENT_UNMANAGED);
                    }
                }
                else
                {
                    // Ensure managed .NET is not trying to be used when running Client Managed as we don't yet support this.
                    if (connFact[i].GetIntProperty("XMSC_WMQ_CONNECTION_MODE") ==
                        XMSC.WMQ_CM_CLIENT)
                    {
                        // Check to make sure it's not SSL cipher spec we are using which identifies this as a .NET SSL from an XMS .NET client.
                        if (connFact[i].GetStringProperty("XMSC_WMQ_SSL_CIPHER_SPEC") != null)
                        {
                            Exception exception = ExceptionHelper.Create(typeof(CommunicationException), "MANAGED_SSL_NOT_SUPPORTED_WCFCH0204", new object[] { endpointUri }, trace_, null);
                            if (trace_.EntryEnabled) trace_.throwBlock("CreateConnection(IConnectionFactory [ ],int,string)", exception, 1);
                            throw exception;
                        }
                    }
                }
                // Try to create the connection with the next connection factory.
                try
                {
                    connection = connFact[i].CreateConnection();
                }
                catch (Exception exception)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("CreateConnection(IConnectionFactory [ ],int,string)", exception);

                    lastException = exception;
                }
            }

            // An empty connFact array leaves both connection and lastException null, and the
            // method then returns null.
            if (lastException != null)
            {
                // An exception was caught trying to create the connection with all the connection
                // factories passed in.
                Exception exception;
                bool qmgrNameIsDefault = false;

                // The messages are chosen from the first factory's settings only, even when
                // several factories were tried.
                String qmgr = connFact[0].GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
                if (qmgr == null || qmgr.Length == 0)
                {
                    qmgrNameIsDefault = true;
                }

                // More than one factory means the queue managers were enumerated, so the message
                // names the automatic choice rather than a single connection mode.
                if (connFact.Length > 1)
                {
                    // Enumerating qmgrs
                    if (qmgrNameIsDefault)
                    {
                        exception = ExceptionHelper.Create(typeof(CommunicationException), "CONNECTION_ERROR_AUTO_WCFCH0325", new object[] { endpointUri }, trace_, null, lastException);
                    }
                    else
                    {
                        exception = ExceptionHelper.Create(typeof(CommunicationException), "CONNECTION_ERROR_AUTO_QM_WCFCH0324", new object[] { qmgr, endpointUri }, trace_, null, lastException);
                    }
                }
                else
                {
                    // Either attempting to connect in server mode or binding mode, or we were told to connect to only 1
                    // qmgr in client mode
                    if (connFact[0].GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS)
                    {
                        if (qmgrNameIsDefault)
                        {
                            exception = ExceptionHelper.Create(typeof(CommunicationException), "CONNECTION_ERROR_SVR_WCFCH0327", new object[] { endpointUri }, trace_, null, lastException);
                        }
                        else
                        {
                            exception = ExceptionHelper.Create(typeof(CommunicationException), "CONNECTION_ERROR_SVR_QM_WCFCH0326", new object[] { qmgr, endpointUri }, trace_, null, lastException);
                        }
                    }
                    else
                    {
                        if (qmgrNameIsDefault)
                        {
                            exception = ExceptionHelper.Create(typeof(CommunicationException), "CONNECTION_ERROR_CLNT_QM_WCFCH0328", new object[] { endpointUri }, trace_, null, lastException);
                        }
                        else
                        {
                            exception = ExceptionHelper.Create(typeof(CommunicationException), "CONNECTION_ERROR_CLNT_WCFCH03029", new object[] { qmgr, endpointUri }, trace_, null, lastException);
                        }
                    }
                }
                if (trace_.EntryEnabled) trace_.throwBlock("CreateConnection(IConnectionFactory [ ],int,string)", exception, 2);
                throw exception;
            }

            if (trace_.EntryEnabled) trace_.Exit("CreateConnection(IConnectionFactory [ ],int,string)", connection);
            return connection;
        }

        /// <summary>
        /// Closes an XMS connection associated with an endpoint.
        /// </summary>
        /// <param name="conn">The connection to close.</param>
        /// <param name="throwExceptions">True if any exceptions caught while closing the connection should be thrown.</param>
        internal static void CloseConnection(IConnection conn, bool throwExceptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("CloseConnection(IConnection,bool)", new Object[] { conn, throwExceptions });

            try
            {
                // A null connection is ignored. When throwExceptions is false, any failure while
                // closing is swallowed without trace.
                if (conn != null)
                {
                    conn.Close();
                }
            }
            catch
            {
                if (throwExceptions) throw;
            }

            if (trace_.EntryEnabled) trace_.Exit("CloseConnection(IConnection,bool)");
        }

        /// <summary>
        ///  Handles a poison message. If the backout queue can be determined, will route to there, otherwise will 
        ///  generate a exception to be thrown. 
        /// </summary>
        /// <param name="msgConsumer">The consumer the message was received on.</param>
        /// <param name="msg">The poison message</param>
        /// <param name="transactional">True if the message was recieved inside a transaction.</param>
        /// <param name="endpointURI">The endpoint URI.</param>
        /// <returns>The exception if the message could not be backed-out, otherwise null.</returns>
        internal static Exception HandlePoisonMessage(IMessageConsumer msgConsumer, IMessage msg, bool transactional,string endpointURI)
        {
            if (trace_.EntryEnabled) trace_.Entry("HandlePoisonMessage(IMessageConsumer,IMessage,Boolean,String)", new Object[] { msgConsumer,msg, transactional,endpointURI });

            Exception poisonException=null;

            // With a null consumer or message, nothing is done and null is returned, as if the
            // handling had succeeded.
            if (msgConsumer != null && msg != null)
            {

                try
                {
                    ((IBM.XMS.Client.Impl.XmsMessageConsumerImpl) msgConsumer).HandlePoisonMessage(msg);
                }
                catch (Exception exception)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("HandlePoisonMessage(IMessageConsumer,IMessage,Boolean,String)", exception);

                    // The transactional flag only chooses which message text is used. Both paths
                    // return the exception instead of throwing it.
                    if (transactional)
                    {
                        poisonException = ExceptionHelper.Create(typeof(CommunicationException), "POISON_MSG_ERROR_WCFCH0316", new Object[] { endpointURI, msg.JMSMessageID }, trace_, null, exception);
                    }
                    else
                    {
                        poisonException = ExceptionHelper.Create(typeof(CommunicationException), "POISON_MSG_ERROR_DISCARD_WCFCH0315", new Object[] { endpointURI, msg.JMSMessageID }, trace_, null, exception);
                    }
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("HandlePoisonMessage(IMessageConsumer,IMessage,Boolean,String)", poisonException);
            return poisonException;
        }

        /// <summary>
        ///  Handles a poison reply message. If the backout queue can be determined, will route to there, otherwise will 
        ///  generate a exception to be thrown. 
        /// </summary>
        /// <param name="conn">The connection used to create the receiver.</param>
        /// <param name="requestDest">The request destination.</param>
        /// <param name="replyDest">The reply destination.</param>
        /// <param name="msg">The poison message</param>
        /// <param name="transactional">True if the message was recieved inside a transaction.</param>
        /// <param name="endpointURI">The endpoint URI.</param>
        /// <returns>The exception if the message could not be backed-out, otherwise null.</returns>
        internal static Exception HandlePoisonReplyMessage(IConnection conn, IDestination requestDest, IDestination replyDest, IMessage msg, bool transactional, string endpointURI)
        {
            if (trace_.EntryEnabled) trace_.Entry("HandlePoisonReplyMessage(IConnection,IDestination,IDestination,IMessage,Boolean,String)", new Object[] { conn,requestDest,replyDest,msg, transactional, endpointURI });

            Exception poisonException=null;

            // conn is not checked for null. A null conn would throw inside the try, and that
            // failure would be reported as a poison-handling error.
            if (requestDest != null && msg != null)
            {
                ISession poisonReplySession=null;
                IMessageConsumer poisonReplyReceiver=null;

                try
                {
                    // The separate non-transacted session is used only to get a consumer on the
                    // request destination, which is where poison handling is applied.
                    poisonReplySession = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);

                    // Create a receiver for the request destination (the destination the service's receive port listens on)
                    // Receip the message to perform a poison message handling.
                    poisonReplyReceiver = poisonReplySession.CreateConsumer(requestDest);
                    ((IBM.XMS.Client.Impl.XmsMessageConsumerImpl) poisonReplyReceiver).HandlePoisonMessage(msg);
                }
                catch (Exception exception)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("HandlePoisonReplyMessage(IConnection,IDestination,IDestination,IMessage,Boolean,String)", exception);

                    string replyDestStr;
                    // A null reply destination is shown as "<null>" in the message text so the
                    // insert is never empty.
                    if (replyDest == null)
                    {
                        replyDestStr = "<null>";
                    }
                    else
                    {
                        replyDestStr = replyDest.ToString();
                    }
                    if (transactional)
                    {
                        poisonException = ExceptionHelper.Create(typeof(CommunicationException), "POISON_REPLY_MSG_ERROR_WCFCH0323", new Object[] { endpointURI, msg.JMSCorrelationID, replyDestStr }, trace_, null, exception);
                    }
                    else
                    {
                        poisonException = ExceptionHelper.Create(typeof(CommunicationException), "POISON_REPLY_MSG_ERROR_DISCARD_WCFCH0322", new Object[] { endpointURI, msg.JMSCorrelationID,  replyDestStr }, trace_, null, exception);
                    }
                }
                finally
                {
                    // Release the session created only for this poison handling; closing it
                    // closes its consumer too.
                    try
                    {
                        if (poisonReplySession != null) poisonReplySession.Close();
                    }
                    catch
                    {
                    }
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("HandlePoisonReplyMessage(IConnection,IDestination,IDestination,IMessage,Boolean,String)", poisonException);
            return poisonException;
        }
    }
}
