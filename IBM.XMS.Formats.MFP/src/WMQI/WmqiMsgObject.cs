/*
 * Holds a message header as a JMF part and converts it to and from bytes: a 2-byte magic number, a
 * 4-byte length, a quality-of-protection byte, a 2-byte JMF version and an 8-byte schema id,
 * followed by the JMF-encoded fields. Decoding goes from a constructor into Initialize, which
 * checks that prefix and passes the rest to InitializePart; encoding goes through Encode, which
 * writes the prefix with EncodeHeader and then the JMF bytes. Encode, EncodedLength and Copy need
 * theMessage_ set through Message first. The field accessors forward to headerPart_, and the map,
 * list and table helpers convert between JMF lists of entry messages and JsMsgMap, JsMsgList and
 * WmqiMsgTable values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Class that wraps a JMF message
  /// </summary>
  internal class WmqiMsgObject
  {
		/// <summary>
		/// One trace component serves every instance; methods test EntryEnabled or DebugEnabled
		/// before building any trace text.
		/// </summary>
		private static readonly TraceComponent tc =
             Tr.Register(typeof(WmqiMsgObject),
                                 "XmsFormats",
                                 "IBM.XMS.NLS.CWSIFMessages");
		/// <summary>
		/// Bytes in the prefix before the schema id: 2 magic, 4 length, 1 qop and 2 JMF version.
		/// Adding 4 gives the 13-byte minimum that the decoding paths accept.
		/// </summary>
		private readonly static int HEADER_LENGTH = 9;
// These two fields are used by the subclasses, and for that
    // reason, I have used the "protected" attribute.

    protected MessageImpl theMessage_;
    /// <summary>
    /// Sum of the header and payload lengths given to Initialize when decoding; it stays 0 for
    /// messages built from a schema and for copies.
    /// </summary>
    protected int originalLength_;

    /// <summary>
    /// The decoded or newly created JMF header. It is null only when Initialize received neither
    /// bytes nor a schema, and Copy relies on that before it assigns its own part.
    /// </summary>
    private JsMsgPart headerPart_;

    /// <summary>
    /// Size of the fixed prefix that EncodeHeader writes. Because prereq is false, the 8 schema-id
    /// bytes are always added, so the value is 9 + 8 = 17.
    /// </summary>
    private int WMQIHeaderSize
    {
      get
      {
        bool prereq = false;

        int hdrLen = HEADER_LENGTH;

        if ( !prereq )
        {
            hdrLen += 8;
        }

        return hdrLen;

      }
    }
    #region Defined constants

    // Defined constants - WMQI equivalents


    /// Magic number for a WMQI version 1 message
    public const short DEFAULT_WMQI_MAGIC = -13647;

    #endregion

    #region QOP values

    // qop values
    private byte qop_ = 1;

    #endregion

    #region Constructors
    /// <summary>
    /// Builds an empty message of the given schema; a null schema leaves headerPart_ null.
    /// </summary>
    internal WmqiMsgObject(JMFSchema schema)
    {
      Initialize(schema, null,0,0,null, null, 0, 0);
    }

    /// <summary>
    /// Takes a payload schema too, but with no bytes Initialize builds only the empty header from
    /// headerSchema.
    /// </summary>
    internal WmqiMsgObject(JMFSchema headerSchema,
                                JMFSchema payloadSchema)
    {
      Initialize(headerSchema, null, 0, 0, payloadSchema, null, 0, 0);
   }

    /// <summary>
    /// Decodes a header-only buffer. With all-null arguments it gives an object whose headerPart_
    /// is null, which is the form Copy starts from.
    /// </summary>
    internal WmqiMsgObject(JMFSchema schema,
                                byte[] rawMessage,
                                int offset,
                                int length)
      
    {

      Initialize(schema,
                 rawMessage,
                 offset,
                 length,
                 null, null, 0, 0);

    }

    /// <summary>
    /// Splits one buffer into header and payload. At least 13 bytes must lie in the buffer from
    /// offset, and length must not run past the buffer's end.
    /// </summary>
    internal WmqiMsgObject(JMFSchema headerSchema,
                                JMFSchema payloadSchema,
                                byte[] rawMessage,
                                int offset,
                                int length)
      
    {
      if (rawMessage.Length - offset < length ||
          length < HEADER_LENGTH + 4)
      {
        throw new MessageDecodeFailedException("Invalid message buffer (buffer size too small)");
      }

      // Reads the 32-bit value 9 bytes in as the header data length, so the payload starts 13 +
      // that value bytes after offset.
      int headerDataLength = ArrayUtil.ReadInt(rawMessage, offset + HEADER_LENGTH);
      // Negative values are rejected, and the upper bound keeps 13 + headerDataLength from
      // overflowing Int32.
      if (headerDataLength < 0 || headerDataLength > Int32.MaxValue - (HEADER_LENGTH + 4))
      {
        throw new MessageDecodeFailedException("Invalid message buffer (header length out of range)");
      }

      // Example: a headerDataLength of 100 with a length of 150 gives payloadOffset 113, so
      // Initialize sees a 113-byte header at offset and a 37-byte payload at offset + 113.
      int payloadOffset = HEADER_LENGTH + 4 + headerDataLength;
      // may be header and payload in a single buffer
      if (payloadOffset < length)
      {
        Initialize(headerSchema,
                   rawMessage,
                   offset,
                   payloadOffset,
                   payloadSchema,
                   rawMessage,
                   offset + payloadOffset,
                   length - payloadOffset);
      }
      else if (payloadSchema == null)
      {
        // No bytes remain for a payload and none is expected, so the span up to payloadOffset is
        // passed as the header.
        Initialize(headerSchema,
                   rawMessage,
                   offset,
                   payloadOffset,
                   null, null, 0, 0);
      }
      else
	    {
        // A payload schema was given but the buffer ends before any payload bytes, so the failure
        // is recorded through FFDC with the buffer and its bounds before it is thrown.
        MessageDecodeFailedException  ex =   new MessageDecodeFailedException();
		    FFDCFilter.ProcessException(ex,
				               "WmqiMsgObject", 
				               "WmqiMsgObject#1",
				               this,
				               new Object[] {rawMessage, offset, length});
        throw ex;
      }
    }
    
    /// <summary>
    /// Rebuilds a message from a list in the form Encode returns: element 0 holds the header bytes
    /// and an optional element 1 holds the payload. The list must hold at least one byte array.
    /// </summary>
    internal WmqiMsgObject(JMFSchema headerSchema,
                           JMFSchema payloadSchema,
                           IList buffers)
    {
      if (tc.EntryEnabled) Tr.Debug(tc, "ctor() : <init> for restore/deserialize enter.");

      byte[] headerBytes = (byte[])buffers[0];
      if (buffers.Count > 1)
      {
        byte[] payloadBytes = (byte[])buffers[1];
        Initialize(headerSchema, headerBytes, 0, headerBytes.Length, payloadSchema, payloadBytes, 0, payloadBytes.Length);
      }
      else
      {
        Initialize(headerSchema, headerBytes, 0, headerBytes.Length, null, null, 0, 0);
      }

      if (tc.EntryEnabled) Tr.Debug(tc, "ctor() : <init> for restore/deserialize exit.");
    }
    #endregion
    
    #region Initialize methods
    /// <summary>
    /// All constructors go through here. With raw header bytes it checks the prefix and decodes the
    /// JMF header; with only a schema it creates an empty JMF message; with neither, headerPart_
    /// stays null. The payload arguments are traced and counted in originalLength_, but no payload
    /// part is built here.
    /// </summary>
    private void Initialize(JMFSchema headerSchema,
                            byte[] rawHeader, int hdrOffset, int hdrLength, 
                            JMFSchema payloadSchema,
                            byte[] rawPayload, int payOffset, int payLength)
      
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Initialize() ");
      }
      if (tc.DebugEnabled)
      {
        string s = "Params: schema = {0}, rawHeader = {1}, hdrOffset = {2}, hdrLength = {3}";
        object[] os = new object[] { headerSchema, rawHeader, hdrOffset, hdrLength };

        string str = String.Format(s,os);
        Tr.Debug(tc, "Initialize() : " + str);
        Tr.Debug(tc, "Decoding message from byte buffer(s)");
        Tr.Bytes(tc, rawHeader, hdrOffset, hdrLength);
        if (rawPayload != null)
        {
          Tr.Bytes(tc, rawPayload, payOffset, payLength);
        }

      }


      if (rawHeader != null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Initialize() : Decoding message from byte buffer");
        }

        // exception thrown if validation fails

        originalLength_ = hdrLength + payLength;
        // The buffer must hold hdrLength bytes from hdrOffset. The 13-byte floor here is raised to
        // 17 in practice by the length check that follows.
        if (rawHeader.Length - hdrOffset < hdrLength ||
            hdrLength < HEADER_LENGTH + 4)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Initialize() : Message buffer size too small: " + rawHeader.Length);
          }
          throw new MessageDecodeFailedException("Invalid message buffer (buffer size too small)");
        }

        int headerStart = hdrOffset;
        // The two magic bytes are read and discarded.
        ArrayUtil.ReadShort(rawHeader, hdrOffset);
        hdrOffset += 2;
        // The stored length counts every byte after the length field, which is what EncodeHeader
        // writes as msgLen - 6. It must cover at least qop, version and schema id (11 bytes) and
        // must not exceed the bytes left after the 6 already read.
        int headerLength = ArrayUtil.ReadInt(rawHeader, hdrOffset);
        hdrOffset += 4;
        // the length covers the qop byte, the JMF version and the schema id
        if (headerLength < 1 + 2 + 8 ||
            headerLength > hdrLength - (hdrOffset - headerStart))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Initialize() : Header length out of range: " + headerLength);
          }
          throw new MessageDecodeFailedException("Invalid message buffer (header length out of range)");
        }
        // Turns the relative length into the index one past the header's end, so the JMF part
        // length is headerLength - hdrOffset once the fixed fields are read. Example: hdrOffset 0,
        // hdrLength 50 and a stored 44 pass the check (44 <= 50 - 6), give an end of 50, and leave
        // 50 - 17 = 33 bytes for the JMF part.
        headerLength += hdrOffset;

        // The decoded qop replaces the default of 1 and is what the next EncodeHeader writes.
        qop_ = rawHeader[hdrOffset++];

        short jmfVer = ArrayUtil.ReadShort(rawHeader, hdrOffset);
        hdrOffset += 2;

        // The schema id the bytes were encoded with; InitializePart uses it to look up a schema
        // when headerSchema is null.
        long encId = ArrayUtil.ReadLong(rawHeader, hdrOffset);
        hdrOffset += 8;

        headerPart_ = new JsMsgPart(InitializePart(headerSchema, jmfVer, encId, 
                                                 rawHeader, hdrOffset, 
                              headerLength - hdrOffset));

      }
      else if (headerSchema != null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Creating new empty header message: Schema=" + DebugSchema(headerSchema));
        }
        // If nothing specified default to JMF!
        headerPart_ = new JsMsgPart(JMFRegistryFactory.Instance.NewMessage(headerSchema));

      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "Initialize() ");
      }

    }

    
    
    /// <summary>
    /// Decodes one JMF part. A null schema is looked up in the registry by encId, and if no entry
    /// exists decoding stops with MessageDecodeFailedException; otherwise the given schema and
    /// encId are both passed to Decode.
    /// </summary>
    private JMFNativePart InitializePart(JMFSchema schema,
                                        short jmfVer,
                                        long encId,
                                        byte[] rawMessage,
                                        int offset,
                                        int length)
      
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "InitializePart() ");
      }

      JMFNativePart jmfPart = null;
      try
      {
        if (schema == null)
        {
          schema = JMFRegistryFactory.Instance.Retrieve(encId);
          if (schema == null)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Unable to retrieve message schema " + DebugId(encId));
            }

            throw new MessageDecodeFailedException("No schema registered for schema id " + encId);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Decoding: JMF version=" + jmfVer + " encoding schema=" + encId + " access schema=" + DebugId(schema.ID));
        }

        jmfPart = JMFRegistryFactory.Instance.Decode(schema, jmfVer, encId,
                                                   rawMessage, offset, length);

      }
      catch (JMFException jmfe)
      {
        // A JMF decode error is recorded through FFDC with the buffer and its bounds, then
        // rethrown wrapped in MessageDecodeFailedException.
        FFDCFilter.ProcessException(jmfe,
				             "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.InitializePart", 
				             "XMS_MFP_50",
				             this,
				             new Object[] {MfpConstants.DM_BUFFER,
                     rawMessage,
                     offset,
                     length,
				             "decode failed"});

        throw new MessageDecodeFailedException(jmfe);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "InitializePart() ");
      }

      return jmfPart;
    }

    #endregion
    #region Encoding
    // this should only be set at compose time (or for default message and it's header
    // we need this for encoding
   
    // package access

    // This was package access
    internal MessageImpl Message
    {
      // Must be set before Encode, EncodedLength or Copy, because each of them calls
      // UpdateDataFields on it first.
      set
      {
        theMessage_ = value;
      }
    }

// Xms implementation
 internal IList Encode( object connection)
    {
      // Writes the 17-byte prefix and the JMF header into one new array and returns a one-element
      // list, which the buffer-list constructor can read back.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Encode");
      }

      // Locking on this stops Encode and EncodedLength, which also locks this, from updating and
      // sizing the same object at the same time.
      lock (this)
      {

        // A null connection is accepted; any other value must be an ICommsConnection.
        if (( connection != null ) && !(connection is ICommsConnection))
        {
          throw new MessageDecodeFailedException("Incorrect connection object: " + connection.GetType());
        }
      
        IList buffers = null;
        int totalLength = 0;

        try
        {
          // encode the entire message.
          theMessage_.UpdateDataFields();
                    
          // The array is sized as the DMF-encoded length plus the 17-byte prefix. For example, 40
          // JMF bytes give a 57-byte array, whose length field EncodeHeader sets to 51.
          int headerBufferLength = ((JMFMessage)headerPart_.jmfPart_).DMFEncodedLength;

          byte[] headerBytes = new byte[WMQIHeaderSize+headerBufferLength];
          int hdrOffset;
          // EncodeHeader returns the prefix size, 17, which is where the JMF bytes start.
          hdrOffset = EncodeHeader(headerBytes, 0, headerBytes.Length);
          JMFMessage headerMsg = (JMFMessage)headerPart_.jmfPart_;
          headerMsg.ToDMFByteArray(headerBytes, 
                                         hdrOffset, 
                                         headerBufferLength);
          buffers = new System.Collections.ArrayList(1);
          buffers.Add(headerBytes);


        }
        catch (MessageEncodeFailedException jmfe)
        {
          // Encode failures are recorded and rethrown unchanged, while any other exception is
          // recorded and wrapped, so failures in this block reach callers as
          // MessageEncodeFailedException.
          FFDCFilter.ProcessException(jmfe,
                                      "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.Encode", 
                                      "XMS_MFP_46",
                                      this,
                                      new Object[] {theMessage_});

          throw jmfe;
        }
        catch (Exception je)
        {
          FFDCFilter.ProcessException(je,
                                      "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.Encode", 
                                      "XMS_MFP_47",
                                      this,
                                      new Object[] {theMessage_});

          throw new MessageEncodeFailedException(je);
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Encode() : Encoded a message of length " + totalLength);
          byte[] header = (byte[])buffers[0];
          Tr.Bytes(tc, header, 0, header.Length);

          // If there is a payload then have to manupulate in two stages
          // to account for length
          if(buffers.Count > 1)
          {
            byte[] payload = (byte[])buffers[1];
            Tr.Bytes(tc, payload, 0, payload.Length);
          }
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Encode");
        }

        return buffers;
      }
    }
#endregion

    #region Size methods

    // Set to what you really have in the end, now that all the
    // variable length fields have been encoded
    internal int EncodedLength
    {
      // Returns 17 plus the header part's EncodedLength, after calling UpdateDataFields through
      // theMessage_. JMF errors come out as MessageEncodeFailedException.
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "EncodedLength.get_()");
        }
        int len = 0;

        lock (this)
        {
          len = WMQIHeaderSize;
          try
          {
            theMessage_.UpdateDataFields();
            len += ((JMFMessage)headerPart_.jmfPart_).EncodedLength;
          }
          catch (JMFException e)
          {
            FFDCFilter.ProcessException(e,
				             "IBM.XMS.Formats.MFP.WmqiMsgObject.EncodedLength_get", 
				             "XMS_MFP_48",
				             this);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "EncodedLength.get_(): Failed: " + e);
            }

            throw new MessageEncodeFailedException(e);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "EncodedLength.get_(): Returning : " + len);
        }


        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "EncodedLength.get_()");
        }
        return len;
      }
    }
    #endregion
    #region Header encoding methods

    // Encodes the header fields that precede the JMF encoded header part.
    private int EncodeHeader(byte[] buffer,
                             int offset,
                             int msgLen)
      
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "EncodeHeader");
      }

      // Writes magic, length, qop, JMF version and schema id from offset, and returns the count
      // written, which is always 17.
      int off = offset;
      int headerMinLength = 6; // magic number + length
      
      // encode magic number
      ArrayUtil.WriteShort(buffer, off, DEFAULT_WMQI_MAGIC);
      off += 2;

      // The length field counts everything after itself: for a 57-byte buffer it stores 51, which
      // Initialize checks against the bytes left after the first 6.
      ArrayUtil.WriteInt(buffer, off, msgLen - headerMinLength);
      off += 4;

      // Encode quality of protection byte
      buffer[off++] = this.qop_;

      // Encode the JMF Version
      ArrayUtil.WriteShort(buffer, off, ((JMFMessage)headerPart_.jmfPart_).JMFEncodingVersion);
      off += 2;

      // Encode the schema
      ArrayUtil.WriteLong(buffer, off, ((JMFMessage)headerPart_.jmfPart_).JMFSchema.ID);
      off += 8;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "EncodeHeader", off - offset);
      }

      return off - offset;
    }


    /// <summary>
    /// Returns a new array holding the header part's schemata, so changes to the returned array
    /// leave the array that Schemata returned untouched.
    /// </summary>
    private JMFSchema[] EncodingSchemas
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "EncodingSchemas.get_()");
        }

        try
        {
          JMFSchema[] schemata = ((JMFMessage)headerPart_.jmfPart_).Schemata;
          
	  int i=schemata.Length;
	  JMFSchema[] ret = new JMFSchema[i];
          Array.Copy(schemata,0,ret,0,schemata.Length);
	  return ret;
        }
        catch (JMFException jmfe)
        {
          FFDCFilter.ProcessException(jmfe,
				             "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.EncodingSchemas_get", 
				             "XMS_MFP_49",
				             this);

          throw new MessageEncodeFailedException(jmfe);
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "EncodingSchemas.get_()");
          }
        }

      }
    }
    #endregion
    #region Copy method

    // Package access
    // Deep copy ie full recursive copy of all parts of the message
    internal WmqiMsgObject Copy()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Copy() ");
      }

      // The result gets a deep copy of the JMF header only: its theMessage_ is not set, and its
      // qop_ and originalLength_ keep the defaults 1 and 0.
      WmqiMsgObject rcvr = null;
      
      try
      {
	  // Runs before the JMF part is copied; the cache clearing that follows acts on this object,
	  // not on the copy.
	  theMessage_.UpdateDataFields();
        theMessage_.ClearPartCaches(); // caches will be stale after copy

        // The all-null arguments select the header-only constructor and leave headerPart_ null
        // until the next statement assigns the copy.
        rcvr = new WmqiMsgObject(null, 
                                 null, 
                                 0, 0);

        // this is a deep copy of headerpart (including any fixed length user
        // data objects)

        rcvr.headerPart_ = new JsMsgPart(((JMFMessage)headerPart_.jmfPart_).Copy());


      }
      catch (MessageDecodeFailedException jmfe)
      {
        FFDCFilter.ProcessException(jmfe,
				             "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.Copy", 
				             "XMS_MFP_45",
				             this);

        throw new MessageCopyFailedException(jmfe);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "Copy() ");
      }
      return rcvr;
    }
    #endregion
#region Length property

    //package access
    internal int OriginalLength
    {
      get
      {
        return originalLength_;
      }
    }
    #endregion
    #region JMF messag accessor methods
    internal JsMsgPart HeaderPart
    {
      get
      {
        return headerPart_;
      }
    }

    // accessor methods to header part
    #region underlying methods

    // package methods

    internal void SetField(int accessor, Object value)
    {
      // This accessor and those below pass the accessor index unchanged to headerPart_, so each
      // needs a non-null headerPart_.
      headerPart_.SetField(accessor, value);
    }


    internal Object GetField(int accessor)
    {
      return headerPart_.GetField(accessor);
    }


    internal void SetIntField(int accessor, int value)
    {
      headerPart_.SetIntField(accessor, value);
    }


    internal int GetIntField(int accessor)
    {
      return headerPart_.GetIntField(accessor);
    }
    
    internal void SetLongField(int accessor, long value)
    {
      headerPart_.SetLongField(accessor, value);
    }


    internal long GetLongField(int accessor)
    {
      return headerPart_.GetLongField(accessor);
    }

    
    internal void SetBooleanField(int accessor, bool value)
    {
      headerPart_.SetBooleanField(accessor, value);
    }


    internal bool GetBooleanField(int accessor)
    {
      return headerPart_.GetBooleanField(accessor);
    }


    internal void SetChoiceField(int accessor, int variant)
    {
      headerPart_.SetChoiceField(accessor, variant);
    }


    internal int GetChoiceField(int accessor)
    {
      return headerPart_.GetChoiceField(accessor);
    }


    internal void SetPart(int accessor, JMFSchema schema)
    {
      headerPart_.SetPart(accessor, schema);
    }


    internal JsMsgPart GetPart(int accessor, JMFSchema schema)
    {
      // A missing sub-part is recorded through FFDC but not thrown, so callers get null and must
      // check for it.
      JsMsgPart sub = headerPart_.GetPart(accessor, schema);
      if (sub == null)
      {
	        FFDCFilter.ProcessException(new MessageDecodeFailedException(),
		             "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.GetPart", 
		             "XMS_MFP_52",
		             this,
		             new Object[] {MfpConstants.DM_MESSAGE,
                 null, theMessage_});


      }

      return sub;
    }

	#endregion Underlying field access
    #endregion JMF message accessor method

    #region Non JMF message accessor methods
    

    /// <summary>
    /// Turns a JMF list of entry messages into a JsMsgMap whose keys and values keep list order.
    /// Each entry's valueAccessor holds a choice variant, and ChoiceToAccessor maps it to the field
    /// that holds the value: variant 2 makes the value come from ChoiceToAccessor(2). A null list
    /// gives an empty map.
    /// </summary>
    internal JsMsgMap CreateMsgMapFromTable(IList map, AnySimpleType simpleTypeAccessor, 
                                    int nameAccessor, int valueAccessor)
    {
      IList k = new ArrayList();
      IList v = new ArrayList();
      
      int mapLength = (map==null ? 0 : map.Count);
      for (int i=0; i<mapLength; i++)
      {
        JMFMessage mapEntry = (JMFMessage)map[i];
        object name = mapEntry.GetValue(nameAccessor);
        int variant = (int)mapEntry.GetValue(valueAccessor);
        object value = mapEntry.GetValue(simpleTypeAccessor.ChoiceToAccessor(variant));

        k.Add(name);
        v.Add(value);
      }

      return new JsMsgMap(k, v);
    }

    /// <summary>
    /// Works like the overload above, but reads each value straight from valueAccessor with no
    /// choice variant.
    /// </summary>
    internal JsMsgMap CreateMsgMapFromTable(IList map, 
                                                 int nameAccessor, int valueAccessor)
    {
      IList k = new ArrayList();
      IList v = new ArrayList();

      int mapLength = (map==null ? 0 : map.Count);
      for (int i=0; i<mapLength; i++)
      {
        JMFMessage mapEntry = (JMFMessage)map[i];
        Object name = mapEntry.GetValue(nameAccessor);
        Object value = mapEntry.GetValue(valueAccessor);
        k.Add(name);
        v.Add(value);
      }

      return new JsMsgMap(k, v);
    }

    /// <summary>
    /// Writes a JsMsgMap into the list at accessor. The list is first set to one MISSING
    /// placeholder per key and then read back, and the casts require every read-back element to be
    /// a JMFMessage entry. map must not be null.
    /// </summary>
    internal void SetSimpleTypeMapField(JsMsgMap map, AnySimpleType simpleTypeAccessor,
                                      int accessor, int nameAccessor)
    {
      #region Create an empty JMF list with the same size as the map - also set to MISSING all values
      ArrayList missinglist = new ArrayList();
      for (int i=0; i<map.Count; i++)
      {
        missinglist.Add(JMFList_Fields.MISSING);
      }
      SetField(accessor, missinglist);
      #endregion


      IList msgList = (IList)GetField(accessor);
      int index = 0;
      // Entries are filled in the order that map.Keys enumerates.
      foreach(string key in map.Keys)
      {
        JMFMessage entry = (JMFMessage)msgList[index++];
        object value = map[key];
        entry.SetValue(nameAccessor, key);
        // A WmqiNullObject carries a declared type: its ClassType picks the field and null is
        // stored there, so a typed null keeps its type.
        if (value is WmqiNullObject)
        {
          entry.SetValue(simpleTypeAccessor.GetAccessor(((WmqiNullObject)value).ClassType), null);
        }
        else
        {
          // For any other value, GetAccessor chooses the field from the value itself.
          entry.SetValue(simpleTypeAccessor.GetAccessor(value), value);
        }
      }

    }

    /// <summary>
    /// Untyped form: a null or empty map leaves an empty list at accessor, and each value goes
    /// straight into valueAccessor.
    /// </summary>
    internal void SetMapField(JsMsgMap map, int accessor, int nameAccessor, int valueAccessor)
    {
      int mapLength = (map==null ? 0 : map.Count);

      #region Create an empty JMF list with the same size as the map - also set to MISSING all values
      ArrayList missinglist = new ArrayList();
      for (int i=0; i<mapLength; i++)
      {
        missinglist.Add(JMFList_Fields.MISSING);
      }
      SetField(accessor, missinglist);
      #endregion

      IList msgList = (IList)GetField(accessor);
      if(mapLength>0)
      {
        int index = 0;
        foreach(string key in map.Keys)
        {
          object value = map[key];
          JMFMessage entry = (JMFMessage)msgList[index++];
          entry.SetValue(nameAccessor, key);
          entry.SetValue(valueAccessor, value);
        }
      }

    }

    /// <summary>
    /// List counterpart of the typed map reader: each entry's choice variant picks the field that
    /// holds the value, and a null list gives an empty JsMsgList.
    /// </summary>
    internal JsMsgList CreateMsgListFromTable(IList list, AnySimpleType simpleTypeAccessor, 
                                             int valueAccessor)
    {
      IList ret = new ArrayList();
      int listLength = (list==null ? 0 : list.Count);
      for (int i=0; i<listLength; i++)
      {
        JMFMessage listEntry = (JMFMessage)list[i];
        int variant = (int)listEntry.GetValue(valueAccessor);
        object value = listEntry.GetValue(simpleTypeAccessor.ChoiceToAccessor(variant));
        ret.Add(value);
      }

      return new JsMsgList(ret);
    }


    /// <summary>
    /// Follows the same steps as SetSimpleTypeMapField for lists: placeholders first, then each
    /// element goes into the field that GetAccessor(value) picks. msgList must not be null.
    /// </summary>
    internal void SetSimpleTypeListField(JsMsgList msgList, AnySimpleType simpleTypeAccessor, 
                                         int accessor)
    {
      #region Create an empty JMF list with the same size as the msgList - also set to MISSING all values
      ArrayList missinglist = new ArrayList();
      for (int i=0; i<msgList.Count; i++)
      {
        missinglist.Add(JMFList_Fields.MISSING);
      }
      SetField(accessor, missinglist);
      #endregion

      IList list = (IList)GetField(accessor);
      for (int i=0; i<msgList.Count; i++)
      {
        JMFMessage entry = (JMFMessage)list[i];
        object value = msgList[i];
        entry.SetValue(simpleTypeAccessor.GetAccessor(value), value);
      }
    }


    // These should be of the form "GetJsTableField", since a WmqiTable
    // is not a native WMQI class
    internal WmqiMsgTable GetTableField(int accessor, params int[] subaccessors)
    {
      // Each element of the field's list becomes one object[] row, with column j read from
      // subaccessors[j]; for example, subaccessors (5, 7) over 3 entries give 3 rows of 2. A null
      // field value fails at listOfPart.Count.
      IList listOfPart = (IList)GetField(accessor);

      ArrayList rows = new ArrayList();
      int len = subaccessors.Length;
      for (int i=0; i<listOfPart.Count; i++)
      {
        JMFMessage msgPart = (JMFMessage)listOfPart[i];
        object[] row = new object[len];
        for (int j=0; j<len; j++)
        {
          row[j] = msgPart.GetValue(subaccessors[j]);
        }
        rows.Add(row);
      }

      // The column count passed on is subaccessors.Length, which WmqiMsgTable then requires of
      // every row added later.
      return new WmqiMsgTable(rows, len);
    }


    internal void SetTableField(IWmqiTable msgTable, int accessor, params int[] subaccessors)
    {
      // A null table clears the field instead of writing an empty list.
      if (msgTable==null)
      {
        SetField(accessor, null);
      }
      else
      {
        #region Create an empty JMF list with the same size as the msgTable - also set to MISSING all values
        ArrayList missinglist = new ArrayList();
        for (int i=0; i<msgTable.Count; i++)
        {
          missinglist.Add(JMFList_Fields.MISSING);
        }
        SetField(accessor, missinglist);
        #endregion

        IList table = (IList)GetField(accessor);
        for (int i=0; i<msgTable.Count; i++)
        {
          JMFMessage row = (JMFMessage)table[i];
          for (int j=0; j<subaccessors.Length; j++)
          {
            // Cell (i, j) goes to subaccessors[j] of row i, so msgTable is read for columns 0 to
            // subaccessors.Length - 1.
            object value = msgTable[i, j];
            row.SetValue(subaccessors[j], value);
          }
        }
      }

    }
    #endregion Non JMF message accessor method

    
    // package methods

#region Qop accessors
    public byte Qop
    {
      // Defaults to 1, is replaced by the value read in Initialize, and is the byte EncodeHeader
      // writes.
      get
      {
        return qop_;
      }

      set
      {
        qop_ = value;
      }

    }
    #endregion

    #region debug methods

    /// <summary>
    /// Trace helper that formats the header part with JSFormatter; DebugMsgPart does the same for
    /// any given part.
    /// </summary>
    private string DebugMsg()
    {

      // work out what schema to use to format the string
      StringBuilder buffer = new StringBuilder( Formats.JMF.Tools.JSFormatter.Format((JMFMessage)headerPart_.jmfPart_) );
      return buffer.ToString();
    }
    private string DebugMsgPart(JsMsgPart msgPart)
    {
      // work out what schema to use to format the string

      
      return Formats.JMF.Tools.JSFormatter.Format((JMFMessage)msgPart.jmfPart_);
    }
    /// <summary>
    /// Renders a schema as its name with its hex id in brackets, or as &lt;null&gt;.
    /// </summary>
    private string DebugSchema(JMFSchema schema){
      if (schema != null) {
        return schema.Name + "(" + DebugId(schema.ID) + ")";
      }
      return "<null>";
    }
    /// <summary>
    /// Writes the id as 8 bytes with ArrayUtil.WriteLong and hex-encodes those bytes.
    /// </summary>
    private string DebugId(long id){
      byte[] idb = new byte[8];
      ArrayUtil.WriteLong(idb,0,id);
      StringBuilder debugIdsb = new StringBuilder();
      HexString.BinToHex( idb,0,idb.Length,debugIdsb);
      return debugIdsb.ToString();
    }

#endregion

  }



  #region WmqiMsgTable
  /// <summary>
  /// A JsMsgList whose elements are rows, each an array of numColumns values. The add and insert
  /// members here throw ArgumentException for anything else, and the two-index indexer reads and
  /// writes single cells.
  /// </summary>
  internal class WmqiMsgTable : JsMsgList, IWmqiTable
  {
    private int numColumns;

    internal WmqiMsgTable( IList originalList, int numColumns )
      : base( originalList )
    {
      this.numColumns = numColumns;
    }


    /// <summary>
    /// Casts the stored row to System.Array, so a row of any array type works; a subIndex outside
    /// the row makes Array.GetValue throw.
    /// </summary>
    protected object GetListValue(int index, int subIndex)
    {
        System.Array row = (System.Array)this[index];
        return row.GetValue(subIndex);
    }


    /// <summary>
    /// Changes the cell inside the stored row array, then passes that row to the two-argument
    /// SetListValue for the same index.
    /// </summary>
    protected void SetListValue( int index, int subIndex, object value )
    {
        System.Array row = (System.Array)this[index];
        row.SetValue(value, subIndex);

        SetListValue( index, row );

    }

    #region IJmsTable Members

    /// <summary>
    /// i picks the row and j the column within it.
    /// </summary>
    public new object this[int i, int j]
    {
        get
        {
            return GetListValue(i, j);
        }
        set
        {
            SetListValue(i, j, value);
        }

    }

    #endregion

    /// <summary>
    /// Accepts only arrays of exactly numColumns elements: with 3 columns, new object[3] is added
    /// but new object[2] throws.
    /// </summary>
    protected override int AddValueToList(Object value)
    {
      if (value is System.Array &&
          ((System.Array)value).Length == numColumns)
      {
        return base.AddValueToList(value);
      }
      else
      {
        throw new System.ArgumentException();  // throw sholdnt catch
      }

    }

    /// <summary>
    /// Applies the same row-width rule as AddValueToList before inserting at index.
    /// </summary>
    public override void Insert( int index, object value )
    {
      if (value is System.Array &&
          ((System.Array)value).Length == numColumns)
      {
        base.Insert(index, value);
      }
      else
      {
        throw new System.ArgumentException();  // throw sholdnt catch
      }


    }

    /// <summary>
    /// Checks the params array's length against numColumns, then inserts the array itself as the
    /// row.
    /// </summary>
    public void InsertRow(int index, params object[] values)
    {
        if (values.Length == numColumns)
        {
            base.Insert(index, values);
        }
        else
        {
            throw new System.ArgumentException();  // throw sholdnt catch
        }
    }

    /// <summary>
    /// Applies the same check as InsertRow but appends through base.AddValueToList, and returns
    /// that call's result.
    /// </summary>
    public int AddRow(params object[] values)
    {
        if (values.Length == numColumns)
        {
            return base.AddValueToList(values);
        }
        else
        {
            throw new System.ArgumentException();  // throw sholdnt catch
        }

    }

  }
  #endregion

}
