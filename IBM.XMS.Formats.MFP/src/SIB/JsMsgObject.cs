using System;
using System.Collections;
using System.Security;
using System.Security.Permissions;
using System.Text;

using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// JsMsgObject mediates access between the SIB API layer and the JMF encoded 
    /// form of the message payload. Exceptions thrown by the JMF API cause message encode /decode
    /// failures. JMF structure accessors are made via the JsMessagePart class.
    /// </summary>
    /// <PublishedAPI>
    /// </PublishedAPI>
    internal class JsMsgObject
    {
        // Trace variable
        private static readonly TraceComponent tc = Tr.Register(typeof(JsMsgObject),
                                                               "XmsFormats",
                                                               "IBM.XMS.NLS.CWSIFMessages");
        /// <summary>
        /// Length in bytes of serialised form of the JMF ids prefix.  Which
        /// consists of two shorts and two longs.  2 + 8 + 2 + 8.
        /// </summary>
        private static readonly int IDS_LENGTH = 20;

        #region Fields

        // The header part
        private JsMsgPart headerPart_;
        // The payload part, may be null
        private JsMsgPart payloadPart_;

        // The API message object
        protected MessageImpl theMessage_;

        // The length in bytes of the original byte[] used to create this jmo
        protected int originalLength_;
        #endregion Fields

        // -----------------------------------------------------------------------------------
        // Constructors
        // -----------------------------------------------------------------------------------
        #region Constructors
        #region Public
        /// <summary>
        /// Create a new message with the schema passed by the caller. No encoded payload.
        /// </summary>
        //@PublishedAPI
        internal JsMsgObject(JMFSchema schema) {
            this.Initialize(schema,
                            null,
                            0,
                            0,
                            null,
                            null,
                            0,
                            0,
                            null);
        }// end JsMsgObject

        /// <summary>
        /// Create a new message with the header and payload schemas passed 
        /// by the caller. No encoded payloads will be passed.
        /// </summary>
        //@PublishedAPI
        internal JsMsgObject(JMFSchema headerSchema,
                            JMFSchema payloadSchema) {
            this.Initialize(headerSchema,
                            null,
                            0,
                            0,
                            payloadSchema,
                            null,
                            0,
                            0,
                            null);
        }// end JsMsgObject

        /// <summary>
        /// Create a new message loading its contents from the encoded form passed 
        /// on byte[]. Either the '1333' or '1334' MFP encode/decode methods may have
        /// been used to encode this message
        /// </summary>
        //@PublishedAPI
        internal JsMsgObject(JMFSchema schema,
                             byte[] rawMessage,
                             int offset,
                             int length) {
            this.Initialize(schema,
                            rawMessage,
                            offset,
                            length,
                            null,
                            null,
                            0,
                            0,
                            null);
        }// end JsMsgObject

        /// <summary>
        /// Create a new message loading its contents from the encoded form 
        /// passed on byte[]
        /// </summary>
        //@PublishedAPI
        internal JsMsgObject(JMFSchema headerSchema,
                             JMFSchema payloadSchema,
                             byte[] rawMessage,
                             int offset,
                             int length)
            : this(headerSchema, payloadSchema, rawMessage, offset, length, null) {
        }// end JsMsgObject


        internal JsMsgObject(JMFSchema headerSchema,
            JMFSchema payloadSchema,
            byte[] rawMessage,
            int offset,
            int length, ICommsConnection conn) {

            // We'll only attempt decode if there's data - the encoded form MUST contain
            // the ids prefix (20 bytes - 2 JMF versions and 2 8 byte schema ids) PLUS 4 bytes
            // for the length of the header

            if (rawMessage.Length - offset < length || length < IDS_LENGTH + 4) {
                // The buffer must hold the 20-byte ids prefix plus the 4-byte header length, and
                // offset plus length must fit inside the array. Any shorter input is rejected
                // before any field is read.
                throw new MessageDecodeFailedException("Invalid message buffer (buffer size too small)");
            }

            // The length of the header IDS and length int PLUS the object id's and idspart
            int headerLength = IDS_LENGTH + 4 + ArrayUtil.ReadInt(rawMessage, offset + IDS_LENGTH);

            // Check the length of the byte[] is greater than the header length
            // so we can decide is it a bodied message.
            if (headerLength < length) {
                // Any bytes beyond headerLength are treated as the payload. For a length of 200
                // and a headerLength of 124, the payload starts at offset + 124 and is 76 bytes
                // long. Both parts are sliced from the same array.
                Initialize(headerSchema, rawMessage, offset, headerLength,
                    payloadSchema, rawMessage, offset + headerLength,
                    length - headerLength, conn);
            }
            else {
                // We must have just a header message
                if (payloadSchema == null) {
                    // When length is exactly headerLength, or smaller because the stored header
                    // length is too large, this is treated as a header-only message. Initialize
                    // re-checks hdrLength against the buffer size.
                    Initialize(headerSchema, rawMessage, offset, headerLength, null, null, 0, 0, conn);
                }
                else {
                    // We were passed a body schema but no encoded body of any length, so we cannot create a bodied
                    // message from what was passed in
                    MessageDecodeFailedException mdfe = new MessageDecodeFailedException();
                    // A payload schema with no payload bytes cannot produce a bodied message, so
                    // decoding fails here. The exception is recorded before it is thrown.
                    FFDCFilter.ProcessException(mdfe, "IBM.XMS.Formats.MFP.Impl.JsMsgObject.JsMsgObject", "XMS_MFP_55",
                                                this, rawMessage, offset, length);
                    throw mdfe;
                }
            }

        }

        /// <summary>
        /// Restores a message from the list that Encode produces. Element 0 is the header buffer
        /// with its ids prefix, and the optional element 1 is the payload buffer. No connection is
        /// passed, so schemas are never fetched on this path.
        /// </summary>
        internal JsMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema, IList buffers) {
            if (tc.EntryEnabled) Tr.Debug(tc, "ctor() : <init> for restore/deserialize enter.");

            // JMO will be created from serialized bytes
            byte[] header = (byte[])buffers[0];

            if (buffers.Count > 1) {
                byte[] payload = (byte[])buffers[1];
                // Every buffer is used whole, from 0 to its Length. Any extra elements beyond
                // index 1 are ignored.
                this.Initialize(headerSchema, header, 0, header.Length, payloadSchema, payload, 0, payload.Length, null);
            }
            else {
                this.Initialize(headerSchema, header, 0, header.Length, null, null, 0, 0, null);
            }
            if (tc.EntryEnabled) Tr.Debug(tc, "ctor() : <init> for restore/deserialize exit.");
        }

        #region Non Public support
        /// <summary>
        /// Initialise the message passed from one of the Public Constructors
        /// </summary>
        private void Initialize(JMFSchema headerSchema,
                                byte[] rawHeader,
                                int hdrOffset,
                                int hdrLength,
                                JMFSchema payloadSchema,
                                byte[] rawPayload,
                                int payOffset,
                                int payLength,
                                ICommsConnection conn) {
            // Initialize has three modes. It decodes from rawHeader when one is given. It creates
            // an empty message when only a header schema is given. Otherwise it leaves both parts
            // null.
            if (tc.EntryEnabled) Tr.Entry(tc, "Initialize() ");

            // Debug..
            if (tc.DebugEnabled) {
                string format = "Params: schema = {0}, rawHeader = {1}, hdrOffset = {2}, hdrLength = {3}";
                Tr.Debug(tc, "Initialize() : " + String.Format(format, headerSchema, rawHeader, hdrOffset, hdrLength));
                Tr.Debug(tc, "Decoding message from byte buffer(s)");
                // Tr.Bytes is called here even when rawHeader is null, as it is in the
                // constructors that build new empty messages.
                Tr.Bytes(tc, rawHeader, hdrOffset, hdrLength);
                if (rawPayload != null) {
                    Tr.Bytes(tc, rawPayload, payOffset, payLength);
                }
            }
            // All versions
            if (rawHeader != null) {
                if (tc.DebugEnabled) Tr.Debug(tc, "Initialize() : Decoding message from byte buffer");

                // A sum of the two parts will represent the length of the encoded data
                originalLength_ = hdrLength + payLength;

                // Check the header buffer is at least long enough to contain the JMF Ids
                if (rawHeader.Length - hdrOffset < hdrLength
                    || hdrLength < IDS_LENGTH + 4)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Initialize() : Message buffer size too small: " + rawHeader.Length);
                    throw new MessageDecodeFailedException("Invalid message buffer (buffer size too small)");
                }

                // Header prefix - shorts, longs and ints are BigEnd       
                // Header JMF version
                short hdrJmfVer = ArrayUtil.ReadShort(rawHeader, hdrOffset);
                // The prefix layout is: short header version, long header schema id, short payload
                // version, long payload schema id, int header length. That is 2 + 8 + 2 + 8 + 4 =
                // 24 bytes, all big-endian, and this field order must match EncodeIds and
                // EncodePart.
                hdrOffset += 2;

                // Header schemadef ID
                long hdrSchemaId = ArrayUtil.ReadLong(rawHeader, hdrOffset);
                hdrOffset += 8;

                // Payload JMF version
                short payJmfVer = ArrayUtil.ReadShort(rawHeader, hdrOffset);
                hdrOffset += 2;

                // Payload schemadef ID
                long paySchemaId = ArrayUtil.ReadLong(rawHeader, hdrOffset);
                hdrOffset += 8;

                // Header length 
                int hdrLen = ArrayUtil.ReadInt(rawHeader, hdrOffset);
                // After this read, hdrOffset points at the encoded header body, and hdrLen is its
                // length as stored in the buffer. hdrLen is not checked against hdrLength, so the
                // decode relies on the stored value.
                hdrOffset += 4;


                // All message data is contained within our header buffer
                // Any payload is held on a seperate buffer

                // Attempt to instance the header part (will throw if bad decode occurs)
                headerPart_ = new JsMsgPart(
                                InitializePart(headerSchema,
                                               hdrJmfVer,
                                               hdrSchemaId,
                                               rawHeader,
                                               hdrOffset,
                                               hdrLen,
                                               conn));

                // If the payload is of 0 length then we have no payload part
                if (payLength > 0) {
                    try {
                        // Try to decode 
                        payloadPart_ = new JsMsgPart(
                                        InitializePart(payloadSchema,
                                                       payJmfVer,
                                                       paySchemaId,
                                                       rawPayload,
                                                       payOffset,
                                                       payLength,
                                                       conn));
                    }
                    catch (MessageDecodeFailedException e) {
                        throw e;
                    }
                }
            }// Create a new message object with the schema passed
            else if (headerSchema != null) {
                // When there are no raw bytes, a header schema is needed to build anything. If
                // headerSchema is also null, headerPart_ stays null, and Copy relies on this to
                // make an empty shell.
                if (tc.DebugEnabled) Tr.Debug(tc, "Creating new empty header message: Schema=" + DebugSchema(headerSchema));

                // We should always have a header schema at this point
                headerPart_ = new JsMsgPart(JMFRegistryFactory.Instance.NewMessage(headerSchema));

                // we should only get a payload schema if we have a header schema
                if (payloadSchema != null) {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Creating new empty payload: Schema=" + DebugSchema(payloadSchema));

                    payloadPart_ = new JsMsgPart(JMFRegistryFactory.Instance.NewMessage(payloadSchema));
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Initialize() ");
        }// end Initialize


        /// <summary>
        /// Initialise the message part passed 
        /// </summary>
        /// <exception cref="MessageDecodeFailedException">
        /// Thrown if a checked is raised by the JMF API
        /// </exception>
        private JMFNativePart InitializePart(JMFSchema schema,
                                             short jmfVer,
                                             long encId,
                                             byte[] rawMessage,
                                             int offset,
                                             int length,
                                             ICommsConnection conn) {
            if (tc.EntryEnabled) Tr.Entry(tc, "InitializePart() ");

            JMFNativePart nativePart = null;

            try {
                if (schema == null) {
                    // With no access schema from the caller, the encoding schema id from the wire
                    // is looked up in the local registry. The result may be null if the schema is
                    // unknown.
                    schema = JMFRegistryFactory.Instance.Retrieve(encId);
                }
                if (conn != null) {
                    // Lets see if we need to pull any additional schemata
                    // down ...
                    long[] schemata = JMFRegistryFactory.Instance.CheckSchemata(jmfVer, rawMessage, offset);

                    // if either we didn't recognise the msg object ID
                    // OR required additional schema down stream ....
                    byte[] schemaRequest = null;
                    int wkOffset = 0;

                    if (schema == null) {
                        // we don't recognise this obj id.
                        schemaRequest = new byte[(schemata.Length + 1) * 8];
                        ArrayUtil.WriteLong(schemaRequest, wkOffset, encId);
                        wkOffset += 8;
                    }
                    else if (schemata.Length > 0) {
                        // we do know the obj id, but we need more schema !
                        // for Bodied msgs
                        schemaRequest = new byte[schemata.Length * 8];
                    }

                    for (int schemaIndex = 0; schemaIndex < schemata.Length; schemaIndex++) {
                        ArrayUtil.WriteLong(schemaRequest, wkOffset, schemata[schemaIndex]);
                        wkOffset += 8;
                    }

                    // No request is sent when the schema is known and nothing else is missing.
                    if (schemaRequest != null) {
                        byte[] schemaBytes = null;
                        try {
                            schemaBytes = conn.RequestMFPSchemata(schemaRequest);
                        }
                        catch (SIException e) {
                            FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.InitializePart",
                                                       "XMS_MFP_57",
                                                       MfpConstants.DM_BUFFER, rawMessage, offset, length);
                            // Note to maintainers - intentionally doesn't output the  themessage_ as that cannot  be 
                            // relied on to output a well structured message 
                            throw new MessageDecodeFailedException(e);
                        }
                        if (schemaBytes != null) {
                            // Schemas received here are registered before the retry lookup below.
                            // Without this registration, Retrieve could not find encId.
                            SchemaManager.Instance.ReceiveSchemas(conn, schemaBytes);
                        }
                        if (schema == null) {
                            schema = JMFRegistryFactory.Instance.Retrieve(encId);
                        }
                    }
                }

                // With or without a connection, a schema that is still unknown fails the decode.
                if (schema == null) {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Unable to retrieve message schema " + this.DebugId(encId));
                    throw new MessageDecodeFailedException("No schema registered for schema id " + encId);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "Decoding: JMF version=" + jmfVer + " encoding schema=" + encId + " access schema=" + this.DebugId(schema.ID));

                // The access schema and the encoding schema id can differ, and Decode is given
                // both. The version read from the prefix is passed through unchanged.
                nativePart = JMFRegistryFactory.Instance.Decode(schema,
                                                                jmfVer,
                                                                encId,
                                                                rawMessage,
                                                                offset,
                                                                length);
            }
            catch (JMFException e) {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.InitializePart",
                                           "XMS_MFP_23",
                                           this, MfpConstants.DM_BUFFER, rawMessage, offset, length, "decode failed");
                // JMF errors are wrapped so that every decode problem reaches the caller as
                // MessageDecodeFailedException.
                throw new MessageDecodeFailedException(e);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "InitializePart() ");

            return nativePart;
        }
        #endregion Non Public support
        #endregion Public
        #endregion Constructors

        #region Public properties
        // Set the MessageImpl that owns this JsMsgObject
        internal MessageImpl Message {
            set {
                // Encode, EncodedLength and Copy call theMessage_.UpdateDataFields(), so this must
                // be set before they are used.
                theMessage_ = value;
            }
        }// end Message

        #endregion Public properties

        // -----------------------------------------------------------------------------------
        // Methods
        // -----------------------------------------------------------------------------------
        #region Methods
        /// <summary>
        /// Serialise this java message object into some MFP-JavaSIB-CAM-SDK encoded 
        /// byte arrays
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>
        internal IList Encode(Object connection) {
            if (tc.EntryEnabled) Tr.Entry(tc, "Encode");
            // The lock makes encoding serialise with EncodedLength, which also takes this lock.
            // Field updates, the length calculation and the byte writes then see one consistent
            // state.
            lock (this) {
                ICommsConnection conn = null;
                if (connection != null) {
                    conn = connection as ICommsConnection;
                    // Any non-null connection must be an ICommsConnection. A null connection skips
                    // sending schemas.
                    if (conn == null)
                        throw new MessageDecodeFailedException("Incorrect connection object: " + connection.GetType().ToString());
                }
                // The list of encoded byte[] (the message)
                IList buffers = null;
                int encodedLength = 0;

                // Finalise all setters (including checking all non-optional fields are 
                // set)
                try {
                    // Forces client HEADERS to update from JMS Part       
                    theMessage_.UpdateDataFields();

                    // now we have a connection of at least V1, we can send schemas.
                    if (conn != null) {
                        AbstractSchemaManager sm = AbstractSchemaManager.GetSchemaManager(
                            ConnectionType.WPM);
                        // Schemas are sent before the bytes are produced, so a peer decoding with
                        // InitializePart can find them.
                        sm.SendSchemas(conn,
                            ((JMFMessage)headerPart_.jmfPart_).Schemata);
                        // check for payload
                        if (payloadPart_ != null) {
                            sm.SendSchemas(conn,
                                ((JMFMessage)payloadPart_.jmfPart_).Schemata);
                        }
                    }

                    // prefix           tgt message 24 bytes(see below)
                    // +
                    // X u/encp data    header       var. bytes
                    // 
                    // Client SIItemStream wants a separate buffer for the header
                    byte[] header = new byte[IDS_LENGTH + 4 + ((JMFMessage)headerPart_.jmfPart_).EncodedLength];

                    // Encode the IDSPart and JMF encoding Ids into header part buffer
                    int hdrOffset = this.EncodeIds(header, 0);

                    // Encode the header into the header buffer returning the new offset 
                    this.EncodePart(this.headerPart_, true, header, hdrOffset);

                    // If we have a payload part we encode it into a seperate buffer
                    // to keep the client versions seperate if possible
                    if (payloadPart_ != null) {
                        // The payload is encoded into a seperate buffer
                        byte[] payload = this.EncodePart(payloadPart_);

                        // The buffer list order is fixed: the header is first and the payload is
                        // second. The list-based constructor reads the elements by this position.
                        buffers = new ArrayList(2);
                        buffers.Add(header);
                        buffers.Add(payload);
                    }
                    else  // Just the primary (header) buffer is returned in the list
                    {
                        buffers = new ArrayList(1);
                        buffers.Add(header);
                    }
                }
                catch (MessageEncodeFailedException e) {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.Encode",
                                                "XMS_MFP_15", this, theMessage_);
                    // Encode failures are recorded and rethrown as they are. All other errors are
                    // wrapped in MessageEncodeFailedException below.
                    throw e;
                }
                catch (Exception e) {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.Encode",
                                                "XMS_MFP_16", this, headerPart_.jmfPart_, theMessage_);
                    throw new MessageEncodeFailedException(e);
                }

                // Debug..
                if (tc.DebugEnabled) {
                    // encodedLength is never updated in this method, so this trace always shows 0.
                    Tr.Debug(tc, "Encode() : Encoded a message of length " + encodedLength);
                    byte[] hdrDebug = (byte[])buffers[0];
                    Tr.Bytes(tc, hdrDebug, 0, hdrDebug.Length);
                    if (buffers.Count > 1) {
                        byte[] payDebug = (byte[])buffers[1];
                        Tr.Bytes(tc, payDebug, 0, payDebug.Length);
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "Encode");
                return buffers;
            }
        }

        /// <summary>
        /// Return the length of the serialised form of the Japi Meta Message 
        /// </summary>
        internal int EncodedLength {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "EncodedLength.get_()");
                int encodedLength = 0;
                // The result is IDS_LENGTH + 4 + header length + payload length, the same total as
                // originalLength_ gives after a decode. For a 100-byte header and a 76-byte
                // payload, it is 200.
                lock (this) {
                    // IDS prefix
                    encodedLength = JsMsgObject.IDS_LENGTH;

                    // length of the int representing header length
                    encodedLength += 4;

                    // Encoded length of the two parts
                    try {
                        // Forces client headers to update from JMS Part        
                        theMessage_.UpdateDataFields();

                        // Encoded lengths of the message parts
                        encodedLength += ((JMFMessage)headerPart_.jmfPart_).EncodedLength;

                        if (payloadPart_ != null) {
                            encodedLength += ((JMFMessage)payloadPart_.jmfPart_).EncodedLength;
                        }
                    }
                    catch (JMFException e) {
                        // Errors encountered getting the encoded length
                        FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodedLength_get",
                                                    "XMS_MFP_17",
                                                    this,
                                                    new object[] {
													new object[] { MfpConstants.DM_MESSAGE, headerPart_.jmfPart_, theMessage_ },
													new object[] { MfpConstants.DM_MESSAGE, payloadPart_.jmfPart_, theMessage_ } });
                        if (tc.DebugEnabled) Tr.Debug(tc, "EncodedLength.get_(): Failed: " + e);
                        throw new MessageEncodeFailedException(e);
                    }
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "EncodedLength.get_(): Returning : " + encodedLength);
                if (tc.EntryEnabled) Tr.Exit(tc, "EncodedLength.get_()");
                return encodedLength;
            }
        }

        #region Non Public methods

        /// <summary>
        /// Adds the two ids's for the header part and payload part if present
        /// to the buffer
        ///
        /// Built highest bit to lowest (big endian)
        /// in the following form, for each part:
        /// 
        /// short    jmfVersion
        /// long     encodingSchemaId
        /// 
        /// </summary>
        /// <returns> The number of bytes added to the buffer </returns>
        private int EncodeIds(byte[] buffer,
                              int offset) {
            if (tc.EntryEnabled) Tr.Entry(tc, "EncodeIds");
            int wrkOffset = offset;

            // Encode header part 
            // Encode jmfVersion shorts, longs and ints are BigEnd
            ArrayUtil.WriteShort(buffer, wrkOffset,
                                  ((JMFMessage)headerPart_.jmfPart_).JMFEncodingVersion);

            wrkOffset += 2;

            // Encoding schemaDef ID
            ArrayUtil.WriteLong(buffer, wrkOffset,
                                 headerPart_.jmfPart_.EncodingSchema.ID);

            wrkOffset += 8;

            // The payload ids slot is always written, so the prefix is a fixed 20 bytes. Without a
            // payload, the slot is version 0 and schema id 0.
            if (payloadPart_ != null) {
                // Encode payload part 
                // Encode jmfVersion
                ArrayUtil.WriteShort(buffer, wrkOffset,
                                      ((JMFMessage)payloadPart_.jmfPart_).JMFEncodingVersion);

                wrkOffset += 2;

                // Encoding schemaDef ID
                ArrayUtil.WriteLong(buffer, wrkOffset,
                                     payloadPart_.jmfPart_.EncodingSchema.ID);

                wrkOffset += 8;
            }
            else {
                // Encode payload part 
                // Encode jmfVersion
                ArrayUtil.WriteShort(buffer, wrkOffset, (short)0);
                wrkOffset += 2;

                // Encoding schemaDef ID
                ArrayUtil.WriteLong(buffer, wrkOffset, 0);
                wrkOffset += 8;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "EncodeIds", wrkOffset - offset);
            // The return value is always 20, since both id slots are always written.
            return (wrkOffset - offset);
        }// end EncodeIds

        /// <summary>
        /// Encodes the jmf part passed into the byte[] starting at the offset position passed.
        /// </summary>
        /// <returns> The number of bytes added from the JMF part passed.</returns>
        private int EncodePart(JsMsgPart jsPart,
                               bool header,
                               byte[] buffer,
                               int offset) {
            if (tc.EntryEnabled) Tr.Entry(tc, "EncodePart");

            JMFMessage jmfPart = (JMFMessage)jsPart.jmfPart_;
            int encodedLength = 0;
            int wkOffset = offset;

            try {
                encodedLength = jmfPart.EncodedLength;
                if (header) {
                    // int containing the length of the header.
                    ArrayUtil.WriteInt(buffer, offset, encodedLength);
                    wkOffset += 4;
                }
                jmfPart.ToByteArray(buffer, wkOffset, encodedLength);

            }
            catch (Exception e) {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodePart",
                                            "XMS_MFP_18", this,
                                            new object[] {
											new object[] { MfpConstants.DM_MESSAGE, jmfPart, theMessage_ },
											new object[] { MfpConstants.DM_BUFFER, buffer, offset, encodedLength + 4 }
										});
                throw new MessageEncodeFailedException(e);
            }
            // The returned count includes the 4-byte length int for a header. A 100-byte header
            // reports 104.
            encodedLength += (wkOffset - offset);

            if (tc.EntryEnabled) Tr.Exit(tc, "EncodePart", encodedLength);
            return encodedLength;
        }

        /// <summary>
        /// Encodes the jmf part passed into a new byte[].
        /// </summary>
        private byte[] EncodePart(JsMsgPart jsPart) {
            if (tc.EntryEnabled) Tr.Entry(tc, "EncodePart");
            JMFMessage jmfPart = (JMFMessage)jsPart.jmfPart_;

            byte[] buffer = null;
            int encodedLength = 0;

            try {
                // get encodedLength
                encodedLength = jmfPart.EncodedLength;
                // ToByteArray(length) allocates a buffer of exactly the payload's encoded size.
                // Its Length later serves as the payload length on decode.
                buffer = jmfPart.ToByteArray(encodedLength);
            }
            catch (Exception e) {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodePart",
                                            "XMS_MFP_19", this,
                                            new object[] {
											new object[] { MfpConstants.DM_MESSAGE, jmfPart, theMessage_ },
											new object[] { MfpConstants.DM_BUFFER, buffer, 0, encodedLength }
										});
                throw new MessageEncodeFailedException(e);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "EncodePart", encodedLength);
            return buffer;
        }// end EncodePart

        /// <summary>
        /// Extracts the encoding JMF schemas from our message parts and returns them in
        /// an array
        /// </summary>
        private JMFSchema[] EncodingSchemas {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "EncodingSchemas.get_()");
                try {
                    JMFSchema[] hdrSchemas = ((JMFMessage)headerPart_.jmfPart_).Schemata;

                    JMFSchema[] paySchemas = null;
                    int len = hdrSchemas.Length;

                    if (payloadPart_ != null) {
                        paySchemas = ((JMFMessage)payloadPart_.jmfPart_).Schemata;
                        len += paySchemas.Length;
                    }

                    // Header schemas come first, followed by any payload schemas. Duplicates
                    // between the two parts are kept.
                    JMFSchema[] allSchemas = new JMFSchema[len];
                    Array.Copy(hdrSchemas, 0, allSchemas, 0, hdrSchemas.Length);
                    if (payloadPart_ != null) {
                        Array.Copy(paySchemas, 0, allSchemas, hdrSchemas.Length, paySchemas.Length);
                    }
                    return allSchemas;
                }
                catch (JMFException e) {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodingSchemas_get",
                                                "XMS_MFP_20", this,
                                                new object[] {
													new object[] { MfpConstants.DM_MESSAGE, headerPart_.jmfPart_, theMessage_ },
													new object[] { MfpConstants.DM_MESSAGE, payloadPart_.jmfPart_, theMessage_ }
													});

                    throw new MessageEncodeFailedException(e);
                }
                finally {
                    if (tc.EntryEnabled) Tr.Exit(tc, "EncodingSchemas.get_()");
                }
            }
        }//end EncodingSchemas_get()
        #endregion Non Public methods

        /// <summary>
        /// Make a copy of this JsMssageObject
        /// </summary>
        //@PublishedAPI
        internal JsMsgObject Copy() {
            if (tc.EntryEnabled) Tr.Entry(tc, "Copy() ");
            JsMsgObject jmo = null;
            try {
                // We now need to sort the assertions
                theMessage_.UpdateDataFields();
                // Data fields are flushed and part caches cleared before copying, so the copy
                // reflects the current values rather than stale cached accessors.
                theMessage_.ClearPartCaches();
                // Make a new (empty) jmo
                jmo = new JsMsgObject(null, null, 0, 0);

                // Copy the parts of this one
                jmo.headerPart_ = new JsMsgPart(
                    ((JMFMessage)headerPart_.jmfPart_).Copy());
                // The copy has a payload only when the source has one.
                if (payloadPart_ != null) {
                    jmo.payloadPart_ = new JsMsgPart(
                        ((JMFMessage)payloadPart_.jmfPart_).Copy());
                }
            }
            catch (MessageDecodeFailedException e) {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SIB.JsMsgObject.Copy",
                                            "XMS_MFP_14",
                                            this,
                                            new object[] {
													new object[] { MfpConstants.DM_MESSAGE, headerPart_.jmfPart_, theMessage_ },
													new object[] { MfpConstants.DM_MESSAGE, payloadPart_.jmfPart_, theMessage_ } });
                throw new MessageCopyFailedException(e);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Copy() ");
            return jmo;
        }//end Copy

        /// <summary>
        /// Return the length passed to the constructor 
        /// </summary>
        internal int OriginalLength {
            get {
                return originalLength_;
            }
        }

        /// <summary>
        /// Returns the JsObject that is the header part of the message.
        /// </summary>
        internal JsMsgPart HeaderPart {
            get {
                return headerPart_;
            }
        }

        /// <summary>
        /// Returns the JsObject that is the payload part of the message.
        /// </summary>
        internal JsMsgPart PayloadPart {
            get {
                return payloadPart_;
            }
        }
        #endregion Methods

        #region Accessor methods
        /// <summary>
        /// Set a field (accessor) on the JsMessagePart.
        /// With this method null can be passed to the JMFNative API.
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal void SetField(int accessor,
                               Object value) {
            // The accessors below all act on the header part only. The payload part is reached
            // through PayloadPart.
            headerPart_.SetField(accessor, value);
        }

        /// <summary>
        /// Get a field from the JMS Part
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal object GetField(int accessor) {
            return headerPart_.GetField(accessor);
        }

        /// <summary>
        /// Set an int field (accessor) on the JsMsgPart
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal void SetIntField(int accessor,
                                  int value) {
            headerPart_.SetIntField(accessor, value);
        }// end SetIntField

        /// <summary>
        /// Get an int field from the JMS Part
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal int GetIntField(int accessor) {
            return headerPart_.GetIntField(accessor);
        }// end GetIntField

        /// <summary>
        /// Set an long field (accessor) on the JsMsgPart
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal void SetLongField(int accessor,
                                   long value) {
            headerPart_.SetLongField(accessor, value);
        }// end SetLongField

        /// <summary>
        /// Get a long field from the JMS Part
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal long GetLongField(int accessor) {
            return headerPart_.GetLongField(accessor);
        }// end GetLongField

        /// <summary>
        /// Set a boolean field (accessor) on the JsMsgPart.
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal void SetBooleanField(int accessor,
                                      bool value) {
            headerPart_.SetBooleanField(accessor, value);
        }// end SetBooleanField

        /// <summary>
        /// Get a boolean field from the JMS Part
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal bool GetBooleanField(int accessor) {
            return headerPart_.GetBooleanField(accessor);
        }// end GetBooleanField

        /// <summary>
        /// Set a choice variant
        /// </summary>
        /// <exception cref="JMFException"></exception>
        internal void SetChoiceField(int accessor,
                                    int variant) {
            headerPart_.SetChoiceField(accessor, variant);
        }// end SetChoiceField
		
        /// <summary>
        /// Get a choice field from the JMS Part
        /// </summary>
        /// <exception cref="JMFException"></exception>
        internal int GetChoiceField(int accessor) {
            return headerPart_.GetChoiceField(accessor);
        }// end GetChoiceField

        /// <summary>
        /// Set any part on the JsObject, using the message schema.
        /// The schema passed should describe the part to be added.
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal void SetPart(int accessor,
                              JMFSchema schema) {
            headerPart_.SetPart(accessor, schema);
        }// end SetPart
		
        /// <summary>
        /// Retrieves any part from the JsObject.
        /// Use the message schema to identify the part to be retrieved.
        /// </summary>
        /// <PublishedAPI>
        /// </PublishedAPI>		
        internal JsMsgPart GetPart(int accessor,
                                   JMFSchema schema) {
            JsMsgPart part = headerPart_.GetPart(accessor, schema);
            // A missing part is recorded for diagnosis, but no exception is thrown. The caller
            // still receives null.
            if (part == null) {
                MessageDecodeFailedException mdfe = new MessageDecodeFailedException();
                FFDCFilter.ProcessException(mdfe,
                                             "IBM.XMS.Formats.MFP.SIB.JsMsgObject.GetPart",
                                             "XMS_MFP_38",
                                             this,
                                             MfpConstants.DM_MESSAGE, part, theMessage_);
            }
            return part;
        }// end GetPart
        #endregion Accessor methods

        #region Debug methods
        private string DebugMsg() {
            StringBuilder sb = new StringBuilder(JSFormatter.Format((JMFMessage)headerPart_.jmfPart_));
            if (payloadPart_ != null) {
                sb.Append(JSFormatter.Format((JMFMessage)payloadPart_.jmfPart_));
            }
            return sb.ToString();
        }//end DebugMsg

        private string DebugMsgPart(JsMsgPart msgPart) {
            return JSFormatter.Format((JMFMessage)msgPart.jmfPart_);
        }//end DebugMsgPart()

        private string DebugSchema(JMFSchema schema) {
            if (schema != null) {
                return schema.Name + "(" + this.DebugId(schema.ID) + ")";
            }
            else {
                return "<null>";
            }
        }

        private string DebugId(long id) {
            // The id is formatted as 8 big-endian bytes in hex, matching its layout on the wire.
            byte[] idbuf = new byte[8];
            ArrayUtil.WriteLong(idbuf, 0, id);
            StringBuilder sb = new StringBuilder();
            HexString.BinToHex(idbuf, 0, idbuf.Length, sb);
            return sb.ToString();
        }
        #endregion Debug methods
    }// end class JsMsgObject
}// end namespace IBM.XMS.Formats.MFP.SIB
