/*
 * Holds the body of a bytes-class message as one byte array and moves it to and from wire form
 * without interpreting it. The constructor starts with an empty body and tags the message class.
 * ImportBody copies a slice of a received buffer into a new array, while ExportBody and the Bytes
 * getter both hand back that same array through GetBodyByteArray. The dataStart and dataEnd fields
 * mark the readable range and are reset to span the whole array when the body is imported, set or
 * read.
 */
using System;
using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// A BytesMessage is used to send a message containing a stream of uninterpreted bytes.
    /// </summary>
    class WmqBytesMessage : WmqMessage, ProviderBytesMessage
    {
        /// <summary>
        /// Getters return this reference directly, so a caller changing the returned array changes
        /// the body.
        /// </summary>
        byte[] bytes;
        int dataStart = 0;
        int dataEnd = -1;
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqBytesMessage), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");  // Trace component for this class.

        public WmqBytesMessage()
            : base()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqBytesMessage_ctor()");
            // Calls the override below, so a new message's Bytes returns an empty array rather
            // than null.
            ClearBody();
            // messageClass_ is inherited, and WmqMessage.ToString prints it.
            messageClass_ = CLASS_BYTES;
            if (tc.EntryEnabled) Tr.Exit(tc, "WmqBytesMessage_ctor()");
        }


        /// <summary>
        /// encoding and characterSet only reach the trace; the body goes out byte for byte whatever
        /// values are passed.
        /// </summary>
        public override byte[] ExportBody(int encoding, int characterSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
                Tr.Debug(tc, "ExportBody() : CharecterSer = " + characterSet);
            }

            try
            {
                // Get the bytes for the body of the message.
                return GetBodyByteArray();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
            }
        }

        public override void ImportBody(byte[] input, int startIndex, int endIndex, int encoding, int cSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
                Tr.Debug(tc, "ImportBody() : CharacterSet = " + cSet);
                Tr.Bytes(tc, input, startIndex, (endIndex - startIndex), "ImportBody() input byte[]");
            }

            try
            {
                // endIndex is exclusive and -1 means the end of input: a 10-byte input with
                // startIndex 4 and endIndex -1 gives len 6 and copies input[4] to input[9]. An
                // endIndex below startIndex makes len negative, and the allocation throws.
                int len = ((endIndex == -1) ? (input.Length) : endIndex) - startIndex;
                bytes = new byte[len];
                // Copying into a fresh array keeps later changes to the caller's buffer out of the
                // body.
                System.Buffer.BlockCopy(input, startIndex, bytes, 0, len);

                if (bytes != null)
                {
                    dataEnd = bytes.Length;
                }
                else
                {
                    dataEnd = -1;
                }

                dataStart = 0;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
            }
        }

        private byte[] GetBodyByteArray()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBodyByteArray()");
            try
            {
                // Resets the range to run from 0 to the array length unless it still holds its
                // initial 0 and -1 pair; the array itself is neither changed nor copied.
                if (dataStart != 0 || dataEnd != -1)
                {
                    if (bytes != null)
                    {
                        dataEnd = bytes.Length;
                    }
                    else
                    {
                        dataEnd = -1;
                    }
                    dataStart = 0;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetBodyByteArray()");
            }
            return bytes;
        }

        /// <summary>
        /// Clears out the message body. Clearing a message's body does not clear its header values
        /// or property entries.
        /// No exception is thrown by this method.
        /// </summary>
        public override void ClearBody()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");
            // Empty rather than null, so ExportBody returns a zero-length body; dataStart and
            // dataEnd are left as they were.
            bytes = new byte[0];
            if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
        }

        /// <summary>
        /// Gets or sets the bytes in the message body. 
        /// </summary>
        public virtual byte[] Bytes
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Bytes.get()");
                byte[] bodyBytes = GetBodyByteArray();
                if (tc.EntryEnabled) Tr.Exit(tc, "Bytes.get()");
                return bodyBytes;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Bytes.set()");
                // The array is stored without copying, and value must not be null because its
                // Length is read next.
                bytes = value;
                dataStart = 0;
                dataEnd = bytes.Length;
                if (tc.EntryEnabled) Tr.Exit(tc, "Bytes.set()");
            }
        }
    }
}
