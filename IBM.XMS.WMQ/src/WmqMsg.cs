using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using System;
using System.IO;
using System.Text;
using IBM.XMS;
using System.Collections;
using System.Collections.Generic;
using IBM.XMS.Client.WMQ;

namespace IBM.XMS.WMQ
{
	sealed class WmqMsg
	{
		private static readonly TraceComponent tc = Tr.Register( typeof(WmqMsg),
			"WMQClient",
			"IBM.XMS.NLS.CWSMQMessages" );

		// byte array containing the message data 
		 internal byte[] messageData = new byte[0];
		 
		 // Mapping of persistence from the MQMD field to the persistence JMS Property.
		 bool persistenceFromMD = false;
		 
		 //Transport containers for properties used by WmqConsumer
		 // pubsub topic, should only be set when message is received via pub/sub
		internal string psTopic; 
		
		// Transport container for the connection ID.
		internal string connectionID;

		// holds a reference to an MQMessage instance
		internal MQMessage mqMessage;
		
		//Hold a ref to the ccsid encoding for efficiency.		
		private Encoding ccsidEncoding = null;

		// Write offset into messageData
		internal int messageDataOffset = 0;
		
		// Read cursor for ReadInt
		private int readCursor = 0;
		
		// This byte[] is used to store XMS's mimicry of the NONE constant in MQMD
		private byte[] MQ_NONE = new byte[24];

		// A byte encoded version of 8 blanks.
		private byte[] blank8 = {0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20};

		// A 16 byte array filled with spaces.  Used for padding.
		private byte[] SPACES = {0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
			0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20};

		// CCSID used in RFH header.
		private int RFH_CHARACTER_SET = 1208;

		// Indicates whether or not an RFH2 header is found in the message
		private bool hasRFH2 = false;

		// For writing messages ReUse caching variables:
		
		// Cached copy of fixed 36 RFH2
		private byte[] cachedFixedRFH2 = null;

		// Length of the cached RFH Header. Maybe zero for no RFH2.

		private int cachedRFH2Length = 0;

		// Encoding of the cached RFH2 Header
		private int cachedRFH2Encoding = 0;

		// Character Set of the cached RFH2 Header
		private int cachedRFH2CharSet = 0;

		// Format of the cached RFH2 Header
		internal string cachedRFH2Format = null;

		// For reading purposes
		private XmsPropertyContext propContext = null;

		// Dates and Time Stamps used to initialize an XMS message.

		// Date string - 2003/06/12
		private byte[] dateText = new byte[8];

		// Time string - 12:01:01
		private byte[] timeText = new byte[8];

		//Target Client Matching:
		//Whether to respect the flags set in the MQRFH2 or override them.
		private bool targetClientMatching = true;

		// Default priority of an XMS message
		private const int XMS_DEFAULT_PRIORITY = 4;

		// constant values for the MQRFH header
		internal const String MQRFH_STRUC_ID = "RFH ";
		internal const int MQRFH_VERSION_1 = 1;
		internal const int MQRFH_VERSION_2 = 2;
		internal const int MQRFH_NO_FLAGS = 0;
		internal const String MQFMT_RF_HEADER_1 = "MQHRF   ";
		internal const String MQFMT_RF_HEADER_2 = "MQHRF2  ";
		internal const int MQRFH_STRUC_LENGTH_FIXED_1 = 32;
		private  const int RFH2_FIXED_SIZE = 36;
		internal const int MQRFH_STRUC_LENGTH_FIXED_2 = RFH2_FIXED_SIZE;
		private const int MQRFH_VERSION_OFFSET  = 4;
		private const int RFH2_LENGTH_OFFSET    = 8;
		private const int RFH2_ENCODING_OFFSET  = 12;
		private const int RFH2_CHARSET_OFFSET   = 16;
		private const int RFH2_FORMAT_OFFSET    = 20;
		private const int RFH_CHAR_SET_OFFSET   = 32;
		
		internal const int MQCCSI_INHERIT = -2;

		// Converted to a long value this constant tells the Unmarshaller whether the bytes in the messages are
		// an ASCII header ("MQH" prefix of the format). These long values are handy for comparison operations.
		internal const long MQHEADER_ASCII = 0x4D51480000000000L;

		// Converted to a long value this constant tells the UnMarshaller whether the bytes in the messages are an EBCDIC header.
		internal const ulong MQHEADER_EBCDIC = 0xD4D8C80000000000;

		// Mask selecting the first three characters of the format.
		internal const ulong MQHEADER_MASK = 0xFFFFFF0000000000;
		
		// The format field of an RFH2 that has not had its format changed:
		internal const ulong  MQRFH2_ASCII = (ulong) (0x4D51485246322020);

		// The format field of an RFH2 that has not had its format changed:
		internal const ulong  MQRFH2_EBCDIC = 0xD4D8C8D9C6F24040;

		// The format field of an MQRFH that has not had its format changed:
		internal const long MQRFH1_ASCII= 0x4D51485246202020;

		// The format field of an MQRFH that has not had its format changed:
		internal const ulong MQRFH1_EBCDIC = 0xD4D8C8D9C6404040;

		// The format field of an MQSTR message, any message with a single buffer containg a simple piece of length delineated string data.
		internal const long MQSTR_ASCII = 0x4D51535452202020;

		// The format field of an MQSTR message, any message with a single buffer containg a simple piece of length delineated string data.
		internal const ulong MQSTR_EBCDIC = 0xD4D8E2E3D9404040;



		// constant values for MQMD
		private static byte[] eyecatcherMQMD = {0x4D, 0x44, 0x20, 0x20};


		// Constructs a new WmqMsg object.
		// <b>Parameters:</b>
		// <ul>
		// <li>{@code msg} - the MQMessage to get information out of
		//</ul>
		internal WmqMsg(MQMessage msg, XmsPropertyContext props):base()
		{
			if (tc.EntryEnabled) 
            	Tr.Entry(tc, "ctor()");
            if (tc.DebugEnabled)
            {
            	if(msg == null) 
            		Tr.Debug( tc, "ctor() : MQMessage msg is null!" );
            	else	
            		Tr.Debug( tc, "ctor() : MQMessage msg is non-null" );
            }
            mqMessage = msg;
            propContext = props;
            // Catches nothing; IOException and XMSException pass through unchanged while
            // MQException is wrapped.
            if (tc.EntryEnabled) 
            	Tr.Exit(tc, "ctor()");
		}

		// Parses the incoming buffer and returns an XMS message.  As part of this routine, it will
		// consume all header information in the messageData buffer, leaving only the body data 
		// following.
		// IOException is thrown if the buffer cannot be unmarshalled because of a problem with the data 
		// MQException is thrown if there is an unusual issue in reply to reception of the data.
		internal WmqMessage CreateXMSMessage( WmqSession session )
		{
			if (tc.EntryEnabled)
        		Tr.Entry( tc,"CreateXMSMessage");
			//Save these so that we can properly version calls to the MQMessage. 
			int saveCharacterSet = mqMessage.CharacterSet;
			int saveEncoding = mqMessage.Encoding;

			//Apply anything from the session potentially affecting our parsing.
			if (session != null && session.Connection != null)
			{
				if (session.PropertyExists("WMQ_PERSISTENCE_FROM_MD"))
					persistenceFromMD = session.GetBooleanProperty("WMQ_PERSISTENCE_FROM_MD");

				if (session.Connection.PropertyExists("targetClient"))
					targetClientMatching = session.Connection.GetIntProperty("targetClient") == 1;
			}

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "CreateXMSMessage() : persistenceFromMD = " + persistenceFromMD);        			
				Tr.Debug(tc, "CreateXMSMessage() : targetClientMatching = " + targetClientMatching);
			}

