using System;
using System.IO;
using System.Text;

using IBM.WMQ;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ;


namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Holds one dead-letter header and moves it between fields and the front of a message body;
    /// the header is written in encoding 546 with CCSID 0.
    /// </summary>
    internal class DLH
    {
        private static readonly TraceComponent tc = Tr.Register(
            typeof(DLH),
            "WMQClient",
            "IBM.XMS.NLS.CWSMQMessages");

        const String MQDLH_STRUC_ID = "DLH ";
        const int MQDLH_VERSION_1 = 1;

        private String strucId_;                    /* ID field                 */
        private int version_;                       /* Structure version number */
        private int reason_;                        /* Reason Message on DLQ     */
        private MQMessage deadMessage_;             /* The failed message       */
        private String destQName_;                  /* The Destination Q Name   */
        private String destQMgrName_;               /* The Destination QMgr     */
        private int encoding_;                      /* The encoding of the Message within the DLQ */
        private int codedCharSetId_;                /* The CCSID of the message within the DLQ    */
        private String format_;                     /* Format of the Message within the DLQ       */
        private int putApplType_;                   /* Putting Application Type */
        private String putApplName_;                /* Putting Application Name */
        private String putDate_;                    /* Date the Failure took place */
        private String putTime_;                    /* Time the Failure took place */
        private int msgCharSet;        
        private int msgEncoding;

        /// <summary>
        /// Builds a blank version 1 header with blank padded names, so Write can be called before
        /// any property is set.
        /// </summary>
        internal DLH()
        {
            strucId_        = MQDLH_STRUC_ID ;
            version_        = MQDLH_VERSION_1;
            reason_         = 0;
            destQName_      = WMQXMSUtil.PadString(null,MQConstants.MQ_OBJECT_NAME_LENGTH);
            destQMgrName_   = WMQXMSUtil.PadString(null, MQConstants.MQ_OBJECT_NAME_LENGTH);
            // Same encoding value that Write puts on the outgoing message, so a blank header
            // agrees with the message it is written into.
            encoding_       = 546;
            codedCharSetId_ = 0;
            // Eight spaces: a format field with no format named.
            format_         = "        ";
            putApplType_    = 0;
            putApplName_    = WMQXMSUtil.PadString(null, 28);
            putDate_        = WMQXMSUtil.PadString(null, 8);
            putTime_        = WMQXMSUtil.PadString(null, 8);
        }

        /// <summary>
        /// Parses a header from the current read position of the message, so that position must be
        /// at the header start. Any read failure is rethrown as a DLQ failure exception, and the
        /// trace exit is written either way.
        /// </summary>
        internal DLH(MQMessage message)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            try
            {
                deadMessage_ = message;
                Exception jlex;
                if (message == null)
                {
                    jlex = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "MSG_IS_NULL_CWSMQ0126",
                                           new object[] { "DLH Constructor" },
                                           null, null, tc, null);

                    if (tc.DebugEnabled)
                        Tr.Exception(tc, jlex);

                    throw jlex;
                }

                // Save down the message code page and encoding ready to
                // restore later.  Needed so we can write the message body
                // in the correct encoding at a later time.
                msgCharSet = message.CharacterSet;
                // These two copies are taken but are not read back anywhere in this class.
                msgEncoding = message.Encoding;

               // We're going to read the DLQ header fields from the message
                // but I don't want to use MQMessage.SetDataOffset() as it will
                // bypass any required codepage/encoding conversion of the header
                // values meaning we cannot easily convert them to unicode format.
                // So, we'll just read them in as bytes and convert them using
                // the correct encoding.

                try
                {
                    Byte[] bTemp;

                    // Read in the generic single fields - note we always
                    // set the message's encoding/ccsid to values which should
                    // allow the unicode strings we send to be encoded correctly.
                    bTemp = new Byte[4];
                    // The 4 byte array made just above is replaced by what ReadBytes returns; the
                    // same holds for the other byte reads below.
                    bTemp = message.ReadBytes(4);
                    // String fields are decoded with the message's own CCSID, and UTF-8 is used
                    // when that CCSID has no .NET encoding.
                    Encoding e = WmqCcsid.GetDotnetEncoding(message.CharacterSet);
                    if( e == null )
                    {
                        e = Encoding.UTF8;
                    }
                    strucId_ = e.GetString(bTemp);
                    // Check on the decoded text, so a header written in a different code page than
                    // the message claims fails here as a wrong StrucId.
                    if (!strucId_.Equals(MQDLH_STRUC_ID))
                    {
                        ThrowInvalidValue(new Object[] { "MQMessage.StrucId", strucId_ });
                    }

                    // Integers come from ReadInt and use the message's encoding, not the text
                    // decoder chosen above.
                    version_ = message.ReadInt();
                    if (version_ != MQDLH_VERSION_1)
                    {
                        ThrowInvalidValue(new Object[] { "MQMessage.Version", version_ });
                    }

                    reason_ = message.ReadInt();

                    // Read in the string fields
                    bTemp = new Byte[48];
                    // Names are read as fixed 48 byte blocks and kept with their blank padding, so
                    // a compare with an unpadded name will not match.
                    bTemp = message.ReadBytes(48);
                    destQName_ = e.GetString(bTemp);

                    bTemp = message.ReadBytes(48);
                    destQMgrName_ = e.GetString(bTemp);

                    encoding_       = message.ReadInt();
                    codedCharSetId_ = message.ReadInt();

                    bTemp = new Byte[8];
                    bTemp = message.ReadBytes(8);
                    format_ = e.GetString(bTemp);

                    putApplType_ = message.ReadInt();

                    bTemp = new Byte[28];
                    bTemp = message.ReadBytes(28);
                    putApplName_ = e.GetString(bTemp);

                    bTemp = new Byte[8];
                    bTemp = message.ReadBytes(8);
                    putDate_ = e.GetString(bTemp);

                    bTemp = message.ReadBytes(8);
                    putTime_ = e.GetString(bTemp);
                }
                catch (Exception jlex2)
                {
                    // A failed StrucId or Version check ends up here as well, wrapped as a DLQ
                    // failure with the first exception kept as the cause.
                    ThrowDlqFailed(new Object[] { "DLH Constructor" }, jlex2);
                }
             }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ctor()");
            }
        }

        /// <summary>
        /// Puts a header in front of the message's current contents. Its encoding, CCSID and format
        /// are copied into the header first, and the message is relabelled as a dead-letter header
        /// in 546 and CCSID 0.
        /// </summary>
        internal void Write(MQMessage message)
        {

            try
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "Write()");

                    //Remember original encoding/CCSID
                    encoding_       = message.Encoding;
                    codedCharSetId_ = message.CharacterSet;
                    format_         = message.Format;

                    //change the encoding/CCSID of the message to NORMAL 
                    message.Encoding    = 546;
                    message.CharacterSet= 0;
                    message.Format      = MQConstants.MQFMT_DEAD_LETTER_HEADER;

                    // Reads MessageLength bytes from the start of the message, so the whole body is
                    // copied, then returns to the start so the header and body overwrite it.
                    message.Seek(0);
                    Int32 length  = message.MessageLength;
                    Byte[] bTemp = new Byte[length];
                    bTemp = message.ReadBytes(length);
                    message.Seek(0);

                    // The header is written before the saved body goes back in, so the body now
                    // comes after the header, where the header's encoding, CCSID and format fields
                    // describe it.
                    WriteDLHFields(message);
                    
                    message.Write(bTemp);
                }
                catch (Exception jlex)
                {
                    ThrowDlqFailed(new Object[] { "Write()" }, jlex);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Write()");
            }
        }

        // Write the DLH header to the message
        private void WriteDLHFields(MQMessage m)
        {
            // Field order and widths make up the wire layout: 4+4+4+48+48+4+4+8+4+28+8+8 = 172
            // bytes when each character is one byte.
            m.WriteString(strucId_);
            m.WriteInt(version_);
            m.WriteInt(reason_);
            m.WriteString(WMQXMSUtil.PadString(destQName_, MQConstants.MQ_OBJECT_NAME_LENGTH));
            m.WriteString(WMQXMSUtil.PadString(destQMgrName_, MQConstants.MQ_OBJECT_NAME_LENGTH));
            m.WriteInt(encoding_);
            m.WriteInt(codedCharSetId_);
            // Format is not padded like the other strings, so a value shorter than 8 characters
            // makes the header shorter and moves every field after it.
            m.WriteString(format_);
            m.WriteInt(putApplType_);
            m.WriteString(WMQXMSUtil.PadString(putApplName_, 28));
            m.WriteString(WMQXMSUtil.PadString(putDate_, 8));
            m.WriteString(WMQXMSUtil.PadString(putTime_, 8));
        }

        /// <summary>
        /// Dump out the contents of the header - useful for debugging
        /// </summary>
        public override String ToString() 
        {
            StringBuilder s = new StringBuilder();
            s.Append("StrucId='" + strucId_ + "'\n");
            s.Append("Version=" + version_ + "\n");
            s.Append("Reason=" + reason_ + "\n");
            s.Append("DestQName='" + destQName_ + "'\n");
            s.Append("DestQMgrName='" + destQMgrName_ + "'\n");            
            s.Append("Encoding=" + encoding_ + "\n");
            s.Append("CodedCharSetId=" + codedCharSetId_ + "\n");
            s.Append("Format='" + format_ + "'\n");
            s.Append("PutApplType=" + putApplType_ + "\n");
            s.Append("PutApplName='" + putApplName_ + "'\n");
            s.Append("PutDate='" + putDate_ + "'\n");
            s.Append("PutTime='" + putTime_ + "'");

            return s.ToString();
        }

               /// <summary>
               /// Builds the header from msg2's settings and data rather than from deadMsg's own
               /// body. Whatever can be read from deadMsg after the header is written goes out
               /// first, then msg2's data, and all of it is appended to deadMsg.
               /// </summary>
               protected void Write(MQMessage deadMsg, WmqMsg msg2)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s);
            try
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "Write(MQMessage, WmqMsg)");

                    //Remember original encoding/CCSID
                    encoding_       = msg2.mqMessage.Encoding;
                    codedCharSetId_ = msg2.mqMessage.CharacterSet;
                    format_         = msg2.mqMessage.Format;

                    //change the encoding/CCSID of the message to NORMAL 
                    deadMsg.Encoding    = 546;
                    deadMsg.CharacterSet= 0;
                    deadMsg.Format      = MQConstants.MQFMT_DEAD_LETTER_HEADER;

                    Int32 msgLength = msg2.messageData.Length;
                    Byte[] bTemp = new Byte[msgLength];
                    // Refers to msg2.messageData itself, not a copy; the array made just above is
                    // not used.
                    bTemp = msg2.messageData ;
                    WriteDLHFields(deadMsg);

                    // Reads what is left in deadMsg from its read position, which after
                    // WriteDLHFields is whatever follows the header just written.
                    w.Write(deadMsg.ReadBytes(deadMsg.DataLength));
                    w.Write(bTemp);
                    deadMsg.Write(s.ToArray());
                }
                catch (Exception e)
                {
                    ThrowDlqFailed(new Object[] { "Write(MQMessage, WmqMsg)" }, e);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Write(MQMessage, WmqMsg)");
            }
        }

        // Properties
        /// <summary>
        /// Reason for failure
        /// </summary>
        internal int Reason
        {
            get
            {
                return reason_;
            }
            set
            {
                reason_ = value;
            }
        }

        /// <summary>
        /// Destination of Message
        /// </summary>
        internal String DestQName
        {
            get
            {
                return destQName_;
            }
            set
            {
                destQName_ = value;
            }
        }

        /// <summary>
        /// Destination Queue Manager name
        /// </summary>
        internal String DestQMgrName
        {
            get
            {
                return destQMgrName_;
            }
            set
            {
                destQMgrName_ = value;
            }
        }

        internal int PutApplType
        {
            get
            {
                return putApplType_;
            }
            set
            {
                putApplType_ = value;
            }
        }

        internal String PutApplName
        {
            get
            {
                return putApplName_;
            }
            set
            {
                putApplName_ = value;
            }
        }

        internal String PutDate
        {
            get
            {
                return putDate_;
            }
            set
            {
                putDate_ = value;
            }
        }

        internal String PutTime
        {
            get
            {
                return putTime_;
            }
            set
            {
                putTime_ = value;
            }
        }


        //---------------------------------------------------------------------
        //  Private Methods

        private void ThrowInvalidValue(Object[] messageParams)
        {
            Exception jlex = XMSErrUtil.NewException(typeof(IllegalStateException),
                                                    "INVALID_VALUE_CWSMQ0007",
                                                    messageParams,
                                                    null, null, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, jlex);

            throw jlex;
        }

        /// <summary>
        /// caller is passed through as the cause, so the first exception is kept inside the one
        /// that is thrown.
        /// </summary>
        private void ThrowDlqFailed(Object[] messageParams, Object caller)
        {
            Exception jlex = XMSErrUtil.NewException(typeof(IllegalStateException),
                                                    "DLQ_FAILED_CWSMQ0011",
                                                    messageParams,
                                                    null, caller, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, jlex);

            throw jlex;
        }
    }
}
