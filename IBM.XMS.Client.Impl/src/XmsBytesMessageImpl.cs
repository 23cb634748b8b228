using System;
using System.Text;
using System.Collections;
using System.IO;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// XmsBytesMessageImpl
    /// 
    /// Implements IBytesMessage interface
    /// </summary>
    internal class XmsBytesMessageImpl : XmsMessageImpl, IBytesMessage
	{
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsBytesMessageImpl),
                                                                "XmsClientImpl",
                                                                "IBM.XMS.NLS.CWSMQMessages");

        /*****************************************************/
        /* Instance variables for BytesMessage Class         */
        /*****************************************************/
        private IBM.XMS.Provider.ProviderBytesMessage providerBytesMessage_ = null;
        private bool providerBytesBodySet_ = false;
        private int lastEncoding_ = 0;

        /*****************************************************/
        /* Instance variables for the body encoding          */
        /*****************************************************/
        private int[] intOffsets_ = new int[ARRAY_SIZE];
        private int[] intSizes_ = new int[ARRAY_SIZE];
        private int integerCount = 0;
        private ArrayList integers = null;
        private ArrayList floatValues_ = new ArrayList();
        private ArrayList floatOffsets_ = new ArrayList();
        private int integerEncoding_ = ENC_INTEGER_REVERSED;
        private int floatEncoding_ = ENC_FLOAT_IEEE_REVERSED;
        private bool populatedByClient_ = true;
        private byte[] dataBuffer_ = null;
        private int dataStart_ = 0;
        private MemoryStream writeBytes_ = null;
        private MemoryStream readStream_ = null;
        private DataWriter writer_ = null;
        private StreamMarkMgr markMgr_ = null;

        private string cachedBytesToString_ = null;
        private UTF8Encoding utfEncoding_ = null;
        private byte[] tempBuf_ = new byte[8];

        private bool requiresInit = false;

        // New encoding scheme constants
        public const int ENC_INTEGER_MASK = 0x0F;
        public const int ENC_FLOAT_MASK = 0x0F00;
        public const int ENC_INTEGER_UNDEFINED = 0x00;
        public const int ENC_INTEGER_NORMAL    = 0x01;
        public const int ENC_INTEGER_REVERSED  = 0x02;
        public const int ENC_FLOAT_UNDEFINED = 0x00;
        public const int ENC_FLOAT_IEEE_NORMAL    = 0x0100;
        public const int ENC_FLOAT_IEEE_REVERSED  = 0x0200;
        public const int ENC_FLOAT_S390 = 0x0300;
        private const int ARRAY_SIZE = 20;


        /// <summary>
        /// Constructor: Creates an Outbound (or primary) message from scratch.
        ///
        /// @param session The session that collects messages for sending
        /// </summary>
        protected internal XmsBytesMessageImpl(XmsSessionImpl session) : base(session)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsBytesMessageImpl_ctor(session)");
            try
            {
                this.ClearBody();
                this.messageType_ = XmsMessageImpl.MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsBytesMessageImpl_ctor(session)");
            }
        }

        /// <summary>
        /// Constructor: Creates an Outbound (or primary) message from scratch.
        /// Used by connection factories when they are
        /// asked to create a message without supplying a session
        /// </summary>
        /// <param name="connectionType">The connection type being used</param>
        public XmsBytesMessageImpl(string connectionType) : base(connectionType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsBytesMessageImpl_ctor(connectionType)");
            try
            {
                this.ClearBody();
                messageType_ = XmsMessageImpl.MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsBytesMessageImpl_ctor(connectionType)");
            }
        }

        /// <summary>
        /// Constructor: Creates a message from a received provider message.
        ///
        /// Used by receive call backs when messages are first arrives
        /// </summary>
        /// <param name="providerBytesMessage">The provider bytes message containing the message content</param>
        /// <param name="xmsSession">The session the message arrived on</param>
        /// <param name="connectionTypeName">The connction being used</param>
        internal XmsBytesMessageImpl(IBM.XMS.Provider.ProviderBytesMessage providerBytesMessage,
                                     XmsSessionImpl xmsSession,
                                     string connectionTypeName) :
                             base(providerBytesMessage, xmsSession, connectionTypeName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsBytesMessageImpl_ctor(providerBytesMessage, xmsSession,connectionTypeName)");
            try
            {
                // Received bodies are not loaded until the first read or length query. LazyInit
                // handles that loading.
                this.requiresInit = true;
                this.providerBytesMessage_ = providerBytesMessage;
                this.SetBodyReadyOnly();
                this.messageType_ = XmsMessageImpl.MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsBytesMessageImpl_ctor(providerBytesMessage, xmsSession,connectionTypeName)");
            }
        }

        /// <summary>
        /// Constructor: The function constructs a new message based on the contents
        /// of an existing XMS bytes message.
        ///
        /// Used if user gives one of our messages to either publisher,sender or request object
        ///
        /// @param session The session that collects messages for sending
        /// @param bytesMessage The XMS bytesMessage that has the body to be copied.
        /// </summary>
        internal XmsBytesMessageImpl(XmsSessionImpl session, 
                                    IBytesMessage bytesMessage) : base(session, bytesMessage)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsBytesMessageImpl_ctor(session, bytesMessage)");
            try
            {
                this.ClearBody();
                // Reset makes the source message readable from its start. For a source still being
                // written, this also makes it read-only.
                bytesMessage.Reset();
                // Copying reads in chunks of at most 32 KB. A smaller source gets a buffer of
                // exactly its length.
                int MAXREADBUFFERSIZE = 32*1024;
                int readBufferSize = 0;
                long lengthToReadLong = bytesMessage.BodyLength;
                if (lengthToReadLong > MAXREADBUFFERSIZE)
                    readBufferSize = MAXREADBUFFERSIZE;
                else
                    readBufferSize = (int)lengthToReadLong;
                byte[] bytes = new byte[readBufferSize];
                int length;
                // If the source body is empty, the buffer has length 0. The ReadBytes overload
                // used here treats a zero-length request as no data rather than as end of message,
                // so the loop ends at once.
                while ((length = bytesMessage.ReadBytes(bytes)) > 0)
                {
                    this.WriteBytes(bytes, 0, length);
                }
                this.messageType_ = XmsMessageImpl.MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsBytesMessageImpl_ctor(session, bytesMessage)");
            }
        }

        /// <summary>
        ///
        /// Get the provider message for this class. Overrided because the body has to be
        /// set using the translated bytes of the body
        ///
        /// @return A ProviderMessage for this object
        ///
        /// </summary>
        internal override IBM.XMS.Provider.ProviderMessage ProviderMessage
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMessage.get()");
                // A read-only body was either received or already encoded by Reset, so it is
                // passed on as it is.
                if (!IsBodyReadOnly)
                {
                    int wantedEncoding = integerEncoding_ | floatEncoding_;
                    // An explicit JMS_IBM_Encoding property overrides the encoding recorded from
                    // the writes.
                    if (PropertyExists("JMS_IBM_Encoding"))
                        wantedEncoding = GetIntProperty("JMS_IBM_Encoding");

                    // The body is re-encoded only when a write has cleared providerBytesBodySet_
                    // or when the wanted encoding differs from the last one used. Repeated gets
                    // with no change reuse the bytes already set on the provider message.
                    if (providerBytesBodySet_ == false || (wantedEncoding != lastEncoding_))
                    {
                        byte[] newBytes = EncodeBody(wantedEncoding);
                        providerBytesMessage_.Bytes = newBytes;
                        lastEncoding_ = wantedEncoding;
                        providerBytesBodySet_ = true;
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMessage.get()");
                return this.providerBytesMessage_;
            }    
        }

        /// <summary>
        /// Gets the BodyLength property.
        /// </summary>
        public long BodyLength
        {
		    get {
                if (tc.EntryEnabled) Tr.Entry(tc, "BodyLength.get()");
                if (requiresInit) LazyInit();

                this.CheckBodyReadable("BodyLength.get_");

                long length;

                if (IsBodyReadOnly)
                {
                    if (dataBuffer_ == null)
                        length = 0;
                    else
                        length = dataBuffer_.Length - dataStart_;
                }
                else
                {
                    if (writeBytes_ == null)
                        length = 0;
                    else
                        length = writeBytes_.Length;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "BodyLength.get()");
                return length;
            }
        }

        /// <summary>
        /// Loads the body of a received message into the read stream and picks up
        /// the encoding of the message on first use.
        /// </summary>
        private void LazyInit()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "LazyInit()");
            // The flag is cleared before the work starts, so a failure is not retried on the next
            // read.
            requiresInit = false;
            try
            {
                dataBuffer_ = providerBytesMessage_.Bytes;
                if (dataBuffer_ == null)
                    dataBuffer_ = new byte[0];

                // For an empty body readStream_ stays null, so the read methods throw
                // end-of-message on their first call.
                if (dataBuffer_.Length > 0)
                    readStream_ = new MemoryStream(dataBuffer_);

                markMgr_ = new StreamMarkMgr(readStream_);

                // The received encoding is split into its integer part (mask 0x0F) and its float
                // part (mask 0x0F00). For example, 0x0201 becomes integer 0x01 and float 0x0200.
                if (PropertyExists("JMS_IBM_Encoding"))
                {
                    int encoding = GetIntProperty("JMS_IBM_Encoding");
                    integerEncoding_ = encoding & ENC_INTEGER_MASK;
                    floatEncoding_ = encoding & ENC_FLOAT_MASK;
                }
            }
            catch (XMSException e)
            {
                if (tc.EntryEnabled) Tr.Exception(tc, e);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "LazyInit()");
        }


        /// <summary>
        /// Overide inherited protected internal cons so can create the internal friendly subtype
        /// </summary>
        /// <param name="session">The session that contain the provider session used.</param>
        /// <returns>The provider message created</returns>
        protected override IBM.XMS.Provider.ProviderMessage CreateProviderMessage(XmsSessionImpl session)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderMessage(XmsSessionImpl)");
            if (session != null)
                providerBytesMessage_ = providerMessageFactory_.CreateBytesMessage(session.ProviderSession);
            else
                providerBytesMessage_ = providerMessageFactory_.CreateBytesMessage(null);
            if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderMessage(XmsSessionImpl)");

            return providerBytesMessage_;
        }
    
        /// <summary>
        /// Builds the body bytes in the requested encoding, reversing the byte order
        /// of the recorded integers and floats where the encoding requires it.
        /// </summary>
        /// <param name="encoding">Encoding to use</param>
        /// <returns>Encoded body</returns>
        private byte[] EncodeBody(int encoding)
        {
            int IntegerEncodingMask = 0, FloatEncodingMask = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "EncodeBody(encoding)");
            try
            {
                // The body is re-encoded from a fresh copy of the written bytes each time.
                // Conversions therefore never build on an earlier EncodeBody result.
                dataBuffer_ = writeBytes_.ToArray();

                // For creates, the encoding and floatEncoding values are always set to the native values
                // so we can just always do the conversion based on these values
                if (populatedByClient_)
                {
                    IntegerEncodingMask = encoding & ENC_INTEGER_MASK;
                    FloatEncodingMask = encoding & ENC_FLOAT_MASK;

                    // Integer byte order is flipped only when the recorded order and the wanted
                    // order really differ. Undefined (0) is grouped with normal, so 0 to 2 or 2 to
                    // 0 flips and 1 to 1 does not. Flipping twice would put the bytes back into
                    // their written order.
                    if ((integerEncoding_ <= ENC_INTEGER_NORMAL) && (IntegerEncodingMask == ENC_INTEGER_REVERSED) ||
                        (integerEncoding_ == ENC_INTEGER_REVERSED) && (IntegerEncodingMask <= ENC_INTEGER_NORMAL))
                    {
                        if (integers != null)
                        {
                            int integersSize = integers.Count;
                            int[] offsetArrayTemp;
                            int[] sizeArrayTemp;
                            for (int j = 0; j < integersSize; j += 2)
                            {
                                offsetArrayTemp = (int[])integers[j];
                                sizeArrayTemp = (int[])integers[j + 1];

                                // Every block stored in integers is full, so all ARRAY_SIZE slots
                                // are reversed. The partly filled current block is handled by the
                                // loop below, up to integerCount.
                                for (int k = 0; k < ARRAY_SIZE; k++)
                                {
                                    ArrayUtil.Reverse(dataBuffer_, offsetArrayTemp[k], sizeArrayTemp[k]);
                                }
                            }
                        }
                        // Only the first integerCount entries of the current block are valid. The
                        // entries after them may still hold stale values.
                        for (int j = 0; j < integerCount; j++)
                        {
                            ArrayUtil.Reverse(dataBuffer_, intOffsets_[j], intSizes_[j]);
                        }
                    }

                    // Floats are rebuilt from their recorded values rather than reversed in place.
                    // Each 4- or 8-byte slot is overwritten at its recorded offset with the bytes
                    // for the wanted encoding.
                    if ((floatEncoding_ != FloatEncodingMask) && (floatOffsets_ != null) && (floatValues_ != null))
                    {
                        byte[] tempBuf;
                        for (int j = 0; j < floatOffsets_.Count; j++)
                        {
                            Object value = floatValues_[j];
                            int startOffset = Convert.ToInt32(floatOffsets_[j]);

                            if (value is float)
                            {
                                tempBuf = new byte[4];
                                float tempF = Convert.ToSingle(value);

                                switch (FloatEncodingMask)
                                {
                                    case ENC_FLOAT_IEEE_NORMAL:
                                    case ENC_FLOAT_IEEE_REVERSED:
                                        tempBuf = BitConverter.GetBytes(tempF);
                                        break;
                                    case ENC_FLOAT_S390: // unsupported
                                    default:
                                        throw XMSErrUtils.NewException(typeof(XMSException), "BAD_ENCODING_CWSMQ0134", new object[] { FloatEncodingMask }, null, this, tc, null);
                                }

                                // BitConverter produces host-order bytes, which this class treats
                                // as the reversed encoding. For normal order the bytes are
                                // reversed, so a float 1.0f written as 00 00 80 3F becomes 3F 80
                                // 00 00.
                                if (FloatEncodingMask == ENC_FLOAT_IEEE_NORMAL)
                                {
                                    ArrayUtil.Reverse(tempBuf, 0, tempBuf.Length);
                                }
                                Array.Copy(tempBuf, 0, dataBuffer_, startOffset, 4);
                            }
                            else if (value is double)
                            {
                                tempBuf = new byte[8];
                                double tempF = Convert.ToDouble(value);
								
                                switch (FloatEncodingMask)
                                {
                                    case ENC_FLOAT_IEEE_NORMAL:
                                    case ENC_FLOAT_IEEE_REVERSED:
                                        tempBuf = BitConverter.GetBytes(tempF);
                                        break;
                                    case ENC_FLOAT_S390: // unsupported
                                        throw new Exception("FUNCTION NOT SUPPORTED");
                                    default:
                                        throw XMSErrUtils.NewException(typeof(XMSException), "BAD_ENCODING_CWSMQ0134", new object[] { FloatEncodingMask }, null, this, tc, null);
                                }

                                if (FloatEncodingMask == ENC_FLOAT_IEEE_NORMAL)
                                {
                                    ArrayUtil.Reverse(tempBuf, 0, tempBuf.Length);
                                }
                                Array.Copy(tempBuf, 0, dataBuffer_, startOffset, 8);
                            }
                        }
                    }
                }
                else
                {
                    // Bodies not populated by the client are returned as a copy with no
                    // conversion.
                    byte[] tmpByteArray = new byte[dataBuffer_.Length];
                    Array.Copy(dataBuffer_, 0, tmpByteArray, 0, dataBuffer_.Length);
                    return tmpByteArray;
                }
            }
            catch (IOException e)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "DATA_STREAM_PROBLEM_CWSMQ0135", null, e, this, tc, "XmsProbeIds.BytesMessage_ExportBody_1");
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "EncodeBody(encoding)");
            }
            // When the body was built by the client, this array is also kept in dataBuffer_ and is
            // later read back by Reset.
            return dataBuffer_;
        }
                                
        /// <summary>
        /// Method ClearBody
        /// 
        /// Clear out message body.
        /// </summary>
        public override void ClearBody()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");
            try
            {
                base.ClearBody();

	            this.dataBuffer_ = null;
                this.dataStart_ = 0;

                this.readStream_ = null;
                // Each clear gives a new stream and writer, so writes start at offset 0. The
                // integer and float offsets recorded before no longer apply.
                this.writeBytes_ = new MemoryStream();
                this.writer_ = new DataWriter(writeBytes_);

                this.populatedByClient_ = true;

                if (providerBytesMessage_ != null)
                {
                    providerBytesMessage_.RemoveProperty("JMS_IBM_Encoding");
                    providerBytesMessage_.RemoveProperty("JMS_IBM_Character_Set");
                }
                // New bodies record host-order integers and IEEE floats as the reversed encodings.
                // EncodeBody converts from these encodings.
                this.integerEncoding_ = ENC_INTEGER_REVERSED;
                this.floatEncoding_ = ENC_FLOAT_IEEE_REVERSED;

                // Array.Initialize does nothing for int arrays. integerCount and integers are
                // reset here so that no earlier integer positions are kept.
                this.intOffsets_.Initialize();
                this.intSizes_.Initialize();
                this.integerCount = 0;
                this.integers = null;
                if(floatValues_!=null)
                {
                    floatValues_.Clear();
                    floatOffsets_.Clear();
                }

                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
            }
        }


        /**
         * If the readStream_ is null, throws us a MessageEOFException.
         * This is called to detect end-of-body condition of a bytes message.
         *
         * @throws MessageEOFException If readStream_ is null
         */
        private void CheckNonNullReadStream()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckNonNullReadStream()");
            try
            {
                if (readStream_ == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "CheckNonNullReadStream() : readStream_ is null, throwing MessageEOFException");
                    throw XMSErrUtils.NewException(typeof(IBM.XMS.MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckNonNullReadStream()");
            }
        }

        /// <summary>
        /// Method ReadBoolean
        /// 
        /// Read a Boolean value from the bytes message stream
        /// </summary>
        /// <returns>The bool that was read</returns>
        /// <exception cref="XMSException">If the end of the body was reached or the message is not readable</exception>
        public bool ReadBoolean()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBoolean()");

            try
            {
                if (requiresInit) LazyInit();

                this.CheckBodyReadable("ReadBoolean");

                this.CheckNonNullReadStream();

                int response = readStream_.ReadByte();
                if (response < 0)
                {
                    XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);
                    throw XMSErrUtils.NewException(typeof(XMSException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                }

                return (response != 0);
            }

            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBoolean()");
            }
        }
        

        /// <summary>
        /// Method ReadByte
        /// 
        /// Read a byte value from the bytes message stream
        /// 
        /// Returns:
        ///   byte read from message stream
        ///
        /// Throws:
        ///   XMSException                - if unexpectedly the end of the bytes message
        ///   MessageNotReadableException - if the message is in write-only mode
        /// </summary>
        /// <returns></returns>
        public byte ReadByte()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadByte()");

            try
            {
                if (requiresInit) LazyInit();

                this.CheckBodyReadable("ReadByte");

                this.CheckNonNullReadStream();

                int response = readStream_.ReadByte();
                if (response < 0)
                {
                    XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);
                    throw XMSErrUtils.NewException(typeof(XMSException), "END_BYTESMESSAGE_CWSIA0183", null, null, this, tc, null);
                }
                return (byte)response;
            }

            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadByte()");
            }
        }


        /// <summary>
        /// Method ReadBytes
        ///
        /// Read a number of bytes from the bytes message stream.
        /// If value is null, the given number of bytes is skipped.
        /// </summary>
        /// <param name="value">The array into which the data is read</param>
        /// <param name="length">The number of bytes in the array</param>
        /// <returns>The number actually read ( -1 if no data is left in the bytes message stream.)</returns>
        public int ReadBytes(byte[] value, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes(value,length)");
            try
            {
                if (requiresInit) LazyInit();

                this.CheckBodyReadable("ReadBytes(Byte[], Int32)");

                this.CheckNonNullReadStream();

                // Check byte array and length
                if (length < 0)
                    throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");

                // if value is null, just skip
                if (value == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(Byte[], Int32): value is null.");
                    // When value is null, the bytes are skipped instead of read. If fewer than
                    // length bytes remain, an exception is thrown and the position does not move.
                    if (readStream_.Position + length <= readStream_.Length)
                    {
                        readStream_.Seek(length, SeekOrigin.Current);
                        return 0;
                    }
                    else
                        throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");

                }
                else
                {
                    if (length > value.Length)
                        throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");
                }

                int result = readStream_.Read(value, 0, length);
                // A request for 0 bytes returns 0, not -1. This keeps "asked for nothing" apart
                // from "end of body".
                return (result == 0 && length > 0) ? -1 : result;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes(value,length)");
            }
        }


        /// <summary>
        /// Method ReadBytes
        ///
        /// Read a number of bytes from the bytes message stream.
        /// </summary>
        /// <param name="value">The array into which the data is read</param>
        /// <returns>The number actually read ( -1 if no data is left in the bytes message stream.)</returns>
        public int ReadBytes(byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes(value)");
            try
            {
                return this.ReadBytes(value, value.Length);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes(value)");
            }
        }


        /// <summary>
        /// Method ReadSignedByte
        /// 
        /// Read a signed byte from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">Unexpected end of bytes message has been reached.</exception>
        /// <exception cref="IBM.XMS.MessageNotReadableException">The message has been put into write only mode</exception>
        /// <returns>The signed byte that was read from the bytes message</returns>
        public short ReadSignedByte()
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "ReadSignedByte()");

            // The byte is read as unsigned and then reinterpreted as signed, so 0xFF becomes -1.
            return (sbyte)ReadByte();
        }


        /// <summary>
        /// Method ReadChar
        /// 
        /// Read a Unicode character value from the bytes message stream
        /// Returns:
        ///   Next 2-byte Unicode character in the stream
        ///
        /// Throws:
        ///   XMSException - if unexpectedly the end of the bytes message
        ///   MessageNotReadableException - if the message is in write-only mode
        /// </summary>
        /// <returns>The char that was read</returns>
        public char ReadChar()
        {
            char retval = '\0';

            if (tc.EntryEnabled) Tr.Entry(tc, "ReadChar()");

            try
            {
                 if (requiresInit) LazyInit();

                CheckBodyReadable("ReadChar");

                CheckNonNullReadStream();

                // The mark is used to rewind the stream when too few bytes remain. A failed read
                // leaves the position where it was before the call.
                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] b2 = new byte[2];
                    int first = readStream_.ReadByte();
                    int second = readStream_.ReadByte();

                    // A missing first byte also leaves the second byte negative, so this one test
                    // covers both cases.
                    if (second < 0)
                    {
                        mark.Reset();
                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);
                        throw XMSErrUtils.NewException(typeof(XMSException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }
                    b2[0] = (byte)first;
                    b2[1] = (byte)second;

                    // Only the reversed integer encoding is read in host byte order. Normal or
                    // undefined encodings are byte-swapped before conversion.
                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        retval = BitConverter.ToChar(b2, 0);
                    }
                    else
                    {
                        Array.Reverse(b2);
                        retval = BitConverter.ToChar(b2, 0);
                    }

                }


                return retval;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadChar()", retval);
            }
        }


        /// <summary>
        /// Method ReadDouble
        /// 
        /// Read a Double value from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        /// <exception cref="IBM.XMS.MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="IBM.XMS.MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The double that was read</returns>
        public double ReadDouble()
        {
            Double retval = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "ReadDouble()");

            try
            {
                if (requiresInit) LazyInit();

                CheckBodyReadable("ReadDouble");

                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] b8 = new byte[8];
                    int count = readStream_.Read(b8, 0, 8);

                    if (count < 8)
                    {
                        mark.Reset();
                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);

                        throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }

                    // Only the two IEEE encodings can be decoded. Any other encoding throws after
                    // the 8 bytes have already been consumed.
                    switch (floatEncoding_)
                    {
                        case ENC_FLOAT_IEEE_REVERSED:
                            retval = BitConverter.ToDouble(b8, 0);
                            break;
                        case ENC_FLOAT_IEEE_NORMAL:
                            Array.Reverse(b8);
                            retval = BitConverter.ToDouble(b8, 0);
                            break;
                        case ENC_FLOAT_S390: // unsupported
                            Hashtable parm = new Hashtable();
                            parm.Add("JMS_IBM_Encoding", floatEncoding_.ToString("X2"));
                            XMSException bad = (XMSException)NLSHelper.CreateException("XMSCC0063", parm);
                            if(tc.DebugEnabled) Tr.Exception(tc, bad);
                            throw bad;

                        default:
                            Hashtable parm2 = new Hashtable();
                            parm2.Add("JMS_IBM_Encoding", floatEncoding_.ToString("X2"));
                            XMSException bad2 = (XMSException)NLSHelper.CreateException("XMSCC0063", parm2);
                            if (tc.DebugEnabled) Tr.Exception(tc, bad2);
                            throw bad2;
                    }
                }
            }
            catch (IOException e)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0142",
                    new object[] { e, "ReadDouble" }, e, this, tc, null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadDouble()", retval);
            }

            return retval;
        }


        /// <summary>
        /// Method ReadFloat
        /// 
        /// Read a Float value from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        /// <exception cref="MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The float that was read</returns>

        public float ReadFloat()
        {
            float retval = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "ReadFloat()");
            try
            {
                if (requiresInit) LazyInit();

                CheckBodyReadable("ReadFloat");

                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] b4 = new byte[4];
                    int count = readStream_.Read(b4, 0, 4);

                    if (count < 4)
                    {
                        mark.Reset();
                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);
                        throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }


                    switch (floatEncoding_)
                    {
                       
                        case ENC_FLOAT_IEEE_REVERSED:
                            return BitConverter.ToSingle(b4, 0);

                        case ENC_FLOAT_IEEE_NORMAL:
                            Array.Reverse(b4, 0, 4);
                            return BitConverter.ToSingle(b4, 0);

                        // For an S390 encoding the method throws, as that encoding cannot be decoded.
                        case ENC_FLOAT_S390: // unsupported
                            throw XMSErrUtils.NewException(typeof(XMSException), "BAD_ENCODING_CWSMQ0134", new object[] { floatEncoding_ }, null, this, tc, null);

                        default:
                            Hashtable parm = new Hashtable();
                            parm.Add("JMS_IBM_Encoding", floatEncoding_.ToString("X2"));
                            XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0063", parm);
                            throw XMSErrUtils.NewException(typeof(XMSException), "BAD_ENCODING_CWSMQ0134", new object[] { floatEncoding_ }, null, this, tc, null);

                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadFloat()", retval);
            }


            return retval;
        }


        /// <summary>
        /// Method ReadInt
        /// 
        /// Read a Int value from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        /// <exception cref="MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The int that was read</returns>
        public int ReadInt()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadInt()");
            int retval = 0;

            try
            {
                 if (requiresInit) LazyInit();

                CheckBodyReadable("ReadInt");

                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] b4 = new byte[4];
                    int count = readStream_.Read(b4, 0, 4);

                    if (count < 4)
                    {
                        mark.Reset();
                        throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }

                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        retval = BitConverter.ToInt32(b4, 0);
                    }
                    else
                    {
                        Array.Reverse(b4);
                        retval = BitConverter.ToInt32(b4, 0);
                    }
                    return retval;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt()", retval);
            }
        }

        /// <summary>
        /// Method ReadLong
        /// 
        /// Read a Long value from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        /// <exception cref="MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The long that was read</returns>
        public long ReadLong()
        {
            long retval = 0;
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadLong()");

            try
            {
                if (requiresInit) LazyInit();

                CheckBodyReadable("ReadLong");

                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] b8 = new byte[8];
                    int count = readStream_.Read(b8, 0, 8);

                    if (count < 8)
                    {
                        mark.Reset();
                        throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }

                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        retval = BitConverter.ToInt64(b8, 0);
                    }
                    else
                    {
                        Array.Reverse(b8);
                        retval = BitConverter.ToInt64(b8, 0);
                    }
                    return retval;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadLong()", retval);
            }
        }


        /// <summary>
        /// Method ReadShort
        /// 
        /// Read a Short value from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the XMS classes</exception>
        /// <exception cref="MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The short that was read</returns>
        public short ReadShort()
        {
            short retval = 0;
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadShort()");

            try
            {
                if (requiresInit) LazyInit();

                CheckBodyReadable("ReadShort");

                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] b2 = new byte[2];
                    int first = readStream_.ReadByte();
                    int second = readStream_.ReadByte();

                    if (second < 0)
                    {
                        mark.Reset();
                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);
                        throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }
                    b2[0] = (byte)first;
                    b2[1] = (byte)second;

                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        retval = BitConverter.ToInt16(b2, 0);
                    }
                    else
                    {
                        Array.Reverse(b2);
                        retval = BitConverter.ToInt16(b2, 0);
                    }
                    return retval;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadShort()", retval);
            }
        }


        /// <summary>
        /// Method ReadUnsignedShort
        /// 
        /// Read a unsigned Short value from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        /// <exception cref="MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The unsigned short that was read</returns>
        public int ReadUnsignedShort()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadUnsignedShort()");
            if (tc.EntryEnabled) Tr.Exit(tc, "ReadUnsignedShort()");

            // The short is cast through ushort, so 0xFFFF reads as 65535 and not as -1.
            return (int)(ushort)this.ReadShort();
        }


        /// <summary>
        /// Method ReadUTF
        /// 
        /// Read a String that has been encoded in UTF-8 format from the bytes message stream
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        /// <exception cref="MessageEOFException">unexpectedly the end of the bytes message</exception>
        /// <exception cref="MessageNotReadableException">the message is in write-only mode</exception>
        /// <returns>The string that was read</returns>
        public string ReadUTF()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadUTF()");
            string retval = "";

            try
            {
                // The UTF length prefix is always read as a big-endian unsigned short, whatever
                // encoding the body has. The body's integer encoding is put back straight after
                // the prefix is read.
                int previousInteger = integerEncoding_;

                if (requiresInit) LazyInit();

                CheckBodyReadable("ReadUTF");

                CheckNonNullReadStream();

                integerEncoding_ = ENC_INTEGER_NORMAL;

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    int length = this.ReadUnsignedShort();
                    integerEncoding_ = previousInteger;

                    byte[] inputBytes = new byte[length];

                    // The mark returns the stream to the start of the prefix if the string bytes
                    // are short. A failed ReadUTF therefore consumes nothing.
                    if (this.ReadBytes(inputBytes) != length)
                    {
                        mark.Reset();
                        throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc, null);
                    }

                    if (utfEncoding_ == null)
                        utfEncoding_ = new UTF8Encoding(false, true);

                    return utfEncoding_.GetString(inputBytes, 0, inputBytes.Length);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadUTF()", retval);
            }
        }

        /// <summary>
        /// This function is used to keep track of the location of the integers in the
        /// bytes message.
        /// @param size  The size of the integer.  This is used during encoding the message to reverse the endianess.
        /// @param offset The location in the dataBuffer_ that this integer is located.
        /// </summary>
        private void RecordInteger(int size, long offset)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RecordInteger(size,offset)");

            try
            {
                // Integer positions are kept in blocks of ARRAY_SIZE (20) slots. When the current
                // block is full it is moved into the integers list as an offset array followed by
                // its size array, and a fresh block is started. The 21st integer therefore starts
                // a new block at index 0.
                if (integerCount == ARRAY_SIZE)
                {
                    if (integers == null)
                        integers = ArrayList.Synchronized(new ArrayList());

                    integers.Add(intOffsets_);
                    integers.Add(intSizes_);

                    intOffsets_ = new int[ARRAY_SIZE];
                    intSizes_ = new int[ARRAY_SIZE];
                    integerCount = 0;
                }

                intOffsets_[integerCount] = Convert.ToInt32(offset);
                intSizes_[integerCount++] = size;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RecordInteger(size,offset)");
            }
        }

        /// <summary>
        /// This function is used to keep track of the location of the floats in the
        /// bytes message
        /// @param value The float or double value.  This is used during encoding the message.
        /// @param offset The location in the dataBuffer_ that this value is located.
        /// </summary>
        private void RecordFloat(Object value, long offset)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RecordFloat(value,offset)");

            try
            {
                if (floatValues_ == null)
                {
                    floatValues_ = new ArrayList(ARRAY_SIZE);
                    floatOffsets_ = new ArrayList(ARRAY_SIZE);
                }

                floatValues_.Add(value);
                floatOffsets_.Add(offset);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RecordFloat(value,offset)");
            }

        }

        /// <summary>
        /// Method Reset
        /// 
        /// Put the message body in read-only mode and repositions the stream to the begining
        /// </summary>
        /// <exception cref="XMSException">If an error occurred in the MQ classes</exception>
        public void Reset()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");

            // Only need to call the underlying method within the IF
            // since EncodeBody now does this part.
            try
            {
                // Reset is the point where writing ends. The body is encoded once here, the writer
                // is closed and the body becomes read-only. Later calls only rewind the stream.
                if (!IsBodyReadOnly)
                {
                    // EncodeBody also assigns dataBuffer_ from writeBytes_. The read stream built
                    // below uses whatever EncodeBody left in dataBuffer_, which is the converted
                    // bytes.
                    dataBuffer_ = writeBytes_.ToArray();
                    lastEncoding_ = integerEncoding_ | floatEncoding_;
                    providerBytesMessage_.Bytes = EncodeBody(lastEncoding_);

                    writer_.Close();
                    writer_ = null;

                    this.SetBodyReadyOnly();
                }
                if (dataBuffer_ == null)
                    dataBuffer_ = new byte[0];

                // The read stream starts at dataStart_, which is 0 for bodies built here.
                readStream_ = new MemoryStream(dataBuffer_);
                readStream_.Seek(dataStart_, SeekOrigin.Begin);
                markMgr_ = new StreamMarkMgr(readStream_);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
            }
        }

        /// <summary>
        /// Method ToString
        /// 
        /// Used for debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");

            try
            {
                // The dump is cached until the next write or ClearBody clears it.
                if (this.cachedBytesToString_ == null)
                {
                    StringBuilder sb = new StringBuilder();
                    bool needToRestoreDataBuffer = false;

                    if (requiresInit) LazyInit();

                    // A body still being written keeps its bytes in writeBytes_, so readStream_ is
                    // normally null here. In that case dataBuffer_ is set to null and the hex dump
                    // is empty.
                    if ((!IsBodyReadOnly) && (readStream_ != null))
                    {
                        dataBuffer_ = readStream_.ToArray();
                        needToRestoreDataBuffer = true;
                    }
                    else if (readStream_ == null)
                        dataBuffer_ = null;

                    if (dataBuffer_ != null)
                    {
                        int start = this.dataStart_;
                        // The dump shows at most 10 rows of 40 bytes, so 400 bytes in all. If more
                        // remain, a "..." line is added.
                        for (int i = 0; i < 10; i++)
                        {
                            if (dataBuffer_.Length <= start + 40)
                            {
                                BinToHex.Convert(dataBuffer_, start, dataBuffer_.Length - start, sb);
                                start = dataBuffer_.Length;
                                sb.Append("\n");
                                break;
                            }
                            else
                            {
                                BinToHex.Convert(dataBuffer_, start, 40, sb);
                                sb.Append("\n");
                                start += 40;
                            }
                        }
                        if (start != dataBuffer_.Length)
                            sb.Append("...\n");
                    }

                    cachedBytesToString_ = sb.ToString();

                    if (needToRestoreDataBuffer)
                        dataBuffer_.Initialize();
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
            }

            return base.ToString() + "\n" + cachedBytesToString_;
        }


        /// <summary>
        /// Method WriteBoolean
        /// 
        /// Write a boolean value to the stream as a single byte (1 for true, 0 for false).
        /// </summary>
        /// <param name="value">Boolean to store in the ouput stream</param>
        public void WriteBoolean(bool value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean(value)");

            try
            {
                this.CheckBodyWriteable("WriteBoolean");
                this.WriteByte(value ? (byte)1 : (byte)0);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean(value)");
            }
        }

        /// <summary>
        /// Method WriteByte
        /// 
        /// Write a byte of data to the stream
        /// </summary>
        /// <param name="value">The byte to be written</param>
        public void WriteByte(byte value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(value)");
            try
            {
                CheckBodyWriteable("WriteByte");
                writer_.Write(value);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(value)");
            }
        }
        

        /// <summary>
        /// Method WriteBytes
        ///
        /// Write a specified section of a byte array to the stream
        /// </summary>
        /// <param name="value">The data to be written</param>
        /// <param name="offset">Offset into the array</param>
        /// <param name="length">The number of byte to be written</param>
        public void WriteBytes(byte[] value, int offset, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(value,offset,length)");
            try
            {
                if (value == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): Error: User buffer is null");
                    throw (ArgumentNullException)XMSErrUtils.NewException(typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0320", new object[] { "value", "ReadBytes(Byte[])" }, null, this, tc, null);
                }

                CheckBodyWriteable("WriteBytes_(byte[], int, int)");
                writer_.Write(value, offset, length);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(value,offset,length)");
            }
        }


        /// <summary>
        /// Method WriteBytes
        ///
        /// Write a specified array of bytes to the stream
        /// </summary>
        /// <param name="value">The data to be written</param>
        public void WriteBytes(byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(value)");
            try
            {
                WriteBytes(value, 0, value.Length);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(value)");
            }
        }


        /// <summary>
        /// Method WriteSignedByte
        /// 
        /// Convert argument into a 8 bit byte and write to the stream
        /// </summary>
        /// <param name="value">Value to write in the ouput stream</param>
        public void WriteSignedByte(short value)
        {
            // Only the low 8 bits of the value are written. For example, 300 is written as 44.
            this.WriteByte((byte)value);
        }

        /// <summary>
        /// Method WriteChar
        /// 
        /// Write a char value to the stream
        /// </summary>
        /// <param name="value">Char to store in the ouput stream</param>
        public void WriteChar(char value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar(value)");

            try
            {
                this.CheckBodyWriteable("WriteChar");
                this.writer_.Write(value);
                // The offset is taken after the write, so subtracting the value's size gives its
                // start. A char written at position 6 is recorded at offset 4 with size 2.
                this.RecordInteger(2, this.writer_.BaseStream.Position - 2);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar(value)");
            }
        } // WriteChar(char value)


        /// <summary>
        /// Method WriteDouble
        /// 
        /// Write a double value to the stream
        /// </summary>
        /// <param name="value">The double to be written</param>
        public void WriteDouble(double value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble(value)");

            try
            {
                CheckBodyWriteable("WriteDouble");
                writer_.Write(value);
                // The value itself is stored together with its offset, so EncodeBody can write it
                // again in any float encoding.
                RecordFloat(value, writer_.BaseStream.Position - 8);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble(value)");
            }
        }

        /// <summary>
        /// Method WriteFloat
        /// 
        /// Write a float value to the stream
        /// </summary>
        /// <param name="value">The float to be written</param>
        public void WriteFloat(float value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat(value)");

            try
            {
                CheckBodyWriteable("WriteFloat");
                writer_.Write(value);
                RecordFloat(value, writer_.BaseStream.Position - 4);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat(value)");
            }
        }

        /// <summary>
        /// Method WriteInt
        /// 
        /// Write a int value to the stream
        /// </summary>
        /// <param name="value">The int to be written</param>
        public void WriteInt(int value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt(value)");

            try
            {
                CheckBodyWriteable("WriteInt");
                writer_.Write(value);
                RecordInteger(4, writer_.BaseStream.Position - 4);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt(value)");
            }
        }

        /// <summary>
        /// Method WriteLong
        /// 
        /// Write a long value to the stream
        /// </summary>
        /// <param name="value">The long to be written</param>
        public void WriteLong(long value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong(value)");

            try
            {
                CheckBodyWriteable("WriteLong");
                writer_.Write(value);
                RecordInteger(8, writer_.BaseStream.Position - 8);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong(value)");
            }
        }


        /// <summary>
        /// Method WriteObject
        /// 
        /// Write an object value to the stream using the appropriate method
        /// </summary>
        /// <param name="value">The object to be written</param>
        public void WriteObject(Object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject(value)");

            try
            {
                if (value == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): Error: User buffer is null");
                    throw (ArgumentNullException)XMSErrUtils.NewException(typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0320", new object[] { "value", "ReadBytes(Byte[])" }, null, this, tc, null);
                }

                CheckBodyWriteable("WriteObject");
                this.cachedBytesToString_ = null;
                // The caches are cleared before dispatch, so an unsupported type still clears them
                // even though it then throws.
                this.providerBytesBodySet_ = false;

                if (value is byte[])
                {
                    byte[] bytes = value as byte[];
                    this.WriteBytes(bytes);
                    return;
                }
                if (value is string)
                {
                    string str = value as string;
                    this.WriteUTF(str);
                    return;
                }
                if (value is int)
                {
                    this.WriteInt((int)value);
                    return;
                }
                if (value is byte)
                {
                    this.WriteByte((byte)value);
                    return;
                }
                if (value is long)
                {
                    this.WriteLong((long)value);
                    return;
                }
                if (value is short)
                {
                    this.WriteShort((short)value);
                    return;
                }
                if (value is float)
                {
                    this.WriteFloat((float)value);
                    return;
                }
                if (value is double)
                {
                    this.WriteDouble((double)value);
                    return;
                }
                if (value is char)
                {
                    this.WriteChar((char)value);
                    return;
                }
                if (value is bool)
                {
                    this.WriteBoolean((bool)value);
                    return;
                }

                else
                {
                    Hashtable inserts = new Hashtable();
                    inserts.Add("XMSC_INSERT_OBJECT", value.GetType());
                    MessageFormatException e = (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSMQ0141", new object[] { inserts }, null, null);
                    if (tc.DebugEnabled) Tr.Exception(tc, e);
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject(value)");
            }
        }


        /// <summary>
        /// Method WriteShort
        /// 
        /// Convert argument into two bytes and write to the stream as 2 bytes
        /// arranged in reverse order.   So writing 0x0A0B as a short will end
        /// up in the strem as 0x0B, 0x0A.
        /// </summary>
        /// <param name="value">Short to store in the ouput stream</param>
        public void WriteShort(short value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort(value)");
            try
            {
                CheckBodyWriteable("WriteShort");
                this.writer_.Write(value);
                RecordInteger(2, writer_.BaseStream.Position - 2);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort(value)");
            }
        }

        /// <summary>
        /// Method WriteUTF
        /// 
        /// Converts the argument to UTF-8 encoded String and writes the String to the stream
        /// </summary>
        /// <param name="value">String in UTF-8 format to write to the stream</param>
        public void WriteUTF(string value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteUTF(value)");

            try
            {
                CheckBodyWriteable("WriteUTF");
                // The bytes this writes are whatever the DataWriter produces for a string. They
                // are not recorded for re-encoding.
                writer_.Write(value);
                cachedBytesToString_ = null;
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteUTF(value)");
            }

        }
    }
}