			WmqMessage returnMessage = null;
			try 
        	{	
        		// message variable to return at the end of the method.
				WmqMessage msg = null;
				
				// format of the message body, reported in the JMS_IBM_Format property
				String bodyFormat = null;

				// message class used when the mcd folder names none
				String messageClass = null;

				// stores information that will be passed on to the created XMS message object.
				// rfh2.mcd
				String mcd = null;					
				// rfh2.usr
				String usr = null;					
				String jmsOnWire = null;
				// rfh2.mqext
				String mqext = null;

				int mcdOffset = 0;
				int mcdLength = 0;
				int usrOffset = 0;
				int usrLength = 0;
				int jmsOffset = 0;
				int jmsLength = 0;
				int mqextOffset = 0;
				int mqextLength = 0;
				hasRFH2 = false;
				bool mqrfh2UTF8 = false;	// flag/indicator that the MQRFH2 variable data is in UTF8
				bool hasJmsFolder = false;
				byte[] eyecatcherArr = new byte[8];

				Encoding varBufferEncoding = null;

				// offset of the next unparsed byte; the body starts here once all headers are read
				int tempBufferOffset = 0;

				// total length of the headers read so far
				int msg_offset = 0;
				
				// load the encoding of the header
				int headerCharacterSet = mqMessage.Encoding;
				ulong messageEyeCatcher = GetFormatAsLong();
				int codedCharSetID = RFH_CHARACTER_SET;

				messageData = new byte[mqMessage.MessageLength];
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateXMSMessage() : mqMessage message length = " + mqMessage.MessageLength);
				// The whole message is read from its start, wherever an earlier read left the cursor.
				mqMessage.Seek(0);
				if (mqMessage.MessageLength > 0)
					mqMessage.ReadFully(ref messageData, 0, mqMessage.MessageLength);

				// read all the headers
			    while (((messageEyeCatcher & MQHEADER_MASK) == MQHEADER_ASCII) || ((messageEyeCatcher & MQHEADER_MASK) == MQHEADER_EBCDIC))
			    {
			    	if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateXMSMessage() : Found a header.");
						
			        // This block is reading past the StructID and version, then reads Length, Encoding and CodedCharSetID
			        SkipReadingBytes(8);
			        int msgLength = ReadInt(headerCharacterSet);
			        int msgEncoding = ReadInt(headerCharacterSet);
			        int msgCodedCharSetID = ReadInt(headerCharacterSet);

			        // a header holds at least its fixed fields and lies within the message data
			        if (msgLength < 28 || msgLength > messageData.Length - msg_offset)
			        	throw new System.IO.IOException();

			        if (messageEyeCatcher == MQRFH2_ASCII || messageEyeCatcher == MQRFH2_EBCDIC)
        			{
        				if (msgLength < RFH2_FIXED_SIZE)
        					throw new System.IO.IOException();
            			// found an RFH2
						if (tc.DebugEnabled)
							Tr.Debug(tc, "CreateXMSMessage() : Found MQRFH2. Processing it now.");

            			hasRFH2 = true;

					    // This block reads the Format field, naming the data that follows the header
					    messageEyeCatcher = ((ulong)ReadInt(1) << 32);
						messageEyeCatcher |= (uint)ReadInt(1);

						// retrieve the value of the char set in the MQMD.
						codedCharSetID = mqMessage.CharacterSet;

					    // This block reads past the Flags field
					    SkipReadingBytes(4);

					    // This block reads the encoding of the strings in the buffers in the RFH2.
					    int bufferCharSetInt = ReadInt(headerCharacterSet);

					    if (bufferCharSetInt == 1208)
					    {
					        // composite string is in UTF8
					        mqrfh2UTF8 = true;
					    }
					    else
					    {
					        // composite string is in another encoding; get the encoding
					        mqrfh2UTF8 = false;
					        varBufferEncoding = WmqCcsid.GetDotnetEncoding(bufferCharSetInt);
					    }

					    if (tc.DebugEnabled)
							Tr.Debug(tc, "CreateXMSMessage() : Is MQRFH2 in UTF8 = " + mqrfh2UTF8);

					    byte[] buffData = messageData;
					    // tempBufferOffset tracks the same position as readCursor but is kept
					    // separately as the body start; both must advance together or the body and
					    // folder offsets drift apart.
					    tempBufferOffset += RFH2_FIXED_SIZE;
					    
					    // walk the variable data buffers
					    while (tempBufferOffset < msgLength + msg_offset)
					    {
					       int tmpSize = ReadInt(headerCharacterSet);
                           tempBufferOffset += 4;
					       // each folder lies within the header
					       if (tmpSize < 0 || tmpSize > msgLength + msg_offset - tempBufferOffset)
					           throw new System.IO.IOException();
					       // For UTF8 folders only offsets and lengths are recorded and the bytes
					       // are parsed later; other encodings are decoded here as strings.
					       if (mqrfh2UTF8)
					       {
					           // <mcd>
					           if (tmpSize >= 5 && buffData[tempBufferOffset] == (byte) '<' && buffData[tempBufferOffset + 1] == (byte) 'm' &&
					               buffData[tempBufferOffset + 2] == (byte) 'c' && buffData[tempBufferOffset + 3] == (byte) 'd' &&
					               buffData[tempBufferOffset + 4] == (byte) '>')
					           {
					               mcdOffset = tempBufferOffset;
					               mcdLength = tmpSize;
					           }
					           // <jms>
					           else if (tmpSize >= 5 && buffData[tempBufferOffset] == (byte) '<' && buffData[tempBufferOffset + 1] == (byte) 'j' &&
					               buffData[tempBufferOffset + 2] == (byte) 'm' && buffData[tempBufferOffset + 3] == (byte) 's' &&
					               buffData[tempBufferOffset + 4] == (byte) '>')
					           {
					               jmsOffset = tempBufferOffset;
					               jmsLength = tmpSize;
					           }
					           // <usr>
					           else if (tmpSize >= 5 && buffData[tempBufferOffset] == (byte) '<' && buffData[tempBufferOffset + 1] == (byte) 'u' &&
					               buffData[tempBufferOffset + 2] == (byte) 's' && buffData[tempBufferOffset + 3] == (byte) 'r' &&
					               buffData[tempBufferOffset + 4] == (byte) '>')
					           {
					               usrOffset = tempBufferOffset;
					               usrLength = tmpSize;
					           }
					           // <mqext>
					           else if (tmpSize >= 7 && buffData[tempBufferOffset] == (byte) '<' && buffData[tempBufferOffset + 1] == (byte) 'm' &&
					               buffData[tempBufferOffset + 2] == (byte) 'q' && buffData[tempBufferOffset + 3] == (byte) 'e' &&
					               buffData[tempBufferOffset + 4] == (byte) 'x' && buffData[tempBufferOffset + 5] == (byte) 't' &&
					               buffData[tempBufferOffset + 6] == (byte) '>')
					           {
					               mqextOffset = tempBufferOffset;
					               mqextLength = tmpSize;
					           }
					       }
					       else
					       {
					           String tmpBuffer = varBufferEncoding.GetString(buffData, tempBufferOffset, tmpSize);

					           if (tc.DebugEnabled)
					            	Tr.Debug(tc, "CreateXMSMessage() : (Non-UTF8) Found folder = " + tmpBuffer);
					           
					           if (tmpBuffer.StartsWith("<mcd>"))
					               mcd = tmpBuffer;
					           else if (tmpBuffer.StartsWith("<usr>"))
					               usr = tmpBuffer;
					           else if (tmpBuffer.StartsWith("<jms>"))
					               jmsOnWire = tmpBuffer;
					           else if (tmpBuffer.StartsWith("<mqext>"))
					               mqext = tmpBuffer;
					       }
					       tempBufferOffset += tmpSize;
					       SkipReadingBytes(tmpSize);
					    } 
        			}
        			else
        			{
        				if (tc.DebugEnabled)
        					Tr.Debug(tc, "CreateXMSMessage() : Found a non-MQRFH2 header, skipping it.");

			            // This block reads the Format field, naming the data that follows the header
			            messageEyeCatcher = ((ulong)ReadInt(1) << 32);
						messageEyeCatcher |= (uint)ReadInt(1);

						// retrieve the value of the char set in the MQMD.
						codedCharSetID = mqMessage.CharacterSet;
        				
       					// Skips the rest of a header that is not an RFH2; its 28 fixed bytes have
       					// already been read.
       					SkipReadingBytes(msgLength - 28);
        				tempBufferOffset += msgLength;
        			}
        			// The encoding and CCSID of each header describe what follows it, so the next
        			// header and finally the body are read with them; the originals are restored
        			// in finally.
        			headerCharacterSet = msgEncoding;
        			mqMessage.Encoding = msgEncoding;

        			// msg_offset holds the end of the headers read so far
        			msg_offset += msgLength;
        			// MQCCSI_INHERIT keeps the character set already in effect.
        			if (msgCodedCharSetID != MQCCSI_INHERIT)
                		mqMessage.CharacterSet = msgCodedCharSetID;
            	}

	        	// An mcd folder decides the message class; the MQSTR format picks text, any other
	        	// format bytes.
	        	if (mqrfh2UTF8 && mcdLength>0)
				{
				    if (messageEyeCatcher == MQSTR_ASCII || messageEyeCatcher == MQSTR_EBCDIC)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : mcd folder exists as UTF8. messageClass set to be 'text'.");
				        messageClass = "XMS_MESSAGE_TYPE_TEXT";
				        bodyFormat = "MQSTR   ";
				    }
				    else
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : mcd folder exists as UTF8. messageClass set to be 'bytes'.");
				        messageClass = "XMS_MESSAGE_TYPE_BYTES";
				    }
				    if (tc.DebugEnabled)
				    	Tr.Debug(tc, "CreateXMSMessage() : Processing mcd folder in MQRFH2 UTF8");
				    	
				    msg = WmqMessageBase.ParseFolderMcdFromBytes(session, messageData, mcdOffset, mcdLength, messageClass);

