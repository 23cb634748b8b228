/*
 * Turns a message received from MQ, given as a message descriptor plus a raw byte buffer, into a
 * provider message object with the right type, fields, properties and body. A caller first calls
 * ImportMQMDMesageBuffer, which clears the previous state and stores the session, destination,
 * descriptor and buffer slice. ExportProviderMessage then builds the message, or returns null if
 * nothing was imported. Building walks the chain of MQ headers at the front of the buffer with one
 * shared read cursor and collects the named folders from any RFH2 header. It then copies
 * descriptor fields into any message fields the folders left unset, and last imports the body from
 * the offset just past the headers.
 */
using System;
using System.Text;


using System.Collections;

using System.Globalization;

using System.IO;

using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Provider;

using IBM.WMQ.Nmqi;
using IBM.WMQ;
using IBM.XMS.Util;
using Type = System.Type;
using EndOfStreamException = System.IO.EndOfStreamException;
using InvalidOperationException = System.InvalidOperationException;
using ArgumentException = System.ArgumentException;
using ArgumentNullException = System.ArgumentNullException;
using OutOfMemoryException = System.OutOfMemoryException;
using IOException = System.IO.IOException;


namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Receive-side marshaller. All per-message data lives in instance fields, so an instance works
    /// on one message at a time, and each import replaces whatever the previous import stored.
    /// </summary>
    public class WmqReceiveMarshal : WmqMarshal
    {
        /// <summary>
        /// Every trace call in this class checks EntryEnabled or DebugEnabled first, so trace
        /// strings and tables are only built when tracing is switched on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqReceiveMarshal), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// GetFormatAsLong packs the eight format bytes big-endian into a ulong. Masking with
        /// MQHEADER_MASK keeps only the first three bytes, so any format beginning with 'MQH', in
        /// either ASCII or EBCDIC, counts as a chained header. For example, the ASCII RFH2 format
        /// packs to MQRFH2_ASCII, and masking it gives MQHEADER_ASCII.
        /// </summary>
        static readonly ulong MQHEADER_ASCII   = 0x4D51480000000000;  /*'MQH' prefix ASCII*/
        static readonly ulong MQHEADER_EBCDIC  = 0xD4D8C80000000000;  /*'MQH' prefix EBCDIC*/
        static readonly ulong MQHEADER_MASK    = 0xFFFFFF0000000000;  /*'MQH?????'*/

        /// <summary>
        /// These need an exact match on all eight bytes, trailing blanks included, to pick the RFH2
        /// header out of the other MQH headers.
        /// </summary>
        static readonly ulong MQRFH2_ASCII     = 0x4D51485246322020;  /*'MQHRF2  ' ASCII*/
        static readonly ulong MQRFH2_EBCDIC    = 0xD4D8C8D9C6F24040;  /*'MQHRF2  ' EBCDIC*/

        /// <summary>
        /// A body format equal to either of these makes the code choose a text message instead of a
        /// bytes message.
        /// </summary>
        static readonly ulong MQSTR_ASCII      = 0x4D51535452202020;  /*'MQSTR   ' ASCII*/
        static readonly ulong MQSTR_EBCDIC     = 0xD4D8E2E3D9404040;  /*'MQSTR   ' EBCDIC*/

        const string DT_ATTR_CHAR  = "char";
        const string DT_ATTR_STRING= "string";
        const string DT_ATTR_BOOL  = "boolean";
        const string DT_ATTR_BYTEARRAY  = "bin.hex";
        const string DT_ATTR_BYTE  = "i1";
        const string DT_ATTR_SHORT = "i2";
        const string DT_ATTR_INT   = "i4";
        const string DT_ATTR_LONG  = "i8";
        const string DT_ATTR_FLOAT = "r4";
        const string DT_ATTR_DOUBLE= "r8";
        const string DT_ATTR_INT_ANY= "int";

        /// <summary>
        /// INT_SIZEOF is the width of each integer field that ReadInt consumes. MQC_FMT_SIZEOF is
        /// the width of a format-name field, both in the descriptor and in each header.
        /// </summary>
        const int INT_SIZEOF = 4;
        const int MQC_FMT_SIZEOF = 8;

        internal const int MQCCSI_INHERIT = -2;


        /// <summary>
        /// Holds the caller's array by reference, because import only assigns it. Only the bytes
        /// from bufferStart up to bufferEnd belong to the message, and a bufferEnd of -1 means "to
        /// the end of the array" (see GetSafeBufferEnd).
        /// </summary>
        internal byte[] rfhBytes;   // message buffer from import, starting at bufferStart
        internal int bufferStart = 0;
        internal int bufferEnd = -1;
        /// <summary>
        /// These three describe whatever follows the header most recently processed. They start
        /// from the descriptor's values and are replaced after each header, so once the header walk
        /// ends they describe the body. AddBodyToProviderMessage uses them for body styles 0 and 2.
        /// </summary>
        internal int ccsidFromLastHeaderBeforeBody = 0;
        internal int encodingFromLastHeaderBeforeBody = 0;
        internal string formatFromLastHeaderBeforeBody = null;

        private System.Collections.ArrayList rfhHeaders = new System.Collections.ArrayList(10);
        /// <summary>
        /// Set when the header walk meets an RFH2 header. UpdateProviderMessageFromMQMD reads it to
        /// decide whether a reply-to address built from the descriptor gets the targetClient query
        /// string.
        /// </summary>
        private bool hasRFH2 = false;
        /// <summary>
        /// Overwritten only when the session defines WMQ_PERSISTENCE_FROM_MD, so otherwise it keeps
        /// its earlier value, which starts as false.
        /// </summary>
        private bool persistenceFromMD = false;
        // do we see the message as if it was sent by a XMS Client
        private bool targetClientMatching = false;
        //To keep track of how far we have read from the buffer.
        private int readCursor = 0;

        #region Constructors
        /// <summary>
        /// The constructor only traces; every field gets its value from its initializer or from a
        /// later import.
        /// </summary>
        public WmqReceiveMarshal()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }
        #endregion

        /*
         *
         * This method constructs the provider message from the headers and RFH2 folders in the buffer
         * and returns the read position after the headers
         *
         */
        private int ConstructProviderMessageFromRFH2(int messageBodyStyle)
        {
            // Walks the chain of headers starting at bufferStart, using descriptor format, CCSID
            // and encoding for the first one. It pulls the folder strings out of each RFH2 header
            // and creates providerMessage of the chosen class, then applies the jms, usr, mqext
            // and mqps folders to it. It returns the absolute offset just past the last header,
            // which is where the body starts.
            if (tc.EntryEnabled) Tr.Entry(tc, "ConstructProviderMessageFromRFH2(int)");

            try
            {
                //Get property value
                if (session != null && session.GetConnection() != null)
                {
                    // The two properties are only read when both the session and its connection
                    // exist. targetClientMatching becomes true only when the connection's
                    // targetClient value is exactly 1.
                    if (session.PropertyExists("WMQ_PERSISTENCE_FROM_MD"))
                        persistenceFromMD = session.GetBooleanProperty("WMQ_PERSISTENCE_FROM_MD");
                    if (session.GetConnection().PropertyExists("targetClient"))
                        targetClientMatching = session.GetConnection().GetIntProperty("targetClient") == 1;
                }
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : persistenceFromMD = " + persistenceFromMD);
                    Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : targetClientMatching = " + targetClientMatching);

                }

                // bufferOffset moves alongside readCursor and is used for folder start positions
                // and for the check that ends the folder loop. The two advance by the same
                // amounts.
                int bufferOffset = 0;

                String foldermcd = null;
                String folderusr = null;
                String folderjms = null;
                String folderMQExt = null;
                String folderProps = null;

                // Despite the names, each ...End variable holds a folder length, not an end
                // offset; it is passed as the count argument to GetString.
                int folderMcdStart = 0;
                int folderMcdEnd = 0;
                int folderUsrStart = 0;
                int folderUsrEnd = 0;
                int folderJmsStart = 0;
                int folderJmsEnd = 0;
                int folderMQExtStart = 0;
                int folderMQExtEnd = 0;
                int folderMqpsStart = 0;
                int folderMqpsEnd = 0;

                hasRFH2 = false;

                bool isMQRFH2HeaderInUTF8 = false;
                bool isJmsFolderPresent = false;
                // This array contains all the headers Format Name (bytes 32-39)
                byte[] fmtArray = new byte[MQC_FMT_SIZEOF];
                // This array contains the headers format name Format Name (bytes 32-39)
                byte[] fmtArrayLocal = new byte[MQC_FMT_SIZEOF];
                // Only set when an RFH2 header's NameValueCCSID is not UTF-8, and only used in the
                // branch that decodes folders with that character set.
                Encoding headerCharset = null;
                int encodingFromMD = mqmd.Encoding;
                int ccsidFromMD = mqmd.CodedCharacterSetId;

                // The descriptor's Format names the first item in the buffer, so the walk starts
                // from it.
                Buffer.BlockCopy(mqmd.Format, 0, fmtArray, 0, mqmd.Format.Length);
                ulong formatAsLong = GetFormatAsLong(null, fmtArray);

                // Start with the format, CCSID and encoding given in the MQMD
                ccsidFromLastHeaderBeforeBody = ccsidFromMD;
                encodingFromLastHeaderBeforeBody = encodingFromMD;
                formatFromLastHeaderBeforeBody = GetFormatAsString(WmqCcsid.GetDotnetEncoding(ccsidFromMD), fmtArray);

                // cumulativeHeaderLength starts at bufferStart, so headerLength plus
                // cumulativeHeaderLength is always the absolute end offset of the current header,
                // whatever offset the data starts at in the array.
                bufferOffset = bufferStart;
                readCursor = bufferStart;
                int cumulativeHeaderLength = bufferStart;
                if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) :Message Buffer length = " + rfhBytes.Length);

                // Each pass handles one header and then takes that header's own Format as the next
                // format. Example: descriptor format MQHRF2 and RFH2 format MQSTR gives one pass,
                // and the loop ends with formatAsLong equal to MQSTR. A buffer with no MQH format
                // skips the loop entirely.
                while ((formatAsLong & MQHEADER_MASK) == MQHEADER_ASCII ||
                       (formatAsLong & MQHEADER_MASK) == MQHEADER_EBCDIC)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Found a header.");

                    //----------------------------------------     
                    // Skip StrucId and version to read length

                    SkipReadingBytes(MQC_FMT_SIZEOF);

                    // The fixed header prefix is StrucId and Version (8 bytes, skipped), then
                    // StrucLength, Encoding and CodedCharSetId, then Format (8 bytes), 28 bytes in
                    // all. The integers are read with the encoding of the data the header sits in.
                    // The header's own Encoding field describes what follows it and is only
                    // adopted at the end of the pass.
                    int headerLength = ReadInt(encodingFromLastHeaderBeforeBody);
                    int newEncoding = ReadInt(encodingFromLastHeaderBeforeBody);
                    int newCcsid = ReadInt(encodingFromLastHeaderBeforeBody);

                    // Backup format before setting it to the next header's
                    Buffer.BlockCopy(rfhBytes, readCursor, fmtArrayLocal, 0, MQC_FMT_SIZEOF);
                    // The next item's format goes into fmtArrayLocal, so that fmtArray and
                    // formatAsLong still name the current header for the RFH2 test below.
                    readCursor += MQC_FMT_SIZEOF;

                    //----------------------------------------
                    // Check to Find Header format

                    // Have we found the MQRFH2 header, if so we can work with it
                    // 'MQHRF2  '
                    if (formatAsLong == MQRFH2_ASCII || formatAsLong == MQRFH2_EBCDIC)
                    {
                        // In an RFH2 header, Flags comes after the 28-byte prefix and
                        // NameValueCCSID after that, so the folders begin 36 bytes into the
                        // header.
                        if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Found MQRFH2. Processing it now.");

                        hasRFH2 = true;

                        /* Skip Flags                      */
                        SkipReadingBytes(INT_SIZEOF);

                        // NameValueCCSID decides how the folder bytes are turned into strings:
                        // UTF-8 folders are matched byte by byte, and any other CCSID goes through
                        // a .NET Encoding.
                        int nameValueCCSID = ReadInt(encodingFromLastHeaderBeforeBody);

                        if (tc.EntryEnabled)
                        {
                            Hashtable h = new Hashtable();
                            h.Add("HeaderLength", headerLength);
                            h.Add("Encoding", encodingFromLastHeaderBeforeBody);
                            h.Add("CharecterSet", ccsidFromLastHeaderBeforeBody);
                            h.Add("Format", GetFormatAsString(WmqCcsid.GetDotnetEncoding(ccsidFromLastHeaderBeforeBody), fmtArray));
                            h.Add("NameValueCCSID", nameValueCCSID);

                            Tr.Debug(tc, "Following are the data read from the RFH2 header", h);
                        }

                        if (nameValueCCSID == CCSID_UTF8)
                        {
                            isMQRFH2HeaderInUTF8 = true;
                        }
                        else
                        {
                            isMQRFH2HeaderInUTF8 = false;
                            headerCharset = WmqCcsid.GetDotnetEncoding(nameValueCCSID);
                        }
                        if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2() : Is MQRFH2 in UTF8 = " + isMQRFH2HeaderInUTF8);

                        bufferOffset += 36;   // StrucId, Version, StrucLength, Encoding, CCSID, Format(8), Flags, NameValueCCSID

                        // Example: an RFH2 header at offset 0 with StrucLength 100 has folders
                        // from offset 36 up to 100. A first folder of length 40 moves bufferOffset
                        // to 80, and the next length field is read at 80. The loop stops once
                        // bufferOffset reaches 100.
                        while (bufferOffset < headerLength + cumulativeHeaderLength)
                        {
                            // Each folder is a 4-byte length, read in the current data's encoding,
                            // followed by that many bytes of folder text.
                            int folderLength = ReadInt(encodingFromLastHeaderBeforeBody);
                            bufferOffset += INT_SIZEOF;

                            if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : bufferOffset = " + bufferOffset);

                            int bufferUsedTemp = bufferOffset;

                            // Each folder is marshalled from the buffer and into these local variables
                            // if we find it is MCD,JMS,USR,MQEXT,MQPS folder 

                            if (isMQRFH2HeaderInUTF8)
                            {
                                // Compares the first bytes of the folder with the ASCII bytes of
                                // each start tag named in the trailing comments, and the first
                                // match wins. An unmatched folder is not stored but is still
                                // skipped below. A second folder with the same tag replaces the
                                // string stored from the first. Bytes beyond the buffer raise an
                                // index exception, which the catch below wraps in an XMSException.
                                int cumulatedOffset = bufferUsedTemp;

                                if (rfhBytes[cumulatedOffset] == 0x3c && rfhBytes[cumulatedOffset + 1] == 0x6d &&
                                    rfhBytes[cumulatedOffset + 2] == 0x63 && rfhBytes[cumulatedOffset + 3] == 0x64 && rfhBytes[cumulatedOffset + 4] == 0x3E)//<mcd>
                                {
                                    folderMcdStart = bufferOffset;
                                    folderMcdEnd = folderLength;
                                    // The stored string is the whole folder, start and end tags
                                    // included, decoded from bufferOffset for folderLength bytes.
                                    foldermcd = System.Text.Encoding.UTF8.GetString(rfhBytes, folderMcdStart, folderMcdEnd);
                                }
                                else if (rfhBytes[cumulatedOffset] == 0x3c && rfhBytes[cumulatedOffset + 1] == 0x6a &&
                                    rfhBytes[cumulatedOffset + 2] == 0x6d && rfhBytes[cumulatedOffset + 3] == 0x73 && rfhBytes[cumulatedOffset + 4] == 0x3E)//<jms>
                                {
                                    folderJmsStart = bufferOffset;
                                    folderJmsEnd = folderLength;
                                    folderjms = System.Text.Encoding.UTF8.GetString(rfhBytes, folderJmsStart, folderJmsEnd);
                                }
                                else if (rfhBytes[cumulatedOffset] == 0x3c && rfhBytes[cumulatedOffset + 1] == 0x75 &&
                                    rfhBytes[cumulatedOffset + 2] == 0x73 && rfhBytes[cumulatedOffset + 3] == 0x72 && rfhBytes[cumulatedOffset + 4] == 0x3E)//<usr>
                                {
                                    folderUsrStart = bufferOffset;
                                    folderUsrEnd = folderLength;
                                    folderusr = System.Text.Encoding.UTF8.GetString(rfhBytes, folderUsrStart, folderUsrEnd);
                                }
                                else if (rfhBytes[cumulatedOffset] == 0x3c && rfhBytes[cumulatedOffset + 1] == 0x6d &&
                                    rfhBytes[cumulatedOffset + 2] == 0x71 && rfhBytes[cumulatedOffset + 3] == 0x65 &&
                                    rfhBytes[cumulatedOffset + 4] == 0x78 && rfhBytes[cumulatedOffset + 5] == 0x74 && rfhBytes[cumulatedOffset + 6] == 0x3E)//<mqext>
                                {
                                    folderMQExtStart = bufferOffset;
                                    folderMQExtEnd = folderLength;
                                    folderMQExt = System.Text.Encoding.UTF8.GetString(rfhBytes, folderMQExtStart, folderMQExtEnd);
                                }
                                else if (rfhBytes[cumulatedOffset] == 0x3c && rfhBytes[cumulatedOffset + 1] == 0x6d &&
                                    rfhBytes[cumulatedOffset + 2] == 0x71 && rfhBytes[cumulatedOffset + 3] == 0x70 &&
                                    rfhBytes[cumulatedOffset + 4] == 0x73 && rfhBytes[cumulatedOffset + 5] == 0x3E)//<mqps>
                                {
                                    folderMqpsStart = bufferOffset;
                                    folderMqpsEnd = folderLength;
                                    folderProps = System.Text.Encoding.UTF8.GetString(rfhBytes, folderMqpsStart, folderMqpsEnd);
                                }
                            }
                            // if the folders are not in UTF-8, decode them
                            // with the character set given by NameValueCCSID
                            else
                            {
                                // Decodes the whole folder with the NameValueCCSID character set
                                // first and then tests its prefix against the four tags listed
                                // below; any other folder is skipped without being stored.
                                String tempString = headerCharset.GetString(rfhBytes, (bufferUsedTemp), folderLength);

                                if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : (Non-UTF8) Found folder = " + tempString);

                                if (tempString.StartsWith("<mcd>"))//length : 5
                                {
                                    foldermcd = tempString;
                                }
                                else if (tempString.StartsWith("<usr>"))//length : 5
                                {
                                    folderusr = tempString;
                                }
                                else if (tempString.StartsWith("<jms>"))//length : 5
                                {
                                    folderjms = tempString;
                                }
                                else if (tempString.StartsWith("<mqext>"))//length : 7
                                {
                                    folderMQExt = tempString;
                                }
                            }

                            // Move past the folder data
                            bufferOffset += folderLength;
                            // Advances readCursor by the folder length so it stays level with
                            // bufferOffset for the next length field.
                            SkipReadingBytes(folderLength);
                        }

                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Found a non-MQRFH2 header, skipping it.");
                        // The 28 prefix bytes were already consumed, so only the rest is skipped.
                        // bufferOffset was not advanced for the prefix, so it moves by the full
                        // length. Example: a header of length 84 skips 56 more bytes, and
                        // bufferOffset grows by 84.
                        SkipReadingBytes(headerLength - 28);
                        bufferOffset += headerLength;
                    }

                    // The header's own Encoding, CCSID and Format describe what comes after it:
                    // either the next header or, after the last header, the body.
                    encodingFromMD = newEncoding;
                    ccsidFromMD = newCcsid;
                    cumulativeHeaderLength += headerLength;

                    // Take over format, encoding and CCSID of the next header or the body
                    Buffer.BlockCopy(fmtArrayLocal, 0, fmtArray, 0, fmtArray.Length);
                    // Re-packing the format here is what the while test uses to decide whether
                    // another header follows.
                    formatAsLong = GetFormatAsLong(null, fmtArray);
                    ccsidFromLastHeaderBeforeBody = ccsidFromMD;
                    encodingFromLastHeaderBeforeBody = encodingFromMD;
                    formatFromLastHeaderBeforeBody = GetFormatAsString(WmqCcsid.GetDotnetEncoding(ccsidFromMD), fmtArray);
                }

                // messageClass is only set for body style 1. messageClassDecidingProp is only set
                // when an RFH2 with UTF-8 folders holds an mcd folder. Both go to ParseMcdFolder.
                String messageClass = null;
                String messageClassDecidingProp = null;

                if (isMQRFH2HeaderInUTF8 == true)
                {
                    if (folderMcdEnd > 0)
                    {
                        // The format left after the header walk is the body format, so MQSTR means
                        // text and anything else means bytes.
                        if (formatAsLong == MQSTR_ASCII || formatAsLong == MQSTR_EBCDIC)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : mcd folder exists as UTF8. messageClass set to be 'text'.");
                            messageClassDecidingProp = WmqMessage.CLASS_TEXT;
                        }
                        else
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : mcd folder exists as UTF8. messageClass set to be 'bytes'.");
                            messageClassDecidingProp = WmqMessage.CLASS_BYTES;
                        }
                    }
                }
                // A body read as plain MQ data is always a bytes message
                if (messageBodyStyle == 1)
                {
                    messageClass = WmqMessage.CLASS_BYTES;
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing mcd folder in MQRFH2 UTF8");
                // An mcd folder, if present, decides the class. Without one and without a forced
                // class, the data left after the headers decides: no data gives a null message,
                // MQSTR gives text, and anything else gives bytes. Example: no RFH2, descriptor
                // format MQSTR and a non-empty buffer gives WmqTextMessage. Style 1 without an mcd
                // folder gives bytes.
                if (foldermcd != null)
                {
                    providerMessage = WmqMessageBase.ParseMcdFolder(foldermcd, messageClassDecidingProp, messageClass);
                }
                else if (messageClass == null)
                {
                    // No body data left: treat as a null message
                    if (readCursor >= GetSafeBufferEnd())
                    {
                        // readCursor is already past every header, so reaching the end here means
                        // the message has headers or nothing at all, and no body.
                        providerMessage = new WmqNullMessage();
                        providerMessage.isNullMessage = true;
                    }
                    else if (formatAsLong == MQSTR_ASCII || formatAsLong == MQSTR_EBCDIC)
                    {
                        providerMessage = new WmqTextMessage();
                        providerMessage.isNullMessage = false;
                    }
                    else
                    {
                        providerMessage = new WmqBytesMessage();
                    }
                }
                else if (messageClass.Equals(WmqMessage.CLASS_BYTES))
                {
                    providerMessage = new WmqBytesMessage();
                }

                // Parse the jms folder if there is one
                if (folderjms != null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing jms folder in MQRFH2 UTF8");
                    bool persistentFromMD = GetPersistenceFromMD();
                    providerMessage.ParseJmsFolder(folderjms, persistentFromMD);
                    isJmsFolderPresent = true;
                }

                if (folderusr != null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing usr folder in MQRFH2 UTF8");
                    providerMessage.ParseUsrFolder(folderusr);
                }

                if (folderMQExt != null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing mqext folder in MQRFH2 UTF8");
                    providerMessage.ParseMQExtFolder(folderMQExt);
                }

                if (folderProps != null)
                {
                    providerMessage.ParseMQPsFolder(folderProps);
                }

                // if we didn't find a JMS folder, this is NON_PERSISTENT
                if (!isJmsFolderPresent)
                {
                    // Applied after all the folders are parsed, so a message without a jms folder
                    // ends up non-persistent at this stage whatever the other folders held.
                    providerMessage.JMSDeliveryMode = DeliveryMode.NON_PERSISTENT;
                }

            }
            catch (NmqiException ne)
            {
                // An NmqiException becomes XMSException, which links to MQException, which wraps
                // the NmqiException. An XMSException is passed on unchanged. Anything else,
                // including the EndOfStreamException or IOException from ReadInt on a short
                // buffer, is wrapped under the same XMSCMQ1000 message.
                if (tc.DebugEnabled) Tr.Exception(tc, ne);

                // This is an NmqiException from the WMQ providers underlying MQ support layer.
                // The NmqiException object is nested within the XMS Exception.
                // LinkedException is populated with a new MQException object - this leaves
                // us with a linked list of exceptions ie. XMSException -> MQException -> NmqiException
                //
                XMSException jmsEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCMQ1000", null, ne, null);
                MQException midEx = new MQException(ne.CompCode, ne.Reason, ne);
                jmsEx.LinkedException = midEx;
                throw jmsEx;
            }
            catch (XMSException jmsEx)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, jmsEx);
                throw jmsEx;
            }
            // We need to catch anything else and generate something, otherwise we're hiding failures ...
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);

                XMSException jmsEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCMQ1000", null, e, null);
                throw jmsEx;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ConstructProviderMessageFromRFH2(int)");
            }
            // Returned after the finally block runs. It is an absolute index into rfhBytes, not a
            // count relative to bufferStart.
            return readCursor;
        } //constructProviderMessageFromJMSRFH


        /// <summary> Create a new provider message from the data in the marshal target
        /// buffer, setting up the appropriate JMS fields, properties, and so on.
        /// The new WmqMessage object is returned.
        ///
        /// This could return a new object of BytesMessage, TextMessage,
        /// NullMessage, or a message built from the mcd folder.
        /// </summary>

        private WmqMessage CreateProviderMessage()
        {
            // The order of the three steps matters. Header parsing creates providerMessage. The
            // descriptor step only fills fields the folders left unset, so it must come second.
            // The body step needs the offset and the last header's encoding details from the first
            // step.
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderMessage()");

            // The destination's messageBody value picks the body style. AddBodyToProviderMessage
            // accepts 0, 1 and 2 only, but an invalid value is only rejected after the headers are
            // parsed.
            int messageBodyStyle = destination.GetIntProperty("messageBody");

            // Parse the headers and create a message of the appropriate type, adding
            // properties from the relevant folders. Returns the offset after the headers.
            int currentOffset = ConstructProviderMessageFromRFH2(messageBodyStyle);

            // Set the fields taken from the MQMD
            UpdateProviderMessageFromMQMD();

            // Set the provider message body according to the required body style.
            AddBodyToProviderMessage(currentOffset, messageBodyStyle);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderMessage()");
            return providerMessage;
        } //createProviderMessage

        /// <summary>
        /// Chooses the body's start, CCSID, encoding and format from the body style, hands the body
        /// bytes to the message, and records the encoding details as JMS_IBM properties.
        /// </summary>
        private void AddBodyToProviderMessage(int currentOffset, int messageBodyStyle)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AddBodyToProviderMessage(int,int)");

            // -1 marks "not chosen". The switch either replaces it or throws, and the range check
            // below rejects anything left negative.
            int bodyStart = -1;
            int ccsidForBody = 0;
            int encodingForBody = 0;
            string formatBody = null;
            string characterSet = null;

            try
            {
                // For styles 0 and 2 the body follows the last header and uses its encoding details;
                // for style 1 the whole buffer is the body and the MQMD details apply
                switch (messageBodyStyle)
                {
                    // Styles 0 and 2 start the body after the headers and use the last header's
                    // details. Style 1 starts at bufferStart, so any headers become part of the
                    // body and the descriptor's details apply. Example: a 136-byte RFH2 at offset
                    // 0 gives a body start of 136 for style 0 and 0 for style 1.
                    case 0:
                    case 2:

                        ccsidForBody = ccsidFromLastHeaderBeforeBody;
                        encodingForBody = encodingFromLastHeaderBeforeBody;
                        formatBody = formatFromLastHeaderBeforeBody;
                        // The character set comes back as a string and is converted to an int when
                        // the body is imported. A non-numeric value would throw a FormatException,
                        // which only passes through the finally block.
                        characterSet = WmqXmsUtils.GetCharacterSetString(ccsidForBody, encodingForBody);
                        bodyStart = currentOffset;

                        break;

                    case 1:

                        ccsidForBody = mqmd.CodedCharacterSetId;
                        encodingForBody = mqmd.Encoding;
                        formatBody = WmqMarshal.GetString(mqmd.Format);
                        characterSet = WmqXmsUtils.GetCharacterSetString(ccsidForBody, encodingForBody);
                        bodyStart = bufferStart;

                        break;

                    default:

                        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[] { "messageBody", messageBodyStyle }, null, null);

                }

                // A start equal to the data end is allowed and gives an empty body. A start past
                // the end is rejected with the same invalid messageBody error as an unknown style.
                if (bodyStart < 0 || bodyStart > GetSafeBufferEnd())
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[] { "messageBody", messageBodyStyle }, null, null);
                }

                // bufferEnd is passed as stored, so the -1 "to end of array" convention goes on to
                // ImportBody as well.
                providerMessage.ImportBody(rfhBytes, bodyStart, bufferEnd, encodingForBody, System.Convert.ToInt32(characterSet));

                // Only a positive CCSID is recorded as a property. Zero or a negative value is
                // only traced, and the property stays unset.
                if (ccsidForBody > 0)
                {
                    providerMessage.SetIntProperty("JMS_IBM_Character_Set", ccsidForBody);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "AddBodyToProviderMessage(int,int)", new object[] { "Unexpected value for ccsidForBody", ccsidForBody });
                }

                // The encoding property is set whatever its value. A value of zero or less is only
                // traced afterwards.
                providerMessage.SetIntProperty("JMS_IBM_Encoding", encodingForBody);

                if (encodingForBody <= 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "AddBodyToProviderMessage(int,int)", new object[] { "Unexpected value for encodingForBody", encodingForBody });
                }

                if (formatBody != null)
                {
                    providerMessage.SetStringProperty("JMS_IBM_Format", formatBody);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "AddBodyToProviderMessage(int,int)", new object[] { "Formatbody is null", formatBody });
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AddBodyToProviderMessage(int,int)");
            }
        } //addBodytoProviderMessage

        /*
        * return a WmqMessage containing the import data
        *
        * return null if the data has not been imported
        */
        public WmqMessage ExportProviderMessage()
        {
            // imported is only set by ImportMQMDMesageBuffer and is not cleared here. Calling this
            // again rebuilds a fresh message from the same buffer, because the header walk resets
            // readCursor to bufferStart.
            if (tc.EntryEnabled) Tr.Entry(tc, "ExportProviderMessage()");

            WmqMessage msg;

            if (!this.imported)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ExportProviderMessage()");
                return null;
            }// if

            msg = CreateProviderMessage();

            if (tc.EntryEnabled) Tr.Exit(tc, "ExportProviderMessage()");
            return msg;
        } //exportProviderMessage

        private int GetSafeBufferEnd()
        {
            // Turns the -1 "no end given" convention into the array length. Example: an end of -1
            // on a 500-byte array gives 500.
            int safeDataEnd = (this.bufferEnd == -1) ? rfhBytes.Length : this.bufferEnd;
            return safeDataEnd;
        }

        /* 
        * Import the data received from native MQ
        */
        public void ImportMQMDMesageBuffer(WmqSession session, WmqDestination destination, MQMessageDescriptor mqmd, byte[] buffer)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ImportMQMDMesageBuffer(WmqSession,WmqDestination,IBM.WMQ.MQBase.MQMD,MemoryStream)");
            // Treats the whole array as the message: start 0, and end -1 meaning the array length.
            ImportMQMDMesageBuffer(session, destination, mqmd, buffer, 0, -1);
            if (tc.EntryEnabled) Tr.Exit(tc, "ImportMQMDMesageBuffer(WmqSession,WmqDestination,IBM.WMQ.MQBase.MQMD,MemoryStream)");
        }


        /*
        * Import the data received from native MQ
        */
        public void ImportMQMDMesageBuffer(WmqSession session, WmqDestination destination, MQMessageDescriptor mqmd, byte[] buffer,
            int dataStart, int dataEnd)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ImportMQMDMesageBuffer(WmqSession,WmqDestination,MQMessageDescriptor, MemoryStream,int,int)");

            try
            {
                // The arguments are checked in a fixed order, and the first null one found decides
                // the error. A null destination raises InvalidDestinationException; the others
                // raise XMSException.
                if (session == null)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "SESSION_NULL_OBJECT_CWSMQ0285", new Object[] { "WmqSession = <NULL>", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)" }, null, null, tc, null);
                }
                if (mqmd == null)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "MQMD = <> NULL", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)" }, null, null, tc, null);
                }
                if (destination == null)
                {
                    throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new Object[] { "WmqDestination = <> NULL", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)" }, null, null, tc, null);
                }
                if (buffer == null)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "BUFFER = <> NULL", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)" }, null, null, tc, null);
                }

                // -1 is allowed as "to the end of the array". Any other end before the start is
                // rejected, but neither bound is checked against the array length here.
                if (dataEnd != -1 && dataEnd < dataStart)
                {
                    Exception e = XMSErrUtils.NewException(typeof(System.ArgumentException), "INVALID_VALUE_CWSMQ0007", new Object[] { dataStart, dataEnd }, null, this, tc, null);
                    if (tc.DebugEnabled) Tr.Exception(tc, e);
                    throw e;
                }

                // Clears the cursor, offsets and last-header details left from any earlier message
                // before the new references are stored.
                ResetReceiveState();

                this.imported = true;

                this.session = session;
                this.destination = destination;
                this.mqmd = mqmd;
                this.rfhBytes = buffer;
                this.bufferStart = dataStart;
                this.bufferEnd = dataEnd;

                // Copy the environment from the session
                env = session.NmqiEnvironment;
                if (env == null)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "NmqiEnvironment = <> NULL", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)" }, null, null, tc, null);
                }// if

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ImportMQMDMesageBuffer(WmqSession,WmqDestination,MQMessageDescriptor,MemoryStream,int,int),Buffer = ");
                    Tr.bytes(tc, rfhBytes, this.bufferStart, this.bufferEnd);
                }
            }// try
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ImportMQMDMesageBuffer(WmqSession,WmqDestination,MQMessageDescriptor, MemoryStream,int,int)");
            }
        }// end importMQMesage( ... )


        private void ResetReceiveState()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ResetReceiveState()");

            ResetState();

            rfhBytes = null;
            bufferStart = 0;
            bufferEnd = -1;
            readCursor = 0;
            hasRFH2 = false;

            encodingFromLastHeaderBeforeBody = 0;
            ccsidFromLastHeaderBeforeBody = 0;
            formatFromLastHeaderBeforeBody = null;

            if (tc.EntryEnabled) Tr.Exit(tc, "ResetReceiveState()");
        }// end resetReceiveState()

        /// <summary>
        /// Keeps only the report bits under mask and stores them unshifted, and only when any of
        /// them is set. Example: a report whose only set bits are 0x00000100, checked against mask
        /// 0x00000700, stores 256. A mask with no matching bits leaves the property unset.
        /// </summary>
        private void UpdateFromMQMDReport(String reportProperty, int fullReport, int mask)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UpdateFromMQMDReport(String , int , int )");

            int val = fullReport & mask;

            if (val != 0)
            {
                providerMessage.SetIntProperty(reportProperty, val);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UpdateFromMQMDReport(String , int , int )");
        }

        override protected void UpdateProviderMessageFromMQMD()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UpdateProviderMessageFromMQMD()");

            // The base class fills its descriptor fields first. The checks below then treat values
            // still at their defaults as not set by any folder, and fill them from the descriptor.
            base.UpdateProviderMessageFromMQMD();

            //If RFH2 is set, MQMD field will be overriden
            if (this.providerMessage.JMSCorrelationID == null)
            {
                // The descriptor's CorrelId is used only when no folder supplied a correlation ID.
                byte[] correlationID = this.mqmd.CorrelId;
                if (correlationID != null)
                {
                    this.providerMessage.JMSCorrelationIDAsBytes = correlationID;
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", new Object[] { "byte[] value for MQMD.CorrelId is null", correlationID });
                }
            }



            // -1 means no timestamp came from the folders. PutDate (yyyyMMdd) and PutTime (HHmmss
            // plus hundredths) are joined into one 16-character string and parsed with a fixed
            // culture.
            if (this.providerMessage.JMSTimestamp == -1) //If RFH2 is set, this field will be 0 even though MQMD has some value.
            {
                String putTime = WmqMarshal.GetString(mqmd.PutTime);   // We need these as String, not byte[]
                String putDate = WmqMarshal.GetString(mqmd.PutDate);
                if (!string.IsNullOrEmpty(putDate) || !string.IsNullOrEmpty(putTime))
                {
                    DateTime putDateTime = DateTime.ParseExact(putDate + putTime, "yyyyMMddHHmmssff", new CultureInfo("en-US"));
                    // One tick is 100 ns. Subtracting the tick count of 1970-01-01 and dividing by
                    // 10000 gives milliseconds since 1970, with the put fields read as if they
                    // were UTC.
                    long dtValue = (putDateTime.Ticks - 621355968000000000) / 10000;
                    this.providerMessage.JMSTimestamp = dtValue;
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", new object[] { "Value of JMSTimestamp", this.providerMessage.JMSTimestamp });
                }
            }


            if (this.providerMessage.JMSExpiration == 0) //If RFH2 is set, this field will be 0 even though MQMD has some value.
            {
                // Expiry zero or negative, which covers an unlimited expiry, leaves JMSExpiration
                // at 0 and is only traced.
                int expiry = this.mqmd.Expiry;
                if (expiry > 0)
                {
                    // Expiry is given in tenths of a second; expiration is milliseconds since 1970
                    long nowMillis = (DateTime.UtcNow.Ticks - 621355968000000000) / 10000;
                    // Expiry counts tenths of a second from now, the time the message is received.
                    // Example: Expiry 600 adds 600 * 100 = 60000 ms to the current time.
                    this.providerMessage.JMSExpiration = nowMillis + (expiry * 100L);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", new Object[] { "Unexpected value for MQMD.Expiry", expiry });
                }
            }


            // Any backout marks the message as redelivered. The delivery count is one more than
            // the backout count, so 0 gives 1 and 2 gives 3.
            int backout = this.mqmd.BackoutCount;
            if (backout > 0)
            {
                this.providerMessage.JMSRedelivered = true;
            }
            this.providerMessage.SetIntProperty("JMSXDeliveryCount", backout + 1);

            //JMSReplyTo specified in RFH2 will override MQMD.ReplyToQ & MQMD.ReplyToQMgr
            string jmsreplyto = this.providerMessage.JMSReplyToAsString;
            // True when no reply-to came from the folders. It is only traced.
            bool isReplyToSet = (jmsreplyto == null);
            if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", new Object[] { "ReplyTo not set from RFH2", isReplyToSet });

            String rep = WmqMarshal.GetString(mqmd.ReplyToQueue);//Replyto=q
            rep = (rep != null) ? rep.Trim() : null;
            if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", new object[] { "String value for MQMD.ReplyTo", rep });
            if (rep != null && !rep.Equals(""))
            {
                String qmgr = WmqMarshal.GetString(mqmd.ReplyToQueueMgr);//ReplyTo qmgr
                qmgr = qmgr == null ? "" : qmgr.Trim();
                if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", new object[] { "String value for MQMD.ReplyToQMgr", qmgr });

                StringBuilder sb = new StringBuilder("queue://");
                sb.Append(qmgr).Append("/").Append(rep);
                String queryString = null;
                if (jmsreplyto != null)//If option "ReplyAsString" was used earlier, include that in the sb.
                {
                    // Keeps the query part of the reply-to from the folders, from its '?' onwards.
                    // A '?' at index 0 or no '?' at all keeps nothing.
                    int idx = jmsreplyto.IndexOf((char)0x3f);// '?' character.
                    if (idx > 0)
                    {
                        queryString = jmsreplyto.Substring(idx);
                    }
                }
                else //If RFH2 is not set.
                {
                    // Without a connection this stays true, so a reply-to built for a message with
                    // no RFH2 header gets "?targetClient=1".
                    bool isTargetClient = true;   // default is true
                    ProviderConnection conn = session.GetConnection();
                    if (conn != null) //Connection consumer will be dealing with messages from other sources as well, IF RFH2 is not present.
                        isTargetClient = conn.GetBooleanProperty("XMSC_WMQ_TARGET_CLIENT_MATCHING");

                    if (!hasRFH2)
                    {
                        if (isTargetClient == true)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", new Object[] { "Messages sent to ReplyTo will not contain RFH2 header", null });
                            queryString = "?targetClient=1";
                        }
                    }
                }
                if (queryString != null)
                    sb.Append(queryString);

                this.providerMessage.JMSReplyToAsString = sb.ToString(); //creating/overriding ReplyTo option.
            }

            // MsgType is always copied. Feedback is copied only when it is not zero.
            int msgType = this.mqmd.MsgType;
            this.providerMessage.SetIntProperty("JMS_IBM_MsgType", msgType);//MessageType


            int feedback = this.mqmd.Feedback;
            if (feedback != 0)
            {
                this.providerMessage.SetIntProperty("JMS_IBM_Feedback", feedback);
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", new Object[] { "Numeric value for MQMD.Feedback is MQFB_NONE", feedback });
            }


            // A zero report skips every report property. Otherwise each call below stores its own
            // group of bits under its property name.
            int report = this.mqmd.Report;
            if (report != 0)
            {
                UpdateFromMQMDReport("JMS_IBM_Report_Exception", report, 0x07000000);
                UpdateFromMQMDReport("JMS_IBM_Report_Expiration", report, 0x00E00000);
                UpdateFromMQMDReport("JMS_IBM_Report_COA", report, 0x00000700);
                UpdateFromMQMDReport("JMS_IBM_Report_COD", report, 0x00003800);
                UpdateFromMQMDReport("JMS_IBM_Report_PAN", report, 0x00000001);
                UpdateFromMQMDReport("JMS_IBM_Report_NAN", report, 0x00000002);
                UpdateFromMQMDReport("JMS_IBM_Report_Pass_Msg_ID", report, 0x00000080);
                UpdateFromMQMDReport("JMS_IBM_Report_Pass_Correl_ID", report, 0x00000040);
                UpdateFromMQMDReport("JMS_IBM_Report_Discard_Msg", report, 0x08000000);
            }

            int messageFlags = this.mqmd.MsgFlags;
            if (messageFlags != 0)
            {
                // Only the 0x10 bit is turned into a property here; any other flag bits are not
                // read.
                if ((messageFlags & 0x10) != 0) // last message in group
                {
                    this.providerMessage.SetBooleanProperty("JMS_IBM_Last_Msg_In_Group", true);
                }
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Numeric value for MQMD.MsgFlags is MQMF_NONE", new object[] { messageFlags });
            }



            if (tc.EntryEnabled) Tr.Exit(tc, "UpdateProviderMessageFromMQMD()");
        }// end updateProviderMessageFromMQMD()



        /// <summary>
        /// Builds the value big-endian, so the first byte ends up in the top eight bits. Example:
        /// ASCII 'M','Q','H' in the first three bytes give 0x4D5148 in the top 24 bits, the value
        /// MQHEADER_ASCII masks for. The result depends only on the byte values, and format must
        /// hold at least 8 bytes.
        /// </summary>
        private ulong GetFormatAsLong(Encoding encoding, byte[] format)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetFormatAsLong(Encoding)");
            ulong val = 0;
            try
            {
                // Pack the 8 format bytes into one number to shorten the comparison code
                for (int i = 0; i < 8; i++)
                {
                    val <<= 8;
                    ulong j = format[i];
                    val += j;
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "GetFormatAsLong(Encoding),Format = " + val);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetFormatAsLong(Encoding)");
            }
            return val;
        }// end getFormatAsLong

        /// <summary>
        /// Reads one 4-byte integer at readCursor in the byte order that the integer part of
        /// encoding names. It checks the bytes left against the array length, not bufferEnd. The
        /// cursor only moves after a successful read.
        /// </summary>
        public int ReadInt(int encoding)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadInt(Encoding)");
            int val = 0;


            /* If we're trying to read past the end of the buffer, throw EndOfStreamException */
            if ((rfhBytes.Length - readCursor) < INT_SIZEOF)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt via Exception");
                throw new System.IO.EndOfStreamException();
            }

            byte[] temp = new byte[INT_SIZEOF];
            try
            {
                temp[0] = rfhBytes[readCursor];
                temp[1] = rfhBytes[readCursor + 1];
                temp[2] = rfhBytes[readCursor + 2];
                temp[3] = rfhBytes[readCursor + 3];

                // apply the integer part of the encoding to find out in what order we need to read the buffer
                switch (encoding & MQC.MQENC_INTEGER_MASK)
                {
                    // Reversed or undefined integer encodings use the bytes in BitConverter's
                    // native order. For normal encoding the bytes are reversed first. Example on a
                    // little-endian machine: bytes 00 00 00 24 read as normal give 36.
                    case MQC.MQENC_INTEGER_UNDEFINED:
                    case MQC.MQENC_INTEGER_REVERSED:
                        val = BitConverter.ToInt32(temp, 0);
                        break;
                    case MQC.MQENC_INTEGER_NORMAL:
                        Array.Reverse(temp);
                        val = BitConverter.ToInt32(temp, 0);
                        break;
                    default:
                        if (tc.DebugEnabled) Tr.Debug(tc, "Invalid encoding: {0}", encoding & MQC.MQENC_INTEGER_MASK);
                        if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt via Exception");
                        throw new System.IO.IOException();
                }//switch
                // increment the buffer  to mark this number read from the buffer
                readCursor = readCursor + INT_SIZEOF;

            }// try
            catch (Exception)
            {
                // Every failure inside the try, including the IOException thrown for an unknown
                // encoding, comes out as a new IOException with no details.
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt via Exception");
                throw new System.IO.IOException();
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt () : value = " + val);

            return val;
        }// end readInt

        /*
         * increment the read cursor by the number of bytes to be skipped.
         */
        public void SkipReadingBytes(int bytesToSkip)
        {
            // Moves the cursor without a bounds check, and a negative count moves it back. Running
            // past the array is only noticed by a later ReadInt.
            if (tc.DebugEnabled) Tr.Debug(tc, "SkipReadingBytes() : Bytes being skipped = " + bytesToSkip);
            readCursor += bytesToSkip;
        } // end skip reading bytes

        /// <summary>
        /// Decodes the first eight bytes with enc and trims trailing NUL characters; trailing
        /// blanks are kept. It returns null when b is null or shorter than eight bytes.
        /// </summary>
        private String GetFormatAsString(Encoding enc, byte[] b)
        {
            byte[] result = new byte[MQC_FMT_SIZEOF];
            String formatString = null;
            try
            {
                if (b != null && b.Length >= MQC_FMT_SIZEOF)
                {
                    Buffer.BlockCopy(b, 0, result, 0, MQC_FMT_SIZEOF);
                    String fromBuffer = enc.GetString(result, 0, result.Length);
                    char[] trimFormat = { (char)0 };
                    formatString = fromBuffer.TrimEnd(trimFormat);
                }

                return formatString;
            } // try
            catch (Exception)
            {
                throw;
            } // catch
        }
    }
}
