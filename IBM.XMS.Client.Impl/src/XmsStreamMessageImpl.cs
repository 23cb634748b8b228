namespace IBM.XMS.Client.Impl
{
  using System;
  using System.Collections;
  using System.Text;
  using System.Xml;
  using IBM.XMS;
  using IBM.XMS.Util;
  using IBM.XMS.Provider;

  /// <summary>
  /// Defines the actual memory model for a Stream message.
  /// This is an internal class and should not be used outside the XMS .NET package.
  /// </summary>
  internal class XmsStreamMessageImpl : XmsMessageImpl, IStreamMessage
  {
    private static readonly TraceComponent tc = Tr.Register(
      typeof(XmsStreamMessageImpl),
      "XmsClientImpl",
      "IBM.XMS.NLS.CWSMQMessages");

    // Used in ToString to restrict loop to go beyond 32 elements.
    private const int MAX_ELEMENTS_IN_TO_STRING = 32;

    // Used in constructing the textMessage body.
    private const string STREAM_BODY_START = "<stream>";
    private const string STREAM_BODY_END = "</stream>";
    private const string STREAM_ELT_NAME = "elt";

    // Each specific provider will have its own implementation of ProviderStreamMessage.
    private ProviderStreamMessage providerStreamMessage_;

    /// <summary>
    /// Flag to indicate if we read some bytes for a read operation. For ReadBytes(),
    /// user has to call this method multiple times so kludge is required such that
    /// we read same bytes array from the provider..
    /// </summary>
    private bool partReadBytesElement_ = false;

    /// <summary>
    /// Accumulates the user provided values to write to bytesMessage.
    /// </summary>
    private System.Text.StringBuilder dataWritten_;

    /// <summary>
    /// BytesMessage Body is written with this string.
    /// </summary>
    private String streamBody_;

    /// <summary>
    /// Stream Message field values are read using xmlTextReader.
    /// </summary>
    private System.Xml.XmlTextReader tr_;

    /// <summary>
    /// Data if the current field.
    /// </summary>
    private object currentField_ = null;

    /// <summary>
    /// Flag to indicate if the current field needs to be read again.
    /// If so GetNextField() returns the same field otherwise it reads
    /// the next field from the provider stream message.
    /// </summary>
    private bool retrying_ = false;

    /// <summary>
    /// For ReadBytes(), users might call this method multiple times
    /// providing less buffer byte array as parameter and it requires us to
    /// read same bytes array from the provider, but increment temp counter.
    /// This is temp counter.
    /// </summary>
    private int readPos_ = 0;

    /// <summary>
    /// byte[] as a body element is read from XML and stored in this variable temporarily.
    /// In order to return multiple times a portion of whole byte array, not whole of it,
    /// this buffer is kept and readPos_ count is incremented. bytesRead == null indicates
    /// that we need to call ReadObject on provider message, this happens when read position
    /// is at the end of bytesRead buffer. Similarly, read position is reset when this gets
    /// called with user provided buffer requestedLength exactly the same size as this buffer.
    /// </summary>
    private byte[] bytesRead;

    /// <summary>
    /// Public constructor to create XmsStreamMessage object. This is an internal
    /// constructor. User application should use XMS factory method to create
    /// this object.
    /// </summary>
    public XmsStreamMessageImpl(XmsSessionImpl session) : base(session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(session)");
      ClearBody();
      messageType_ = MESSAGETYPE_STREAM;
      if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(session)");
    }

    /// <summary>
    /// Public constructor to create XmsStreamMessage object. This is an internal
    /// constructor. User application should use XMS factory method to create
    /// this object.
    /// </summary>
    public XmsStreamMessageImpl(String connectionType) : base(connectionType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(connectionType)");
      ClearBody();
      messageType_ = MESSAGETYPE_STREAM;
      if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(connectionType)");
    }

    /// <summary>
    /// Internal constructor to create an XmsStreamMessage for given provider message.
    /// </summary>
    /// <param name="newMsg">The provider message.</param>
    /// <param name="newSess">The XmsSession. Can be null.</param>
    /// <param name="connectionTypeName">The XMS connection type name e.g. MQConnection</param>
    internal XmsStreamMessageImpl(ProviderStreamMessage newMsg,
      XmsSessionImpl newSess, String connectionTypeName) :
        base(newMsg, newSess, connectionTypeName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
      providerStreamMessage_ = newMsg;
      messageType_ = MESSAGETYPE_STREAM;

      try
      {
        // The provider message is rewound first so that reading a received message starts at its
        // first element. retrying_ is cleared so the first Read fetches a fresh element instead of
        // a cached one.
        providerStreamMessage_.Reset(); // Call the reset before setting the readonly field.
        retrying_ = false;
        // A received message is readable only, so any Write call fails at CheckBodyWriteable.
        SetBodyReadyOnly();
      }
      catch (XMSException ex)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, ex);
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
      }
    }

    /// <summary>
    /// Internal constructor to create an XmsStreamMessage from another streamMessage object.
    /// This is called from XMSUtil class. XMSUtil _will_ convert XMS Message objects received from other JMS app
    /// into XMS native object's.
    /// ie.
    /// IMessage foreignMessage = receivedMessageFromOtherXMSApp ;
    /// IStreamMessage xmsMessage = XMSUtil.ToXMSMessage(foreignMessage);
    /// </summary>
    /// <param name="session">Active and writeable session object.</param>
    /// <param name="streamMessage">Foreign streamMessage to clone from.</param>
    internal XmsStreamMessageImpl(XmsSessionImpl session, IStreamMessage streamMessage) : base(session, streamMessage)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(session,streamMessage)");
      messageType_ = MESSAGETYPE_STREAM;

      try
      {
        object fieldValue;

        // The loop ends only when the foreign message throws an XMSException, normally at the end
        // of its stream. Any XMSException, including a conversion failure, ends the copy quietly,
        // and the elements after it are not copied. Reading starts at the foreign message's
        // current position, which is not reset here.
        while (true)
        {
          fieldValue = streamMessage.ReadObject();
          // Each element goes through WriteObject, so the same type check applies to foreign
          // values. A type it rejects raises MessageFormatException and ends the copy.
          WriteObject(fieldValue);
        }
      }
      catch (XMSException) { }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(session,streamMessage)");
      }
    }

    /// <summary>
    /// Public function that allows user to read Boolean value from the message stream.
    /// </summary>
    /// <returns>Boolean value. Default is "false".</returns>
    public virtual bool ReadBoolean()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadBoolean()");
      bool val = false;

      try
      {
        // current field address is cached.. if needs to be read multiple time.. that will happen.
        // Incase of ReadBytes() method.. which reads only portion byte array in each call if user
        // provided array length is less than the the actual stream.
        object currField = GetNextField("ReadBoolean");
        // parse the field for expected type.
        val = ParseBoolean(currField, "");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadBoolean(): Return value = " + val);
        // Reached only if ParseBoolean succeeded. After a conversion error the same element is
        // kept for the next read.
        retrying_ = false;
      }
      catch (XMSException mxe)
      {
        // no need to catch. just instrument and throw to user.
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadBoolean(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
      }
      catch (Exception ex)
      {
        // no need to catch. just instrument and throw to user.
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadBoolean(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadBoolean()");
      }
      return val;  // Need this since Java and IL's "throw" are differents.
    }

    /// <summary>
    /// Public function that allows user to read Byte value from the message stream.
    /// </summary>
    /// <returns>Byte value. Default is "0".</returns>
    public virtual byte ReadByte()
    {
      byte val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadByte()");
      try
      {
        object currField = GetNextField("ReadByte");
        val = ParseByte(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadByte(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadByte(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadByte(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
	  }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadByte()");
      }
    }

    /// <summary>
    /// Public function that allows user to read SignedByte value from the message stream.
    /// </summary>
    /// <returns>Byte value. Default is "0".</returns>
    public short ReadSignedByte()
    {
      short val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadSignedByte()");
      try
      {
        object currField = GetNextField("ReadSignedByte");
        val = ParseSignedByte(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadSignedByte(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadSignedByte(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
      }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadSignedByte(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadSignedByte()");
      }
    }

    /// <summary>
    /// Public function that allows user to read a bytearray from the message stream.
    /// </summary>
    /// <param name="value">User provided bytearray to be filled-in.</param>
    /// <returns>Total bytes read from the bytemessage.</returns>
    public virtual int ReadBytes(byte[] value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes()");

      // The null check comes before any field is fetched, so a null buffer leaves the stream
      // position unchanged.
      if (value == null)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): Error: User buffer is null");
        throw (ArgumentNullException)XMSErrUtils.NewException(
          typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0320",
          new object[] {"value", "ReadBytes(Byte[])"}, null, this, tc, null);
      }

      try
      {
        int totalBytesRead = 0;

        // If we have not read a element already.. or _partial_ byte read operation has completed earlier.
        if (false == partReadBytesElement_)
        {
          // The position is reset only when a new element is fetched. Calls that continue a
          // partial read keep it.
          readPos_ = 0;
          // At the end of the stream this throws MessageEOFException, which the catch below passes
          // on to the caller.
          object currField = GetNextField("ReadBytes"); // this throws an exception at the end of stream.
          bytesRead = ParseBytes(currField, ""); // xms1.1 spec says to return -1 when null.
          if (bytesRead == null)
          {
            // A null element returns -1, the same value used for the end of a byte element.
            return -1;
          }
          if (0 == bytesRead.Length)
          {
            // With a zero-length user buffer retrying_ stays true, so the next call gets the same
            // empty element again.
            if (value.Length > 0) retrying_ = false; // Otherwise it will end up infinite loop.
            return 0;
          }
        }

        // The total number of bytes which we can fill in the user buffer.
        int remainingLength = bytesRead.Length - readPos_;
        // The bytes left in the current element versus the caller's buffer. For example, a 10-byte
        // element read with a 4-byte buffer returns 4, then 4, then 2, with readPos_ at 4, 8 and
        // 10.
        if (remainingLength > value.Length) {
          // the user epects lesser byte than what is present in the stream.
          totalBytesRead = value.Length;
        } else {
          // the user expects more or equal number of bytes than what is present in the stream.
		  totalBytesRead = remainingLength;
	    }

        // Flag processing... to invoke next GetNextField.
        if (totalBytesRead == value.Length) {
          // Retry on _next_ invocation of read operations... ie next invocation
          // of ReadBytes
          retrying_ = true;
          // A full buffer means more bytes may remain, so the next call keeps the cached element
          // instead of fetching a new one. If an element ends exactly at a full buffer (4 bytes,
          // 4-byte buffer), the next call finds 0 bytes left, returns -1 and only then moves on to
          // the next element.
          partReadBytesElement_ = true;
	    }
        else {
          // we will attempt to GetNextField in next invocation
          retrying_ = false;
          // A partly filled buffer means the element is used up, so the next call fetches a fresh
          // element.
          partReadBytesElement_ = false;
	    }

        // impose EOB.
        if (totalBytesRead == 0)
        {
          // Since we return -1 as File EOF.
          return -1;
        }

        // Copies from the cached element at readPos_. The element itself is never changed, so
        // later calls can read further from it.
        System.Buffer.BlockCopy(bytesRead, readPos_, value, 0, totalBytesRead);
        // readPos_ never exceeds bytesRead.Length, because totalBytesRead is capped at the bytes
        // remaining.
        readPos_ = readPos_ + totalBytesRead; // after reading readPos_ bytes till now.
         
        return totalBytesRead;

      } // try
      catch (XMSException mxe)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are different.
      }
      catch (Exception ex)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are different.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes()");
      }
    }

    /// <summary>
    /// Public function that allows user to read Short value from the message stream.
    /// </summary>
    /// <returns>Short value. Default is "0".</returns>
    public short ReadShort()
    {
      short val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadShort()");
      try
      {
        object currField = GetNextField("ReadShort");
        val = ParseInt16(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadShort(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadShort(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadShort(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadShort()");
      }
    }

    /// <summary>
    /// Public function that allows user to read Char value from the message stream.
    /// </summary>
    /// <returns>Char value. Default is NULL.</returns>
    public char ReadChar()
    {
      char val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadChar()");
      try
      {
        object currField = GetNextField("ReadChar");
        // currentField_ can be null here when retrying after a failed provider read. That null is
        // reported instead of being passed to ParseChar.
        if (currField == null)
          throw XMSErrUtils.NewException(typeof(NullReferenceException),
            "NULL_CHAR_CWSMQ0147", null, null, this, tc, null);
        val = ParseChar(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadChar(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadChar(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadChar(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
	  }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadChar()");
      }
    }

    /// <summary>
    /// Public function that allows user to read Int value from the message stream.
    /// </summary>
    /// <returns>Int value. Default is "0".</returns>
    public int ReadInt()
    {
      int val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadInt()");
      try
      {
        object currField = GetNextField("ReadInt");
        val = ParseInt32(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadInt(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadInt(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadInt(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt()");
      }
    }

    /// <summary>
    /// Public function that allows user to read Long value from the message stream.
    /// </summary>
    /// <returns>Long value. Default is "0".</returns>
    public long ReadLong()
    {
      long val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadLong()");
      try
      {
        object currField = GetNextField("ReadLong");
        val = ParseInt64(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadLong(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadLong(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadLong(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadLong()");
      }
    }

    /// <summary>
    /// Public function that allows user to read Float value from the message stream.
    /// </summary>
    /// <returns>Float value. Default is "0.0f".</returns>
    public float ReadFloat()
    {
      float val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadFloat()");
      try
      {
        object currField = GetNextField("ReadFloat");
        val = ParseSingle(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadFloat(): Return value = " + val);
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadFloat(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadFloat(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadFloat()");
      }
    }

    /// <summary>
    /// Public function that allows user to read Double value from the message stream.
    /// </summary>
    /// <returns>Double value. Default is "0.0d".</returns>
    public double ReadDouble()
    {
      double val;
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadDouble()");
      try
      {
        object currField = GetNextField("ReadDouble");
        val = ParseDouble(currField, "");
        retrying_ = false;
        if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadDouble(): Return value = " + val);

        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadDouble(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadDouble(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadDouble()");
      }
    }
    
    /// <summary>
    /// Public function that allows user to read String value from the message stream.
    /// </summary>
    /// <returns>String value. Default is "null".</returns>
    public string ReadString()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadString()");

      try
      {
        string val = null;

        object currField = GetNextField("ReadString");

        if (currField != null)
        {
          string concrete = currField as string;
          if (concrete != null)
          {
            val = concrete;
          }
          else if (currField is byte[])
          {
            Exception e = NewBadConvertException(currField, "", "String", tc, "ReadString(): ");
            if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): " + e.ToString());
            throw e;
          }
          else
          {
            // Other values use .NET formatting. For example, the int 5 becomes "5" and true
            // becomes "True".
            val = currField.ToString();
          }
          retrying_ = false;
          if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): Return value = " + val);
          return val;
        }
        else
        {
          // no data in the message.
          if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): Return value is null");
          // ReadString has no catch blocks, so exceptions from GetNextField reach the caller
          // unchanged.
          return null;
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadString()");
      }
    }

    /// <summary>
    /// Public function that allows user to read the next object in the message stream.
    /// </summary>
    /// <returns>The next object in the message stream.</returns>
    public object ReadObject()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadObject()");

      try
      {
        object val = GetNextField("ReadObject");
        retrying_ = false;
        return val;
      }
      catch (XMSException mxe) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadObject(): " + mxe.ToString());
        throw mxe;  // Need this since Java and IL's "throw" are differents.
	  }
      catch (Exception ex)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadObject(): " + ex.ToString());
        throw ex;  // Need this since Java and IL's "throw" are differents.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadObject()");
      }
    }

    /// <summary>
    /// Public function that allows user to write boolean value into the message stream.
    /// </summary>
    /// <param name="x">Boolean value to be written into the message stream.</param>
    public virtual void WriteBoolean(bool x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean(bool x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean(bool x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write byte value into the message stream.
    /// </summary>
    /// <param name="x">Byte value to be written into the message stream.</param>
    public virtual void WriteByte(byte x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(byte x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(byte x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write short value into the message stream.
    /// </summary>
    /// <param name="x">Short value to be written into the message stream.</param>
    public virtual void WriteShort(short x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort(short x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort(short x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write Char value into the message stream.
    /// </summary>
    /// <param name="x">Char value to be written into the message stream.</param>
    public virtual void WriteChar(char x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar(char x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar(char x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write Int value into the message stream.
    /// </summary>
    /// <param name="x">Int value to be written into the message stream.</param>
    public virtual void WriteInt(int x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt(int x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt(int x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write Long value into the message stream.
    /// </summary>
    /// <param name="x">Long value to be written into the message stream.</param>
    public virtual void WriteLong(long x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong(long x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong(long x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write Float value into the message stream.
    /// </summary>
    /// <param name="x">Float value to be written into the message stream.</param>
    public virtual void WriteFloat(float x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat(float x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat(float x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write Double value into the message stream.
    /// </summary>
    /// <param name="x">Double value to be written into the message stream.</param>
    public virtual void WriteDouble(double x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble(double x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble(double x)");
      }
    }
    
    /// <summary>
    /// Public function that allows user to write String value into the message stream.
    /// </summary>
    /// <param name="x">String value to be written into the message stream.</param>
    public virtual void WriteString(string x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteString(String x)");
      try
      {
        WriteObject(x);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteString(String x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write a byte array into the message stream.
    /// </summary>
    /// <param name="x">Byte array value to be written into the message stream.</param>
    public virtual void WriteBytes(byte[] x)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(byte[] x)");
      try
      { 
        if (x == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[]): Params: value is null");
          WriteObject(x);
          return;
        }
        if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[]): Params: value is non-null, length = " + x.Length);

        // The caller's array is copied, so changing it after this call does not change the message
        // body.
        byte[] readOnly = new byte[x.Length];
        System.Array.Copy(x, 0, readOnly, 0, x.Length);
        WriteObject(readOnly);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(byte[] x)");
      }
    }

    /// <summary>
    /// Public function that allows user to write a byte array into the message stream.
    /// The function writes a specifed number of bytes from a specified starting point.
    /// </summary>
    /// <param name="x">Byte array value to be written into the message stream.</param>
    /// <param name="offset">
    /// Offset (in bytes) into array from which the function should begin writing into the buffer.
    /// </param>
    /// <param name="len">Number of bytes to copy from the (source)byte[].</param>
    public virtual void WriteBytes(byte[] x, int offset, int len)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(byte[], int, int)");
      byte[] readOnly = null;

      try
      { 
        if (x == null)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "WriteBytes(byte[], int, int): Params: value is null");
        }
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "WriteBytes(byte[], int, int): Params: value is non-null, length = " + x.Length);

          // A negative len makes this allocation throw OverflowException. An offset or len outside
          // x makes Array.Copy throw. A null x skips both checks and writes a null element.
          readOnly = new byte[len];
          System.Array.Copy(x, offset, readOnly, 0, len);
        }
        WriteObject(readOnly);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(byte[] x,offset,len)");
      }
    }

    /// <summary>
    /// Public function that allows user to write SignedByte value into the message stream.
    /// </summary>
    /// <param name="value">SignedByte value to be written into the message stream.</param>
    public void WriteSignedByte(short value)
    {
      // In the default unchecked context the cast keeps only the low 8 bits. For example, -1 is
      // written as 255 and 300 as 44.
      WriteByte((byte) value);
    }

    /// <summary>
    /// Public function that allows user to write a generic object value into the message stream.
    /// The instance parameter can only be one ofthe following types -
    /// string type, bool, byte, word, int, long, float and double.
    /// </summary>
    /// <param name="value">Object value to be written into the message stream.</param>
    public virtual void WriteObject(object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject()");
      if (value == null)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "WriteObject(): Params: value is null");
      }
      else
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "WriteObject(): Params: value is non-null");
      }
      try
      {
        // Writability is checked before the type, so a read-only message fails the same way
        // whatever value is passed.
        CheckBodyWriteable("WriteObject");

        // Only these types reach the provider. char is accepted even though the summary does not
        // list it. sbyte, ushort, uint, ulong, decimal and arrays other than byte[] raise
        // MessageFormatException.
        if (value == null || value is string || value is char || value is bool
          || value is byte || value is short || value is int || value is long || value is float || value is double
          || value is byte[]
          )
        {
          // User has used proper type. process it.
          providerStreamMessage_.WriteObject(value);
        }
        else
        {
          // user has used some other type which is _not_ supported. Throw an MessageFormatException.
          throw XMSErrUtils.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSMQ0141", new object[] {value.GetType().FullName}, null, this, tc, null);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject(value)");
      }
    }

    /// <summary>
    /// Resets the message to its initial state.
    /// </summary>
    public virtual void Reset()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");
      try
      {
        // All partial ReadBytes state is cleared, so a read that was stopped part way through an
        // element does not resume after the rewind.
        retrying_ = false;
        partReadBytesElement_ = false;
        readPos_ = 0;
        bytesRead = null;

        // Reset provider message as well.
        providerStreamMessage_.Reset();
        SetBodyReadyOnly();
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
      }
    }

    /// <summary>
    /// Creates and returns a new ProviderStreamMessage.
    /// </summary>
    /// <param name="session"></param>
    /// <returns>ProviderStreamMessage</returns>
    protected override ProviderMessage CreateProviderMessage(
      XmsSessionImpl session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderMessage(session)");
      // Create a new provider message object.
      if (session != null)
      {
        // The stored provider message backs every read and write, so it must be set before the
        // body is used.
        providerStreamMessage_ = 
          providerMessageFactory_.CreateStreamMessage(
            session.ProviderSession);
      }
      else
      {
        // Without a session the factory is given null instead of a provider session.
        providerStreamMessage_ =
          providerMessageFactory_.CreateStreamMessage(null);
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderMessage(session)");
      return providerStreamMessage_;
    }

    /// <summary>
    /// Gets hash code for this object.
    /// </summary>
    /// <returns>Hash code for this object.</returns>
    public override int GetHashCode()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetHashCode()");

      if (null == providerStreamMessage_)
      {
        return 0;
      }

      // Two wrappers around the same provider message produce the same hash code.
      int hash = providerStreamMessage_.GetHashCode();
      if (tc.EntryEnabled) Tr.Exit(tc, "GetHashCode()");
      return hash;
    }

    /// <summary>
    /// Gets the next element in the stream. 
    /// Checks whether the message body is readable first.
    /// </summary>
    /// <param name="callingMethodName">The calling method</param>
    /// <returns>The next element in the stream</returns>
    public virtual object GetNextField(string callingMethodName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetNextField(callingMethodName)");
      try
      {
        // Check if this field is readable first.
        CheckBodyReadable(callingMethodName);

        // Check the retry condition..
        if (retrying_) return currentField_;

        // currentField_ is cleared and retrying_ is set before the provider read. If ReadObject
        // throws, the next read call gets null back rather than the element read before.
        currentField_ = null;
        // Set to retry first 
        retrying_ = true;
        // retrying_ is already true at this point, so a caller whose parse throws leaves this
        // element pending. The next Read call gets the same value and can try another type. Each
        // Read method clears retrying_ only after its parse succeeds.
        currentField_ = providerStreamMessage_.ReadObject();
        if (currentField_ == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "GetNextField() : It seems like message end. Last read elementName " +
            "is null");
          // A null from the provider counts as the end of the stream. A null handed to WriteObject
          // is therefore not read back as a value through this path.
          throw XMSErrUtils.NewException(typeof(MessageEOFException),
            "GetNextField()", null, null, this, tc, null);
        }
        return currentField_;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetNextField(callingMethodName)");
      }
    }

    /// <summary>
    /// Outputs the contents of the message as a string.
    /// </summary>
    /// <returns>The contents of the message</returns>
    public override string ToString()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");

      string superString = base.ToString();

      // Include the provider stream as well. We want to keep this limited to 32 elements.
      System.Text.StringBuilder providerElements = new System.Text.StringBuilder("\n");

      try
      {
        // StreamData may throw an XMSException. The catch below then leaves the body out and still
        // returns the header text.
        ArrayList am = providerStreamMessage_.StreamData;
        if (am != null)
        {
          // Output is capped at MAX_ELEMENTS_IN_TO_STRING entries. With 40 elements, the first 32
          // are listed and then "...".
          int listTotElements = am.Count;
          // Don't create infinite loop.
          int currLoopLimit =
            (listTotElements > MAX_ELEMENTS_IN_TO_STRING) ?
               MAX_ELEMENTS_IN_TO_STRING : listTotElements;

          for (int i = 0; i < currLoopLimit; i++)
          {
            object element = am[i];
            // A null element is shown as "<null>" so that it shows up as an entry of its own.
            if (element == null)
              element = "<null>";
            providerElements.Append(element);
            providerElements.Append("\n");
          }

          if (listTotElements > MAX_ELEMENTS_IN_TO_STRING)
          {
            // write an ellipsis to indicate that.
            providerElements.Append("...\n");
          }
        }
      }
      catch (XMSException)
      {
        // ignore. You will not be able to print the body.
      }

      superString += providerElements.ToString();
      
      if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
      return superString;
    }
  }
}