				    if (jmsLength>0)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : Processing jms folder in MQRFH2 UTF8");
						msg.ParseFolderJmsFromBytes(messageData, jmsOffset, jmsLength, persistenceFromMD);
						hasJmsFolder = true;
				    }
				    if (usrLength>0)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : Processing usr folder in MQRFH2 UTF8");
				        msg.ParseFolderUsrFromBytes( messageData, usrOffset, usrLength);
				    }
				    if (mqextLength>0)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : Processing mqext folder in MQRFH2 UTF8");
				        msg.ParseFolderMqextFromBytes( messageData, mqextOffset, mqextLength);
				    }
				}
				else if (mcd != null)
				{
				    if (messageEyeCatcher == MQSTR_ASCII || messageEyeCatcher == MQSTR_EBCDIC)
				    {
				        if (tc.DebugEnabled)
				        	Tr.Debug(tc, "CreateXMSMessage() : mcd folder exists as non-UTF8. messageClass set to be 'text'.");
				        messageClass = "XMS_MESSAGE_TYPE_TEXT";
				        bodyFormat = "MQSTR   ";
				    }
				    else
				    {
				        if (tc.DebugEnabled)
				        	Tr.Debug(tc, "CreateXMSMessage() : mcd folder exits as non-UTF8. messageClass set to be 'bytes'.");
				        messageClass = "XMS_MESSAGE_TYPE_BYTES";
				    }
				    if (tc.DebugEnabled)
				    {
				    	Tr.Debug(tc, "CreateXMSMessage() : Processing mcd folder in MQRFH2 (non-UTF8)");
				    	Tr.Debug(tc, "CreateXMSMessage() : Fallback class = " + messageClass);
				     }
				    msg = WmqMessageBase.ParseFolderMcd(session, mcd, messageClass);
				    if (jmsOnWire != null)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : Processing jms folder in MQRFH2 (non-UTF8)");			        
						msg.ParseFolderJms(jmsOnWire, persistenceFromMD);
						hasJmsFolder = true;
				    }
				    if (usr != null)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : Processing usr folder in MQRFH2 (non-UTF8)");
				        msg.ParseFolderUsr(usr);
				    }
				    if (mqext != null)
				    {
				        if (tc.DebugEnabled)
					    	Tr.Debug(tc, "CreateXMSMessage() : Processing mqext folder in MQRFH2 (non-UTF8)");
				    	 msg.ParseFolderUsr(mqext);
				    }
				}
				else
				{
					// we're working with other MQ capable apps that don't use rfh and mcd folders.
					if (tc.DebugEnabled)
						Tr.Debug(tc,"CreateXMSMessage() : No mcd folder found. Not a real JMS message. Trying to create a suitable WmqMessage.");
					// Without an mcd folder the class is chosen from the data alone: an empty body
					// gives a plain message, MQSTR gives text, anything else bytes.
					if (messageData.Length == 0) 
					{
						msg = session.CreateMessage();
					}
					else if ((messageEyeCatcher == MQSTR_ASCII) || (messageEyeCatcher == MQSTR_EBCDIC)) 
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc,"CreateXMSMessage() : mcd folder does not exist. messageClass set to be 'text'.");
						bodyFormat = "MQSTR   ";
		        		msg = session.CreateTextMessage();
					}
					else 
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc,"CreateXMSMessage() : mcd folder does not exist. messageClass set to be 'bytes'.");
						msg = session.CreateBytesMessage();
					}
				}
				// no jms folder: persistence was not set by the folders
				if (!hasJmsFolder)
					msg.Persistence = -3;

	        	SetHeaderFromMQMD( msg, session );

				// the body format is otherwise taken from the format following the last header.
	        	if (bodyFormat == null)
	        	{
		   		   	eyecatcherArr[0] = (byte) (messageEyeCatcher >> 56 & 0xFF);
		   			eyecatcherArr[1] = (byte) (messageEyeCatcher >> 48 & 0xFF);
		   			eyecatcherArr[2] = (byte) (messageEyeCatcher >> 40 & 0xFF);
				    eyecatcherArr[3] = (byte) (messageEyeCatcher >> 32 & 0xFF);
				    eyecatcherArr[4] = (byte) (messageEyeCatcher >> 24 & 0xFF);
				    eyecatcherArr[5] = (byte) (messageEyeCatcher >> 16 & 0xFF);
				    eyecatcherArr[6] = (byte) (messageEyeCatcher >> 8 & 0xFF);
				    eyecatcherArr[7] = (byte) (messageEyeCatcher & 0xFF);
				    bodyFormat = WmqCcsid.GetDotnetEncoding(codedCharSetID).GetString(eyecatcherArr);
	        	}
	        	
	        	SetHeaderFromMQMD_on_Receive(msg, bodyFormat);
				
				// the body follows the headers
				if (tempBufferOffset < messageData.Length)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateXMSMessage() : Importing body.");
					msg.ImportBody(messageData, tempBufferOffset, mqMessage.Encoding, mqMessage.CharacterSet);
					msg.SetStringProperty("JMS_IBM_Character_Set", mqMessage.CharacterSet.ToString());
					msg.SetIntProperty("JMS_IBM_Encoding", mqMessage.Encoding);
				}
	        	msg.BodyReadOnly = true;

	        	returnMessage =  msg;
	        } 
	        catch (IOException ex)
	        {
	       		// The ReadInt method, when unmarshalling the data, found there were more bytes needed than
	       		// existed in the message.  This happens when the data is somehow corrupt.
	        	if( tc.DebugEnabled )
	        		Tr.Debug(tc, "CreateXMSMessage() via IOException, throwing " + ex );
	        	// Rethrowing with throw ex resets the stack trace of the original exception.
	        	throw ex; 
	        }
	        catch( MQException ex )
	        {
	        	Exception newEx = XMSErrUtil.NewException(typeof( XMSException ),
	        	                                                  "EXCEPTION_RECEIVED_CWSMQ0006",
	        	                                                  new Object [] { ex, "WmqMsg.CreateXMSMessage"},
	        	                                                  ex, this, tc, null);
	        	if( tc.DebugEnabled )
	        	{
	        		Tr.Debug(tc, "CreateXMSMessage() via MQException, create and Throwing Exception");
	        		Tr.Exception(tc, newEx);
	        	}        	
	        	throw newEx;
	        }
	        catch( XMSException ex )
	        {
	      		if( tc.DebugEnabled )
	        		Tr.Debug(tc, "CreateXMSMessage() via XMSException, throwing " + ex );
	        	throw ex; 
	        }
	        finally
	        {
	        	//Always restore the encoding of the MQMessage to that going in.
				mqMessage.CharacterSet = saveCharacterSet;
				mqMessage.Encoding = saveEncoding;			
	        	if (tc.EntryEnabled)
	        		Tr.Exit( tc, "CreateXMSMessage()");
	        }
	        return returnMessage;
   		}

		// add method according to JCA 1.0 model
		internal void SetHeaderFromMQMD(ProviderMessage msg, WmqSession s) 
		{
			try 
			{
				if (tc.EntryEnabled)
        			Tr.Entry(tc, "SetHeaderFromMQMD");
				msg.JMSPriority = mqMessage.Priority;
				if (tc.DebugEnabled)
				  Tr.Debug(tc, "SetHeaderFromMQMD() : JMSPriority = " + msg.JMSPriority);

				//deal with the delivery mode - apply a transform based on the mqmd.persistence.
				
				if (((WmqMessage)msg).Persistence == -2 || persistenceFromMD)
				{
					int mqmdPersistence = mqMessage.Persistence;
					if (mqmdPersistence == MQC.MQPER_PERSISTENT) 
					{
						msg.JMSDeliveryMode = DeliveryMode.Persistent; 
					}
					else if (mqmdPersistence == MQC.MQPER_NOT_PERSISTENT) 
					{
						msg.JMSDeliveryMode = DeliveryMode.NonPersistent; 
					} 
					else 
					{
						msg.JMSDeliveryMode = DeliveryMode.Persistent;
					}
				}
				if (tc.DebugEnabled)
			  		Tr.Debug(tc, "SetHeaderFromMQMD() : JMSDeliveryMode = " + msg.JMSDeliveryMode.ToString()); 
				
				//Handle JMS Expiration 
				if ((mqMessage.Expiry == -2) || 
				    (mqMessage.Expiry == MQC.MQEI_UNLIMITED) )
				{
					if (msg.JMSExpiration >= 0) //keep the value from the folders
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "SetHeaderFromMQMD() : Using JMSExpiration from RFH2 instead of MQMD value");
					}
					else
						msg.JMSExpiration = 0; 
				} 
					
				if (tc.DebugEnabled)
				  Tr.Debug(tc, "SetHeaderFromMQMD() : JMSExpiration = " + msg.JMSExpiration); 
				
				bool alreadyHaveReplyTo = false;
				
				// generate a MessageID and CorrelationID
				if (msg is WmqMessage)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "SetHeaderFromMQMD() : Message is from IBM.XMS.WMQ");
						
					 WmqMessage m = (WmqMessage) msg;
					 
					 try 
					 {
					 	ccsidEncoding = WmqCcsid.GetDotnetEncoding(mqMessage.CharacterSet);
					 }
					 catch (Exception)
					 {
					 	//Fall back to UTF8 when the CCSID cannot be read
						ccsidEncoding = System.Text.Encoding.UTF8;					 	
					 }
					 
					 m.JMSMessageIDAsBytes =  mqMessage.MessageId;
					 m.JMSMessageID        =  WMQXMSUtil.IdToString(mqMessage.MessageId);

				   	 m.SetStringProperty("JMSXUserID", mqMessage.UserId);
				   	 m.SetStringProperty("JMSXAppID", mqMessage.PutApplicationName.Trim());

				     if (((mqMessage.MessageFlags & MQC.MQMF_MSG_IN_GROUP) != 0 ) || 
				         ((mqMessage.MessageFlags & MQC.MQMF_LAST_MSG_IN_GROUP) != 0) )
				     {
					  	m.SetIntProperty("JMSXGroupSeq", mqMessage.MessageSequenceNumber);
					  	String groupIdStr = System.Text.Encoding.ASCII.GetString(mqMessage.GroupId);
				       	// Trailing and leading NULs are trimmed because the 24-byte group id is
				       	// padded with zeros.
				       	String groupId = groupIdStr.Trim(new char [] {'\u0000'});
					  	if (groupId != null)
						 	m.SetStringProperty("JMSXGroupID", groupId);
				     }
				     m.SetStringProperty("JMS_IBM_PutDate", mqMessage.PutDateTime.Date.ToShortDateString());
				     // Keeps the first 8 characters of the time of day, hh:mm:ss, dropping any
				     // fractional seconds.
				     m.SetStringProperty("JMS_IBM_PutTime", mqMessage.PutDateTime.TimeOfDay.ToString().Substring(0, 8));
				     m.SetIntProperty("JMS_IBM_PutApplType", mqMessage.PutApplicationType);
				     if (m.JMSReplyToAsString != null)
				       alreadyHaveReplyTo = true;
				     	if (tc.DebugEnabled)
					    {					    
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMSMessageIDAsBytes = " + m.JMSMessageIDAsBytes);
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMSMessageID = " + m.JMSMessageID);
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXUserID = " + m.GetStringProperty("JMSXUserID"));
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXAppID = " + m.GetStringProperty("JMSXAppID"));
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXGroupSeq = " + m.GetStringProperty("JMSXGroupSeq"));
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXGroupId = " + m.GetStringProperty("JMSXGroupID"));
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMS_IBM_PutDate = " + m.GetStringProperty("JMS_IBM_PutDate"));
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMS_IBM_PutTime = " + m.GetStringProperty("JMS_IBM_PutTime"));
					    	Tr.Debug(tc, "SetHeaderFromMQMD() : JMS_IBM_PutApplType = " + m.GetStringProperty("JMS_IBM_PutApplType"));
					    }

				}
				else
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "SetHeaderFromMQMD() : Message is from another vendor. Only updating subset of properties");
					msg.JMSMessageID   	  = System.Text.Encoding.UTF8.GetString(mqMessage.MessageId);					
					if (tc.DebugEnabled)
						Tr.Debug(tc, "SetHeaderFromMQMD() : (alien) JMSMessageID = " + msg.JMSMessageID);
					if (msg.JMSReplyToAsString!=null)
				      alreadyHaveReplyTo = true;
				}

			    // calculate JMSReplyTo from the MQMD reply-to queue, unless the folders already
			    // carry a reply-to topic or a queue with an explicit queue manager
				if ((!alreadyHaveReplyTo 
				     && mqMessage.ReplyToQueueName != null && !mqMessage.ReplyToQueueName.Trim().Equals(""))
				    || (alreadyHaveReplyTo && (msg.JMSReplyToAsString.StartsWith("queue:///") || !msg.JMSReplyToAsString.StartsWith("topic://"))))
				{
               		// keep any query part of the original URI
               		String originalRTJMSString = msg.JMSReplyToAsString;
               		String originalQueryString = null;
               		if (originalRTJMSString != null)
               		{
                       int indexOfQuery = originalRTJMSString.IndexOf('?');
                       if (indexOfQuery > 0)
                       {
                           originalQueryString = originalRTJMSString.Substring(indexOfQuery);
                       }
               		}
               		
               		String revisedDestNameInXMSConvention = mqMessage.ReplyToQueueName;
               		String revisedQmgrNameInXMSConvention = mqMessage.ReplyToQueueManagerName;
               		
               		StringBuilder uriBuff = new StringBuilder("queue://");
               		
               		// Throws NullReferenceException if the MQMD reply-to queue manager name is
               		// null.
               		uriBuff.Append(revisedQmgrNameInXMSConvention.Trim()).Append("/");
               		
               		uriBuff.Append(revisedDestNameInXMSConvention.Trim());
               		
               		if (originalQueryString != null)
               			uriBuff.Append(originalQueryString);

               		msg.JMSReplyToAsString = uriBuff.ToString();
               		if (tc.DebugEnabled)
					  Tr.Debug(tc, "SetHeaderFromMQMD() : JMSReplyTo = " + msg.JMSReplyToAsString);
				}
			}
			catch (MQException ex)
			{
				Exception newEx = XMSErrUtil.NewException(typeof(IllegalStateException),
				                                          "EXCEPTION_RECEIVED_CWSMQ0006",
				                                          new Object [] { ex, "WmqMsg.SetHeaderFromMQMD"},
				                                          null, ex, tc, null);
				if (tc.DebugEnabled)
   					Tr.Exception(tc, newEx);
				throw newEx;
			} 
			finally
			{
				if (tc.EntryEnabled)
        			Tr.Exit(tc, "SetHeaderFromMQMD");
			}
		}

		internal void SetHeaderFromMQMD_on_Receive(ProviderMessage msg, String bodyFormat) 
		{ 			
			try 
			{
				if (tc.EntryEnabled)
        			Tr.Entry(tc, "SetHeaderFromMQMD_on_Receive");
				// optional item
				if (msg.JMSCorrelationID == null)
					msg.JMSCorrelationIDAsBytes = mqMessage.CorrelationId;
					
				// Set an expiration time if we do not have one already (i.e. retrieved from folder),
				// if Expiration value on the MQMD indicates there is one.
				if (msg.JMSExpiration == 0 && mqMessage.Expiry > 0) 
				{
					//wmqmsg.Expiry is deci-seconds
					long now = Time.CurrentTimeMillis();
              		msg.JMSExpiration = now + mqMessage.Expiry*100L;
				}

				
				if (mqMessage.BackoutCount>0)
				    msg.JMSRedelivered = true;
				
				((XmsPropertyContext)msg).SetIntProperty("JMSXDeliveryCount", mqMessage.BackoutCount+1);
				   
				// add MQMD map info to message
				((XmsPropertyContext)msg).SetObjectProperty("JMS_IBM_MsgType", mqMessage.MessageType);
				((XmsPropertyContext)msg).SetObjectProperty("JMS_IBM_Format", bodyFormat);
				           
				  // map the feedback field if it is present
                if(mqMessage.Feedback != 0)
					((XmsPropertyContext)msg).SetIntProperty( "JMS_IBM_Feedback", mqMessage.Feedback);
				
				// report exception options field
				int Report = mqMessage.Report;
				// Each report property holds only the bits of its own option group, and is set
				// only when some bit is present.
				int reportExceptionOptions = Report & MQC.MQRO_EXCEPTION_WITH_FULL_DATA;
				if (reportExceptionOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Exception", reportExceptionOptions);

				// report expiration options field
				int reportExpirationOptions = Report & MQC.MQRO_EXPIRATION_WITH_FULL_DATA;
				if (reportExpirationOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Expiration", reportExpirationOptions);

				// report coa options field
				int reportCoaOptions = Report & MQC.MQRO_COA_WITH_FULL_DATA;
				if (reportCoaOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_COA", reportCoaOptions);

				// report cod options field
				int reportCodOptions = Report & MQC.MQRO_COD_WITH_FULL_DATA;
				if (reportCodOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_COD", reportCodOptions);

				// report pan options field
				int reportPan = Report & MQC.MQRO_PAN;
				if (reportPan != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_PAN", reportPan);

				// report nan options field
				int reportNanOptions = Report & MQC.MQRO_NAN;
				if (reportNanOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_NAN", reportNanOptions);
					
				// report pass correlid options field
				int reportPassCorrelIdOptions = Report & MQC.MQRO_PASS_CORREL_ID;
				if (reportPassCorrelIdOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Pass_Correl_ID", reportPassCorrelIdOptions);
				
				// report pass message id options field
				int reportPassMsgIdOptions = Report & MQC.MQRO_PASS_MSG_ID;
				if (reportPassMsgIdOptions != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Pass_Msg_ID", reportPassMsgIdOptions);
				
				// map the field
				int reportDiscardMsg = Report & MQC.MQRO_DISCARD_MSG;
				if (reportDiscardMsg != 0)
					((XmsPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Discard_Msg", reportDiscardMsg);

				// if the last message bit is set then the last message option must be true.
				if ((mqMessage.MessageFlags & MQC.MQMF_LAST_MSG_IN_GROUP) != 0)
			 	 	((XmsPropertyContext)msg).SetBooleanProperty("JMS_IBM_Last_Msg_In_Group", true);
			} 
			catch (MQException mqe)
			{
				Exception ex = XMSErrUtil.NewException(typeof(XMSException),
				                             "EXCEPTION_RECEIVED_CWSMQ0006",
				                             new Object [] { mqe, "WmqMsg.SetHeaderFromMQMD_on_Receive"},
				                             mqe, this, tc, null);
				if( tc.DebugEnabled )
				{
					Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : Create and Throwing Exception");
					Tr.Exception(tc, ex);					
				}					
				throw ex;
			}
			finally
			{
				if (tc.DebugEnabled)
				{
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSTimestamp = " + msg.JMSTimestamp);
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSExpiration = " + msg.JMSExpiration);
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSRedelivered = " + msg.JMSRedelivered);
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSXDeliveryCount = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMSXDeliveryCount"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_MsgType = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_MsgType"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Format = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Format"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Feedback = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Feedback"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_Exception = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_Exception"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_Expiration = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_Expiration"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_COA = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_COA"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_COD = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_COD"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_PAN = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_PAN"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_NAN = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_NAN"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_PASS_CORREL_ID = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_Pass_Correl_ID"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_PASS_MSG_ID = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_Pass_Msg_ID"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_Discard_Msg = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Report_Discard_Msg"));
				  Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Last_Msg_In_Group = " + ((XmsReadablePropertyContext)msg).GetStringProperty("JMS_IBM_Last_Msg_In_Group"));
				}
				if (tc.EntryEnabled)
        			Tr.Exit(tc, "SetHeaderFromMQMD_on_Receive");
			}
		}


		// This function parses the MQMD structure format from its on-the-wire chars into a ulong format to 
		// easily compare it to known Formats.
		private ulong GetFormatAsLong()
		{
			// Packs the first 8 bytes of the MQMD Format into a ulong, first byte most
			// significant, e.g. bytes 4D 51 53 54 52 20 20 20 give MQSTR_ASCII. A Format that
			// encodes to fewer than 8 bytes throws IndexOutOfRangeException.
			ulong formatAsLong = 0;
			byte[] formatAsByte = null;
			if (ccsidEncoding != null)
			{
				formatAsByte = ccsidEncoding.GetBytes(mqMessage.Format);
			}
			else
			{
				formatAsByte = System.Text.Encoding.UTF8.GetBytes(mqMessage.Format);
			}
			for(int i = 0; i < 8; i++)
			{
				formatAsLong = formatAsLong << 8;
				ulong tempData = (ulong) formatAsByte[i];
				if (tempData < 0)
					tempData = tempData + 256;
				formatAsLong = formatAsLong + tempData;
			}
			return formatAsLong;
		}

		// Function to expand the messageData array which is needed by the AppendInt and AppendByteArray functions.
		private void ExpandMessageData(int newMinSize)  
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "ExpandMessageData");

			if (tc.DebugEnabled)
        		Tr.Debug(tc, "ExpandMessageData newMinSize = " + newMinSize);
 	
     		byte[] dataBig = new byte[newMinSize];

     		// Copies only the written bytes up to messageDataOffset; newMinSize is taken as the
     		// new exact size.
     		for (int idx1 = 0; idx1 < messageDataOffset; idx1++)
     	   		dataBig[idx1] = messageData[idx1];

     		messageData = dataBig;

        	if (tc.EntryEnabled)
        		Tr.Exit(tc, "ExpandMessageData");
 		}
 		
 		
 	  	// Sets the message data buffer to the byte array passed in, resetting the pointer to 0
		// <b>Parameters: </b>
		// <ul>
		// <li>{@code data} : the byte array to store in the message data buffer.
		// <li>{@code messageLength} : length of the given data in bytes
		// </ul>
		public void SetMessageData(byte[] data, int messageLength)
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "SetMessageData");

			// When the lengths match the caller's array is shared, not copied, so later writes by
			// either side are seen by both.
			if (messageLength == data.Length)
			{
				if (tc.DebugEnabled)
        			Tr.Debug(tc, "SetMessageData() : Using reference to buffer for byte array");
        		messageData = data;
			}
			else
			{
				if (tc.DebugEnabled)
        			Tr.Debug(tc, "SetMessageData() : Array size mismatch: Making copy of byte array");
 				messageData = new byte[messageLength];
     			for (int i = 0; i < messageLength; i++)
     				messageData[i] = data[i];
			}
 			messageDataOffset = messageLength;
     		readCursor = 0;
        	if (tc.EntryEnabled)
        		Tr.Exit(tc, "SetMessageData");
		}
		
		// Appends an integer to the byte array.
		// <b>Parameters: </b>
		// <ul>
		// <li>{@code value} : the value to store in the message data buffer.
		// <li>{@code encoding} : Big Endian or Little Endian
		// </ul>		
		public void AppendInt(int value, int encoding)
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "AppendInt");
			if (tc.DebugEnabled)
        			Tr.Debug(tc, "AppendInt() : value = " + value);
 			
 			if (messageData.Length < messageDataOffset + 4)
				ExpandMessageData(messageDataOffset + 4);


    		try { 
    			// Only the low 4 bits of the encoding choose the integer byte order; undefined is
    			// written as big-endian.
    			switch (encoding&MQC.MQENC_INTEGER_MASK)
     			{
    				case MQC.MQENC_INTEGER_UNDEFINED:
    				case MQC.MQENC_INTEGER_NORMAL:
     					messageData[messageDataOffset] = (byte) (value>>24 & 0xFF);
     					messageData[messageDataOffset+1] = (byte) (value>>16 & 0xFF);
     					messageData[messageDataOffset+2] = (byte) (value>>8 & 0xFF);
     					messageData[messageDataOffset+3] = (byte) (value & 0xFF);
 						messageDataOffset +=4;
     					if (tc.DebugEnabled)
        					Tr.Debug(tc, "AppendInt() : encoding is BigEndian or Unknown.");
    					break;
    				case MQC.MQENC_INTEGER_REVERSED:				
     					messageData[messageDataOffset+3] = (byte) (value>>24 & 0xFF);
     					messageData[messageDataOffset+2] = (byte) (value>>16 & 0xFF);
     					messageData[messageDataOffset+1] = (byte) (value>>8 & 0xFF);
     					messageData[messageDataOffset] = (byte) (value & 0xFF);
 						messageDataOffset +=4;
      					if (tc.DebugEnabled)
        					Tr.Debug(tc, "AppendInt() : encoding is LittleEndian.");
    					break;
    				default:
     					if (tc.DebugEnabled)
        					Tr.Debug(tc, "Invalid encoding: " + (encoding&MQC.MQENC_INTEGER_MASK));
            			if (tc.EntryEnabled)
        					Tr.Exit(tc, "AppendInt (via exception)");
    					throw new System.IO.IOException();
    				}
			}
			catch (Exception) {
            	if (tc.EntryEnabled)
        			Tr.Exit(tc, "AppendInt via Exception");
    			throw new System.IO.IOException();
			}
           	finally { 			
           		if (tc.EntryEnabled)
        			Tr.Exit(tc, "AppendInt");
			}
		}
	
		// appends a byte array to the instance wire buffer
		// <b>Parameters:</b>
		// <ul>
		// <li>{@code data} - the byte[] data to store.
		// </ul>
		public void AppendByteArray(byte[] data)
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "AppendByteArray(byte[])");
			if (tc.DebugEnabled)
        		Tr.Debug(tc, "AppendByteArray(byte[]) : length = " + data.Length);
 			if (messageData.Length < messageDataOffset + data.Length)
				ExpandMessageData(messageDataOffset + data.Length);
 			
			for (int i = 0; i < data.Length; i++)
				messageData[messageDataOffset + i] = data[i];
				
			messageDataOffset += data.Length;
           	if (tc.EntryEnabled)
        		Tr.Exit(tc, "AppendByteArray(byte[])");
		}
	
		// appends part of a byte array to the instance data byte array
		// <b>Parameters:</b>
		// <ul>
		// <li>{@code data} - the byte[] data to store.
		// </ul>
		public void AppendByteArray(byte[] data, int offset, int length)
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "AppendByteArray(byte[], int, int)");
			if (tc.DebugEnabled)
        		Tr.Debug(tc, "AppendByteArray(byte[], int, int) : offset = " + offset + ", length = " + length);
 			if (messageData.Length < messageDataOffset + length)
				ExpandMessageData(messageDataOffset + length);
			for (int i = 0; i < length; i++)
				messageData[messageDataOffset + i] = data[offset + i];
			messageDataOffset += length;
           	if (tc.EntryEnabled)
        		Tr.Exit(tc, "AppendByteArray(byte[], int, int)");
		}
	
		// clears the message data buffer, reponsible for disposing of the backing array as well as the size information
		public void ClearMessageData()
		{
            if (tc.EntryEnabled)
        		Tr.Entry(tc, "ClearMessageData");
       		readCursor = 0;
       		messageDataOffset = 0;
       		messageData = new byte[0];
            mqMessage.DataOffset = 0;
            mqMessage.ClearMessage();
            if (tc.EntryEnabled)
        		Tr.Exit(tc, "ClearMessageData");
		}
		
		
		// Reads the next integer in the message data buffer.
		public int ReadInt(int encoding)
		{
			// Fewer than 4 bytes left ends the read with EndOfStreamException, which the catch in
			// CreateXMSMessage sees as IOException.
			if (messageData.Length - readCursor < 4) 
			{
     			if (tc.EntryEnabled)
        			Tr.Exit(tc, "ReadInt via Exception");
				throw new System.IO.EndOfStreamException();
			}

            int temp1 = messageData[readCursor];
            int temp2 = messageData[readCursor+1];
            int temp3 = messageData[readCursor+2];
            int temp4 = messageData[readCursor+3];
			readCursor += 4;
			
			if(temp1 < 0)
    			temp1 = temp1 + 256;
			if(temp2 < 0)
    			temp2 = temp2 + 256;
			if(temp3 < 0)
    			temp3 = temp3 + 256;
			if(temp4 < 0)
    			temp4 = temp4 + 256;

            int retVal;
			try 
			
			{ 
				switch (encoding&MQC.MQENC_INTEGER_MASK)
				{
            		case MQC.MQENC_INTEGER_UNDEFINED:
            		case MQC.MQENC_INTEGER_NORMAL:
                		retVal = (temp1<<24) + (temp2<<16) + (temp3<<8) + temp4;
            			break;
            		case MQC.MQENC_INTEGER_REVERSED:
                		retVal = (temp4<<24) + (temp3<<16) + (temp2<<8) + temp1;
            			break;
            		default:
            			if (tc.DebugEnabled)
            				Tr.Debug(tc, "Invalid encoding: {0}", (encoding&MQC.MQENC_INTEGER_MASK));
            			if (tc.EntryEnabled)
    	    				Tr.Exit(tc, "ReadInt via Exception");
            			throw new System.IO.IOException();
            	}
			} 
			catch (Exception) 
			{
            	if (tc.EntryEnabled)
    	    		Tr.Exit(tc, "ReadInt via Exception");
            	throw new System.IO.IOException();
			}

			if (tc.DebugEnabled)
				Tr.Debug(tc, "ReadInt () : value = " + retVal);
			return retVal;
		}
	
		// Moves the readCursor ahead for the specified number of bytes.
		public void SkipReadingBytes(int bytesToSkip)
		{
			if (tc.DebugEnabled)
				Tr.Debug(tc, "SkipReadingBytes() : Bytes being skipped = " + bytesToSkip);
            // No bounds check; a cursor past the end shows up on the next ReadInt.
            readCursor = readCursor + bytesToSkip;
			
		}
	
		// Reads the next bytes in the message data buffer.
		public int Read(byte[] data)
		{
     		if (tc.EntryEnabled)
        		Tr.Entry(tc, "Read");
			int length = data.Length;
			// Reads are bounded by the MQMessage DataOffset, not by the length of messageData; -1
			// is returned when nothing is left.
			if (mqMessage.DataOffset - readCursor < length) 
				length = mqMessage.DataOffset - readCursor;
			if (length > 0) 
			{
				for (int i = 0; i < length; i++)
					data[i] = messageData[readCursor + i];
			}
			readCursor+= length;
			int retVal = length>0 ? length : -1;
			
			if (tc.DebugEnabled)
        		Tr.Debug(tc, "Read() : result = " + retVal);
			if (tc.EntryEnabled)
        		Tr.Exit(tc, "Read");
			return retVal;
		}
		
		// Resets the byte pointer to the beginning of the message data buffer.
		public void ResetReadPosition()
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "ResetReadPosition");
			readCursor = 0;
        	if (tc.EntryEnabled)
        		Tr.Exit(tc, "ResetReadPosition");
		}

		// Writes the MQMD fields of the underlying MQMessage to the given writer,
		// converting the character fields with the encoding of the given CCSID.
		internal BinaryWriter WriteTo(BinaryWriter dataBuffer, int ccsidInt)
		{
        	if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteTo");
			String eyecatcher = null; 
			String format = null; 
			String replyToQueueName = null; 
			String replyToQueueManagerName = null; 
			String userId = null; 
			String accountingToken = null; 
			String applicationIdData = null; 
			String putApplicationName = null;
			String applicationOriginData = null;
			String tempBlank8 = null;
			
			try
			{
				if (ccsidEncoding == null)
				{
					ccsidEncoding = WmqCcsid.GetDotnetEncoding(ccsidInt);
					if (ccsidEncoding == null)
						ccsidEncoding = Encoding.UTF8;
				}
				eyecatcher = ccsidEncoding.GetString(eyecatcherMQMD);
				format = mqMessage.Format;
				replyToQueueName = mqMessage.ReplyToQueueName;
				replyToQueueManagerName = mqMessage.ReplyToQueueManagerName;
				userId = mqMessage.UserId;
				accountingToken = mqMessage.AccountingToken;
				applicationIdData = mqMessage.ApplicationIdData;
				putApplicationName = mqMessage.PutApplicationName;
				applicationOriginData = mqMessage.ApplicationOriginData;
				tempBlank8 = ccsidEncoding.GetString(blank8);
				
				Encoding conversionEncoding = WmqCcsid.GetDotnetEncoding(ccsidInt);
				if (conversionEncoding == null)
					conversionEncoding = Encoding.UTF8;
				
				
				if (eyecatcher != null) 
	    	    	dataBuffer.Write(conversionEncoding.GetBytes(eyecatcher));
	    	    else 
	    	    	dataBuffer.Write(eyecatcherMQMD);
				dataBuffer.Write(mqMessage.Version);
				dataBuffer.Write(mqMessage.Report);
				dataBuffer.Write(mqMessage.MessageType);
				dataBuffer.Write(mqMessage.Expiry);
				dataBuffer.Write(mqMessage.Feedback);
				dataBuffer.Write(mqMessage.Encoding);
				dataBuffer.Write(mqMessage.CharacterSet);
	    	    if (format != null) 
	    	    	dataBuffer.Write(conversionEncoding.GetBytes(format));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.Format);
				dataBuffer.Write(mqMessage.Priority);
				dataBuffer.Write(mqMessage.Persistence);
				dataBuffer.Write(mqMessage.MessageId);
				dataBuffer.Write(mqMessage.CorrelationId);
		    	dataBuffer.Write(mqMessage.BackoutCount);
	    	    if (replyToQueueName != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(replyToQueueName));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.ReplyToQueueName);
	    	    if (replyToQueueManagerName != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(replyToQueueManagerName));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.ReplyToQueueManagerName);
	    	    if (userId != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(userId));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.UserId);
	    	    if (accountingToken != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(accountingToken));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.AccountingToken);
	    	    if (applicationIdData != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(applicationIdData));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.ApplicationIdData);
				dataBuffer.Write(mqMessage.PutApplicationType);
	    	    if (putApplicationName != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(putApplicationName));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.PutApplicationName);
		    	// Put date and put time are both written as 8 blanks rather than the MQMD values.
		    	if (tempBlank8 != null) {
		    		// put date and put time are written as blanks
		    		byte[] tempPutDateTime = conversionEncoding.GetBytes(tempBlank8);
    				dataBuffer.Write(tempPutDateTime);
    				dataBuffer.Write(tempPutDateTime);
	    		}
		    	else
		    	{
		    		dataBuffer.Write(blank8);
		    		dataBuffer.Write(blank8);
		    	}
	    	    if (applicationOriginData != null) 
					dataBuffer.Write(conversionEncoding.GetBytes(applicationOriginData));
	    	    else 
	    	    	dataBuffer.Write(mqMessage.ApplicationOriginData);
				// The version 2 MQMD fields are written only for MQMD versions above 1.
				if (mqMessage.Version > MQRFH_VERSION_1)
				{
					dataBuffer.Write(mqMessage.GroupId);
					dataBuffer.Write(mqMessage.MessageSequenceNumber);
					dataBuffer.Write(mqMessage.Offset);
					dataBuffer.Write(mqMessage.MessageFlags);
					dataBuffer.Write(mqMessage.OriginalLength);
				}
			}
			catch (System.Exception ex)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				if (tc.EntryEnabled)
        			Tr.Exit(tc, "WriteTo Via Exception");
        		throw new IBM.WMQ.MQException(MQC.MQCC_FAILED, MQC.MQRC_UNEXPECTED_ERROR);
			}
			
			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteTo");
			return dataBuffer;
		}
		

		// Transfers an XMS message into the MQMessage: descriptor, optional headers and body.
	    internal MQMessage CreateMQMessage( WmqMessage jmsMessage, bool rfh2Req, 
											bool pubSubRFH, string directive, int bodyCharacterSet)
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "CreateMQMessage");
			try
			{
				jmsMessage.JMSRedelivered = false;
				jmsMessage.SetIntProperty("JMSXDeliveryCount", 0);

				// without headers the body character set goes straight into the MQMD
				if (!pubSubRFH && !rfh2Req)
					mqMessage.CharacterSet = bodyCharacterSet;

				// The order matters: RFH is appended first, then WriteMQMD sets the Format the
				// RFH2 records, then WriteRFH2 replaces it with the RFH2 format before the body is
				// appended.
				if (pubSubRFH)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateMQMessage() : Writing RFH.");
					WriteRFH(jmsMessage, directive, rfh2Req, bodyCharacterSet);
				}

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateMQMessage() : Writing MQMD.");
				WriteMQMD(jmsMessage);

				if (rfh2Req)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateMQMessage() : Writing RFH2.");
					WriteRFH2(jmsMessage, bodyCharacterSet);
				}

				// the descriptor names the leading RFH header
				if (pubSubRFH)
					mqMessage.Format = MQFMT_RF_HEADER_1;

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateMQMessage() : Exporting body.");
				byte[] body = jmsMessage.ExportBody(mqMessage.Encoding, bodyCharacterSet);
				if (body != null && body.Length > 0)
					AppendByteArray(body);

				// messageDataOffset is set to the full buffer length, so any unused tail from
				// growing the buffer is written too.
				messageDataOffset = messageData.Length;
				mqMessage.Write(messageData, 0, messageDataOffset);
				return mqMessage;
			}
			catch (MQException ex)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				throw XMSErrUtil.NewException(typeof(XMSException),
				                              "EXCEPTION_RECEIVED_CWSMQ0006",
				                              new Object [] { ex, "WmqMsg.CreateMQMessage"},
				                              ex, null, null, null);
			}
			finally
			{
	        	if (tc.EntryEnabled)
    	    		Tr.Exit(tc, "CreateMQMessage");
			}
		}
		
		
		
		private void SetCorrelationId(byte[] input)
		{
				// Correlation ids are cut or zero-padded to the 24 bytes of the MQMD field.
				byte[] corrIdMQMDual = new byte[24];
				int inLength = input.Length;
				
				if (inLength > 24)
					inLength = 24;
				
				Array.Copy(input, 0, corrIdMQMDual, 0, inLength);
				
				for(int i = inLength; i < 24; i++)
						corrIdMQMDual[i] = 0; // Pad the end with zeroes
						
				mqMessage.CorrelationId = corrIdMQMDual;
		}
		
		private void WriteMQMDReportOption(WmqMessage jmsMessage, String reportPropName , int mask)
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "WriteMQMDReportOption()");
        	if (tc.DebugEnabled)
        		Tr.Debug(tc, "WriteMQMDReportOption() : Processing report option: " + reportPropName);
			
			int reportOptions = 0;
			try 
			{ 
				reportOptions = jmsMessage.GetIntProperty(reportPropName);
				if (tc.DebugEnabled)
        			Tr.Debug(tc, "WriteMQMDReportOption() : value = " + reportOptions + ", mask = " + mask);
        		// Only the bits in mask are taken from the property, so one report property cannot
        		// set another group's options.
        		mqMessage.Report |= reportOptions & mask;
				if (tc.DebugEnabled)
        			Tr.Debug(tc, "WriteMQMDReportOption() : new mqMessage.Report = " + mqMessage.Report);
			} 
			catch (System.NullReferenceException) 
			{ // do nothing
				if (tc.DebugEnabled)
        			Tr.Debug(tc, "WriteMQMDReportOption() : Unexpected NullReferenceException (" + reportPropName + ").");
			}
        	if (tc.EntryEnabled)
        		Tr.Exit(tc, "WriteMQMDReportOption()");
		}
	
	
		// Method to write out fields from the MQMD portion of the xmsMessage
    	internal void WriteMQMD(WmqMessage jmsMessage)
    	{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "WriteMQMD()");

			// -1 means no priority was set
			if (jmsMessage.JMSPriority == -1)
			 	jmsMessage.JMSPriority = XMS_DEFAULT_PRIORITY;

			mqMessage.Priority = jmsMessage.JMSPriority;
			mqMessage.MessageId = MQ_NONE;

			if (jmsMessage.CorrelIdIsNative)
            {
            	SetCorrelationId(jmsMessage.JMSCorrelationIDAsBytes);
            }
            else
            {
				String correlationId = jmsMessage.JMSCorrelationID;
				if (correlationId == null)
				{
					mqMessage.CorrelationId = MQ_NONE;
				}
				else 
				{
					// An "ID:" prefix is stripped and the rest is decoded as hex; other
					// values are taken as UTF8 bytes.
					if (correlationId.Length >= 3 && correlationId.Substring(0, 3).Equals("ID:" ))
						SetCorrelationId(WMQXMSUtil.HexToBin(correlationId, 3));
					else
						SetCorrelationId(System.Text.Encoding.UTF8.GetBytes(correlationId));
				}
			}
			int persistence = jmsMessage.Persistence;
			// Values 2, -2 and -3 leave persistence to the queue definition; otherwise the
			// delivery mode decides.
			if (persistence == 2 || persistence == -2 || persistence == -3)
				mqMessage.Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
			else {
				if (jmsMessage.JMSDeliveryMode == DeliveryMode.Persistent) {
					mqMessage.Persistence = MQC.MQPER_PERSISTENT; 
				}
				else if (jmsMessage.JMSDeliveryMode == DeliveryMode.NonPersistent) {
					mqMessage.Persistence = MQC.MQPER_NOT_PERSISTENT; 
				}
			}
			if (jmsMessage is WmqTextMessage || jmsMessage is WmqStreamMessage || jmsMessage is WmqMapMessage) 
			{
				mqMessage.Format = "MQSTR   "; // MQFMT_STRING;
			}
			else 
			{
				mqMessage.Format = "        "; // MQFMT_NONE;
			}
			long expiration = jmsMessage.JMSExpiration;
			if (expiration == 0) {
				mqMessage.Expiry = MQC.MQEI_UNLIMITED;
			} else {
				// Expiry is the time left in tenths of a second, e.g. expiration 5000 ms after the
				// timestamp gives 50. Less than 1 is raised to 1 so that a due message still
				// carries an expiry rather than unlimited.
				long expiryTime = expiration - jmsMessage.JMSTimestamp;
				expiryTime /= 100;
	
				if (expiryTime < 1) 
					mqMessage.Expiry = 1;
				else 
				{
					if (expiryTime < Int32.MaxValue)
			      	  mqMessage.Expiry = (int) expiryTime;
			    	else
						mqMessage.Expiry = MQC.MQEI_UNLIMITED;
				}
			}
			mqMessage.PutDateTime = System.DateTime.Now;

			// Unset the message related fields before attempting to parse the ReplyTo
			String replyTo = jmsMessage.JMSReplyToAsString;
			// Reply-to fields are cleared first so values from an earlier send of this MQMessage
			// do not remain.
			mqMessage.ReplyToQueueManagerName = "";
			mqMessage.ReplyToQueueName = "";
			if (replyTo!=null)
			{

				WmqDestinationURIParser parser = new WmqDestinationURIParser();
				
				parser.URI = replyTo;
				// 1 is the queue domain
				if (parser.Domain == 1)
				{
					
					String specifiedDestinationName = parser.DestinationName;
					if(specifiedDestinationName != null)
						mqMessage.ReplyToQueueName = specifiedDestinationName;
					
					String specifiedQmgrName = parser.QmName;
					if(specifiedQmgrName != null)
						mqMessage.ReplyToQueueManagerName =  specifiedQmgrName;
					
					mqMessage.MessageType = MQC.MQMT_REQUEST;
					
				}
				else 
				{
					mqMessage.MessageType = MQC.MQMT_DATAGRAM;
				}
			}
			else //(replyTo == null)
				mqMessage.MessageType = MQC.MQMT_DATAGRAM;
				
			System.Collections.IEnumerator propNames = jmsMessage.PropertyNames;
		    // Initialize the report options to none
			mqMessage.Report = MQC.MQRO_NONE;
		    mqMessage.Feedback = MQC.MQFB_NONE;
		    mqMessage.GroupId = MQ_NONE;
		    mqMessage.MessageSequenceNumber = 1;
		    mqMessage.MessageFlags = MQC.MQMF_NONE;
		
			String key;
			
			string destName = jmsMessage.JMSDestinationAsString;
			if (destName == null)
			    destName = "";
			bool isJmsQueue = destName.StartsWith("queue://");
			Hashtable reportOptionsTable = null;
			IEnumerator tableEnumerator = null;				
			try 
			{ 
		        while (propNames.MoveNext())
		        {
					key = (string) propNames.Current;
					if (key.StartsWith("JMS"))
					{
		        		if (tc.DebugEnabled)
		        			Tr.Debug(tc, "WriteMQMD() : Processing property : " + key);
						// Group id, sequence and last-in-group apply only when the destination is
						// a queue URI.
						if(isJmsQueue && key.Equals("JMSXGroupID"))
						{
									
							String groupId = jmsMessage.GetStringProperty("JMSXGroupID");
					        if (groupId.StartsWith("ID:"))
			 				     mqMessage.GroupId = WMQXMSUtil.HexToBin(groupId, 3);
			 				else
			 				     mqMessage.GroupId = System.Text.Encoding.UTF8.GetBytes(groupId);		
							mqMessage.MessageFlags |= MQC.MQMF_MSG_IN_GROUP;
						}
						else if(isJmsQueue && key.Equals("JMSXGroupSeq"))
						{
							try
							{        
								mqMessage.MessageSequenceNumber = jmsMessage.GetIntProperty("JMSXGroupSeq");
								mqMessage.MessageFlags |= MQC.MQMF_MSG_IN_GROUP;
							}
							catch (System.NullReferenceException) { // do nothing
								if (tc.DebugEnabled)
				        			Tr.Debug(tc, "WriteMQMD() : Unexpected NullReferenceException (JMSX_GROUPSEQ).");
							}
						}
						else if (key.StartsWith("JMS_IBM_"))
						{
							if (key.Equals("JMS_IBM_Format"))
							{
								String format = jmsMessage.GetStringProperty("JMS_IBM_Format");
				        		// The format is cut or space-padded to exactly MQ_FORMAT_LENGTH
				        		// characters.
				        		if(format.Length > MQC.MQ_FORMAT_LENGTH)
				        		{
				            		format = format.Substring(0, MQC.MQ_FORMAT_LENGTH);
				        		}
				        		else if(format.Length < MQC.MQ_FORMAT_LENGTH)
				        		{
				            		format = format.PadRight(MQC.MQ_FORMAT_LENGTH, ' ');
				        		}
				        		mqMessage.Format = format;
							}
							else if ( key.Equals("JMS_IBM_MsgType"))
							{
								try
								{        
									mqMessage.MessageType = jmsMessage.GetIntProperty("JMS_IBM_MsgType");
								}
								catch (System.NullReferenceException) 
								{ // do nothing
									if (tc.DebugEnabled)
					        			Tr.Debug(tc, "WriteMQMD() : Unexpected NullReferenceException (JMS_IBM_MSGTYPE).");
								}
							}
							else if( key.Equals("JMS_IBM_Feedback"))
							{
								try 
								{ 
									mqMessage.Feedback = jmsMessage.GetIntProperty("JMS_IBM_Feedback");
								} 
								catch (System.NullReferenceException) 
								{ 
									// do nothing
									if (tc.DebugEnabled)
					        			Tr.Debug(tc, "WriteMQMD() : Unexpected NullReferenceException (JMS_IBM_FEEDBACK).");
								}
							}
							else if (isJmsQueue && key.Equals("JMS_IBM_Last_Msg_In_Group"))
							{
								bool lastMessageInGroup = false;
								try{
				        			lastMessageInGroup = jmsMessage.GetBooleanProperty("JMS_IBM_Last_Msg_In_Group");
								} 
				        		catch (Exception) 
				        		{
				        			// do nothing
									if (tc.DebugEnabled)
					        			Tr.Debug(tc, "WriteMQMD() : Unexpected Exception (JMS_IBM_LAST_MSG_IN_GROUP).");
								}
								if (lastMessageInGroup) 
				       				mqMessage.MessageFlags |= MQC.MQMF_LAST_MSG_IN_GROUP; 
							} 
							else if (key.StartsWith("JMS_IBM_Report"))
							{
								if(reportOptionsTable==null)
								{
									reportOptionsTable = new Hashtable(9);
				        			// map each report property to the MQMD report option bits it controls

				        			reportOptionsTable.Add("JMS_IBM_Report_Exception" , MQC.MQRO_EXCEPTION_WITH_FULL_DATA);
				        			reportOptionsTable.Add("JMS_IBM_Report_Expiration", MQC.MQRO_EXPIRATION_WITH_FULL_DATA);
				        			reportOptionsTable.Add("JMS_IBM_Report_COA", MQC.MQRO_COA_WITH_FULL_DATA);
				        			reportOptionsTable.Add("JMS_IBM_Report_COD", MQC.MQRO_COD_WITH_FULL_DATA);
				        			reportOptionsTable.Add("JMS_IBM_Report_PAN", MQC.MQRO_PAN);
				        			reportOptionsTable.Add("JMS_IBM_Report_NAN", MQC.MQRO_NAN);
				        			reportOptionsTable.Add("JMS_IBM_Report_Pass_Correl_ID", MQC.MQRO_PASS_CORREL_ID);
				        			reportOptionsTable.Add("JMS_IBM_Report_Pass_Msg_ID", MQC.MQRO_PASS_MSG_ID);							 	
				        			reportOptionsTable.Add("JMS_IBM_Report_Discard_Msg", MQC.MQRO_DISCARD_MSG);
									tableEnumerator = reportOptionsTable.Keys.GetEnumerator();
								}
								// The enumerator over the report table is reused, so it is reset
								// for each property.
								tableEnumerator.Reset();
								while (tableEnumerator.MoveNext())
								{
									string countTest = (string)tableEnumerator.Current;
									if (key.Equals(countTest))
									{
										// now copy over other report options
										WriteMQMDReportOption(jmsMessage, countTest, (int) reportOptionsTable[countTest]);
		
									}
								}
							}
						}
					}
				}
			} 
			catch (MQException ex) 		
			{ 
				if (tc.DebugEnabled)
					Tr.Exception(tc,ex);
				throw XMSErrUtil.NewException(typeof(XMSException),
				                              "EXCEPTION_RECEIVED_CWSMQ0006",
				                              new Object [] { ex, "WmqMsg.WriteMQMD"},
				                              ex, null, null, null);
			} 
			finally
			{
	        	if (tc.EntryEnabled)
    	    		Tr.Exit(tc, "WriteMQMD()");
			}
    	}

		//writes RFH2 header of the message
    	internal void WriteRFH2( WmqMessage jmsMsg, int bodyCharacterSet) 
    	{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "WriteRFH2");
        	try 
        	{ 
				byte[] folderMcdBuff;
				if (jmsMsg is WmqTextMessage && ((WmqTextMessage)jmsMsg).Text == null)
				    folderMcdBuff = jmsMsg.CreateFolderMcdAsBytes(true);
				else
				    folderMcdBuff = jmsMsg.CreateFolderMcdAsBytes(false);
				    
				// Pads each folder to a multiple of 4 bytes; e.g. a 13-byte folder gets 3 - (12 %
				// 4) = 3 pad bytes for 16, and a 16-byte folder gets 3 - (15 % 4) = 0. The length
				// written before the folder includes the padding.
				int numPadBytesFolderMcd = 3 - (folderMcdBuff.Length-1)%4;
				int folderMcdBufLength = folderMcdBuff.Length + numPadBytesFolderMcd;
				
				
				byte[] folderJmsBuff = jmsMsg.CreateFolderJmsAsBytes(persistenceFromMD);
				int numPadBytesFolderJms = 3 - (folderJmsBuff.Length-1)%4;
				int folderJmsBufLength = folderJmsBuff.Length + numPadBytesFolderJms;
				
				// find the length of the header: fixed part, plus length field and data of mcd and jms folders.
				int variableBufLength = MQRFH_STRUC_LENGTH_FIXED_2 + 8 + folderMcdBufLength + folderJmsBufLength;

				byte[] folderUsrBuff;
				int numPadBytesFolderUsr;
				int folderUsrBufLength;

				String proposedFolderUsr = jmsMsg.CreateFolderUsr();
				if (proposedFolderUsr.Equals("<usr></usr>"))
				{
				    folderUsrBuff = null;
				    numPadBytesFolderUsr = 0;
				    folderUsrBufLength = 0;
				}
				else
				{
				    folderUsrBuff = jmsMsg.CreateFolderUsrAsBytes();
				    numPadBytesFolderUsr = 3 - (folderUsrBuff.Length-1)%4;
				    folderUsrBufLength = folderUsrBuff.Length + numPadBytesFolderUsr;
				    variableBufLength+= folderUsrBufLength;
				    variableBufLength+= 4;
				}
				  
				jmsMsg.PubSubTopic = psTopic;
				jmsMsg.PubSubConnID = connectionID;

				String folderPsc = jmsMsg.CreateFolderPsc();
				byte[] folderPscBuff;
				int numPadBytesFolderPsc;
				int folderPscBufLength;
				if (folderPsc.Equals("<psc></psc>"))
				{
				    folderPscBuff = null;
				    numPadBytesFolderPsc = 0;
				    folderPscBufLength = 0;
				}
				else
				{
				    folderPscBuff = jmsMsg.CreateFolderPscAsBytes();
				    numPadBytesFolderPsc = 3 - (folderPscBuff.Length-1)%4;
				    folderPscBufLength = folderPscBuff.Length + numPadBytesFolderPsc;
				    variableBufLength+= folderPscBufLength;
				    variableBufLength+= 4;
				    
				}

				String folderMqExt =  jmsMsg.CreateFolderMqext();
				
				byte[] folderMqExtBuff;
				int numPadBytesFolderMqExt;
				int folderMqExtBufLength;

				if (folderMqExt == null)
				{
				    folderMqExtBuff = null;
				    numPadBytesFolderMqExt = 0;
				    folderMqExtBufLength = 0;
				}
				else
				{
				    folderMqExtBuff = jmsMsg.CreateFolderMqextAsBytes();
				    numPadBytesFolderMqExt = 3 - (folderMqExtBuff.Length-1)%4;
				    folderMqExtBufLength = folderMqExtBuff.Length + numPadBytesFolderMqExt;
				    variableBufLength+= folderMqExtBufLength;
				    variableBufLength+= 4;
				}
				
				// The fixed 36-byte part is built once and then patched in place on later sends;
				// only fields whose value changed are rewritten.
				if (cachedFixedRFH2 == null)
				{
				    cachedRFH2Length =  variableBufLength;
				    cachedRFH2Encoding = mqMessage.Encoding;
				    cachedRFH2CharSet = bodyCharacterSet;
				    cachedRFH2Format = mqMessage.Format;
				    int ptr = 0;
				    cachedFixedRFH2 = new byte[MQRFH_STRUC_LENGTH_FIXED_2];
				    
				    // The struct id and the format are written with the MQMD character set read
				    // here, before it is set to 1208 further down.
				    WMQXMSUtil.InsertStrIntoByteArray(MQRFH_STRUC_ID, 4,
				            cachedFixedRFH2, ptr, mqMessage.CharacterSet, cachedRFH2Encoding);
				    ptr+= MQRFH_STRUC_ID.Length;
				    
				    WMQXMSUtil.InsertIntIntoByteArray(MQRFH_VERSION_2, cachedFixedRFH2, ptr, cachedRFH2Encoding); 
				    ptr+= 4;
				    WMQXMSUtil.InsertIntIntoByteArray(cachedRFH2Length, cachedFixedRFH2, ptr, cachedRFH2Encoding); 
				    ptr+= 4;
				    WMQXMSUtil.InsertIntIntoByteArray(cachedRFH2Encoding, cachedFixedRFH2, ptr, cachedRFH2Encoding); 
				    ptr+= 4;
				    WMQXMSUtil.InsertIntIntoByteArray(cachedRFH2CharSet, cachedFixedRFH2, ptr, cachedRFH2Encoding);  
				    ptr+= 4;
				    WMQXMSUtil.InsertStrIntoByteArray(cachedRFH2Format, MQC.MQ_FORMAT_LENGTH, 
				            cachedFixedRFH2, ptr, mqMessage.CharacterSet, cachedRFH2Encoding);
				    ptr+= MQC.MQ_FORMAT_LENGTH;
				    WMQXMSUtil.InsertIntIntoByteArray(MQRFH_NO_FLAGS, cachedFixedRFH2, ptr, cachedRFH2Encoding); 
				    ptr+= 4;
				    WMQXMSUtil.InsertIntIntoByteArray(RFH_CHARACTER_SET, cachedFixedRFH2, ptr, cachedRFH2Encoding); 
				}
				else
				{
				    bool dirty = false;
				    // A new integer encoding changes the byte order of every integer in the fixed
				    // part, so all of them are rewritten, and dirty forces length and character
				    // set to be rewritten too.
				    if (cachedRFH2Encoding != mqMessage.Encoding)
				    {
				        dirty = true;
				        cachedRFH2Encoding = mqMessage.Encoding;
				        WMQXMSUtil.InsertIntIntoByteArray(cachedRFH2Encoding, cachedFixedRFH2, RFH2_ENCODING_OFFSET,
				                cachedRFH2Encoding);   
				        WMQXMSUtil.InsertIntIntoByteArray(RFH_CHARACTER_SET, cachedFixedRFH2, RFH_CHAR_SET_OFFSET, 
				                cachedRFH2Encoding);   
				        WMQXMSUtil.InsertIntIntoByteArray(MQRFH_VERSION_2, cachedFixedRFH2, MQRFH_VERSION_OFFSET,
				                cachedRFH2Encoding);   
				    }
				    
				    if (dirty || cachedRFH2Length != variableBufLength)
				    {
				        cachedRFH2Length = variableBufLength;
				        WMQXMSUtil.InsertIntIntoByteArray(cachedRFH2Length, cachedFixedRFH2, RFH2_LENGTH_OFFSET,
				                cachedRFH2Encoding); 
				    }
				            
				    if (dirty || cachedRFH2CharSet != bodyCharacterSet)
				    {
				        cachedRFH2CharSet = bodyCharacterSet;
				        WMQXMSUtil.InsertIntIntoByteArray(cachedRFH2CharSet, cachedFixedRFH2, RFH2_CHARSET_OFFSET,
				                cachedRFH2Encoding); 
				    }
				    
				    if (!cachedRFH2Format.Equals(mqMessage.Format))
				    {
				        cachedRFH2Format = mqMessage.Format;
				        WMQXMSUtil.InsertStrIntoByteArray(cachedRFH2Format, MQC.MQ_FORMAT_LENGTH, 
				                cachedFixedRFH2, RFH2_FORMAT_OFFSET, mqMessage.CharacterSet, cachedRFH2Encoding);
				    }
				}
				
				// format is set to reflect that there is an rfh2 following, and we are writing the rfh2 header, so the 
				// char set will still be 1208
				mqMessage.Format = MQFMT_RF_HEADER_2; 
				mqMessage.CharacterSet = 1208; 
				
				// Grows the buffer once by what the whole header needs minus the room already free
				// past messageDataOffset, so the appends below do not each reallocate.
				int requiredExpansion = cachedFixedRFH2.Length +
						(folderPscBuff  == null ? 0 : 4 + folderPscBuff.Length + numPadBytesFolderPsc) +
						(4 + folderMcdBuff.Length + numPadBytesFolderMcd) +
						(4 + folderJmsBuff.Length + numPadBytesFolderJms) +
						(folderMqExtBuff == null ? 0 : 4 + folderMqExtBuff.Length + numPadBytesFolderMqExt) +
						(folderUsrBuff == null ? 0 : 4 + folderUsrBuff.Length + numPadBytesFolderUsr) - 
						(messageData.Length-messageDataOffset);
				ExpandMessageData(messageData.Length + requiredExpansion);
				
				AppendByteArray(cachedFixedRFH2);
				
				// Folder order on the wire is psc, mcd, jms, mqext, usr; the length fields use the
				// MQMD integer encoding in force at this point.
				if (folderPscBuff != null)
				{
				    AppendInt(folderPscBufLength, mqMessage.Encoding);
				    AppendByteArray(folderPscBuff);
				    AppendByteArray(SPACES, 0, numPadBytesFolderPsc);
				}
				
				AppendInt(folderMcdBufLength, mqMessage.Encoding);
				AppendByteArray(folderMcdBuff);
				AppendByteArray(SPACES, 0, numPadBytesFolderMcd);
				
				AppendInt(folderJmsBufLength, mqMessage.Encoding);
				AppendByteArray(folderJmsBuff);
				AppendByteArray(SPACES, 0, numPadBytesFolderJms);
				
				if (folderMqExtBuff != null)
				{
				    AppendInt(folderMqExtBufLength, mqMessage.Encoding);
				    AppendByteArray(folderMqExtBuff);
				    AppendByteArray(SPACES, 0, numPadBytesFolderMqExt);
				}
				
				if (folderUsrBuff != null)
				{
				    AppendInt(folderUsrBufLength, mqMessage.Encoding);
				    AppendByteArray(folderUsrBuff);
				    AppendByteArray(SPACES, 0, numPadBytesFolderUsr);
				}

				
        	} 
        	catch (Exception ex) 
        	{ 
		        if (tc.DebugEnabled)
		        {
		        	Tr.Debug(tc, "WriteRFH2() : Unexpected Exception.");
					Tr.Exception(tc, ex);
		        }
		        throw ex;
			} 
			finally
			{
	        	if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteRFH2");
			}
    	} 

		//writes the data in the jmsMsg to mqMsg variable - rfh header of the message.
		internal void WriteRFH( WmqMessage jmsMsg, string directive, bool rfh2req, int bodyCharacterSet )
		{
        	if (tc.EntryEnabled)
        		Tr.Entry(tc, "WriteRFH");
        	try 		
    		{
       			String ccsidTruncatedDirective;
       			String truncatedPaddedDirective= directive + "               ";
       			// The directive is padded with 15 spaces then cut to a multiple of 16, e.g. 20
       			// characters give 35, cut to 32; an empty directive gives 0.
       			int strucLength = (truncatedPaddedDirective.Length/16)*16;

				ccsidTruncatedDirective = truncatedPaddedDirective.Substring(0,strucLength);

				int strucVersion = MQRFH_VERSION_1;
				// The RFH length is the 32-byte fixed part plus the directive.
				int strucOverallLength = 32 + strucLength; 
				int tempEncoding = mqMessage.Encoding;
				int tempCharacterSet = mqMessage.CharacterSet;
				
				// UTF8 unless the message character set is a UCS-2 one, whose byte order follows the integer encoding
				System.Text.Encoding bufferEncoding = System.Text.Encoding.UTF8;
				
				// UCS-2 is chosen when the CCSID modulo 4096 is 1200, big-endian or little-endian
				// by the integer encoding; any other CCSID uses UTF8.
				if ((tempEncoding & MQC.MQENC_INTEGER_MASK) == MQC.MQENC_INTEGER_NORMAL) 
				{
					if (tempCharacterSet % 4096 == 1200)
						bufferEncoding = System.Text.Encoding.BigEndianUnicode;
				}
				else 
				{
					if (tempCharacterSet  % 4096 == 1200)
						bufferEncoding = System.Text.Encoding.Unicode;
				}
				byte[] structIdBuff 	= bufferEncoding.GetBytes(MQRFH_STRUC_ID);
				byte[] rfh2Format		= bufferEncoding.GetBytes(MQFMT_RF_HEADER_2);
				byte[] directiveBuff 	= bufferEncoding.GetBytes(ccsidTruncatedDirective);
				int requiringExpansion = MQRFH_STRUC_LENGTH_FIXED_1 + directiveBuff.Length - (messageData.Length-messageDataOffset);
				
				ExpandMessageData(messageData.Length + requiringExpansion);
				AppendByteArray(structIdBuff);
				AppendInt(strucVersion, tempEncoding);
				AppendInt(strucOverallLength, tempEncoding);
				AppendInt(tempEncoding, tempEncoding);
				// There is rfh version with USR input which needs to have format to be MQHRF2
				// and another rfh version which is for FF input
     			if (rfh2req) 
      			{
   					AppendInt(tempCharacterSet, tempEncoding);
   					AppendByteArray(rfh2Format);
  				}
      			else 
      			{
   					AppendInt(bodyCharacterSet, tempEncoding);
   					AppendByteArray(bufferEncoding.GetBytes("        ")); // NO_FORMAT
  					mqMessage.Format = MQFMT_RF_HEADER_1;
				}
  				AppendInt(MQRFH_NO_FLAGS, tempEncoding); // NO_FLAGS
  				AppendByteArray(directiveBuff);
        	} 
        	catch (Exception ex) 
        	{ 
		        if (tc.DebugEnabled)
		        {
		        	Tr.Debug(tc, "WriteRFH() : Unexpected Exception.");
					Tr.Exception(tc, ex);
		        }
		        throw ex;
			} 
			finally
			{
	        	if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteRFH");
			}
		}

	} 
	// class WmqMsg 
} 
// namespace IBM.XMS.WMQ
