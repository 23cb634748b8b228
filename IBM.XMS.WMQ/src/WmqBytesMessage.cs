using System;
using System.Diagnostics;
using System.Text;

using IBM.XMS;
using IBM.XMS.Util;

using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Class WmqBytesMessage is an abstraction of the BytesMessage. A BytesMessage is used to
    /// transmit a stream of uninterpreted bytes.
    /// </summary>
    internal sealed class WmqBytesMessage : WmqMessage, ProviderBytesMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqBytesMessage),
                                                      "WMQClient",
                                                      "IBM.XMS.NLS.CWSMQMessages");

        private byte[] dataBuffer_;
        private int dataStart_;

        public WmqBytesMessage() : base()
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "ctor()"); }

            try
            {
                // Since the entire body is a byte-stream, the ClearBody method works
                // for the cases when (JMS API) ClearMessageBody is called.
                this.ClearBody();
                this.messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
            }
            finally
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ctor()"); }
            }
        }

        /// <summary>
        /// Helper method used by ExportBody to just return the contents of dataBuffer_[] as a new byte[] after considering dataStart_ variable.
        /// </summary>
        /// 
        private byte[] ComputeNewBytesFromBytes(byte[] input, int offset)
        {
            // If no offset is required, simply point the new byte[] to the old dataBuffer_[] rather than making a copy.
            // This way, the performance will better than doing System.Array.Copy()
            if ((input == null) || (offset == 0)) { return input; }

            int size = input.Length - offset;

            // This condition is not expected to be encountered. If input = exported-body then input.Length should be >= offset.
            if (size == 0) { return null; }

            // For example, a 10-byte input with offset 4 gives a new 6-byte array holding
            // input[4..9].
            byte[] result = new byte[size];
            System.Array.Copy(input, offset, result, 0, size);

            return result;

        } // ComputeNewBytesFromBytes(byte[] input, int offset)

        /// <summary>
        /// Method to return the Byte-Stream of a given Byte Message.
        /// 
        /// Note that this method would return a byte-stream only for the content
        /// of a WMQBytesMessage. In all other cases, a NULL value will be returned.
        /// </summary>
        public byte[] Bytes
        {
        	get
        	{
                if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "Bytes.get_()"); }

                // Unlike BodyLength, this getter makes no readability check, so it works in either
                // body mode. It may return the internal array itself when dataStart_ is 0.
                byte [] b = ComputeNewBytesFromBytes(dataBuffer_, dataStart_);
                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "Bytes.get_()"); }

        		return b;
        	}
            set
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "Bytes.set_()"); }

                if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "Bytes.set_()", value); }

                // The caller's array is kept without copying, so later changes the caller makes to
                // it show in this message's body. Setting the value does not check whether the
                // body is writeable.
                dataBuffer_ = value;
                dataStart_ = 0;

                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "Bytes.set_()"); }
            }
        }

        /// <summary>
        /// Method to return the length of the byte-stream of a given Byte Message.
        /// </summary>
        public long BodyLength
        {
        	get
        	{
                try
                {
                    if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "BodyLength.get_()"); }

                    // Throws MessageNotReadableException while the body is still in write-only
                    // mode.
                    CheckBodyReadable("BodyLength.get_");
                    long len;
                    if (dataBuffer_ == null)
                    {
                        len = 0;
                    }
                    else
                    {
                        // For example, a 10-byte buffer with dataStart_ 4 reports 6.
                        len = dataBuffer_.Length - dataStart_;
                    }
                    if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "BodyLength.get(), len = " + len); }
                    return len;
                }
                finally
                {
                    if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "BodyLength.get_()"); }
                }
        	}
        }

        /// <summary>
        /// This method can be used to fetch the message body as a byte array.
        /// </summary>
        internal override byte[] ExportBody(int encoding, int characterSet)
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "ExportBody()"); }

            // May return null, either when the body is cleared or when the offset consumes the
            // whole buffer. When dataStart_ is 0 it returns the internal array itself.
            byte[] input = ComputeNewBytesFromBytes(this.dataBuffer_, this.dataStart_);

            if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "ExportBody() : Encoding = " + encoding); }

            if (Tr.IsDebugEnabled(tc) && (input != null)) { Tr.Bytes(tc, input, 0, input.Length, "ExportBody() resultant byte[] (new)"); }

            if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ExportBody()"); }

            return input;
        }


        /// <summary>
        /// This method can be used to set the message body from a byte array.
        /// </summary>
        internal override void ImportBody(byte[] input, int offset, int encoding, int characterSet)
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "ImportBody()"); }

            if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "ImportBody() : Encoding = " + encoding); }
            if (Tr.IsDebugEnabled(tc)) { Tr.Debug(tc, "ImportBody() : CharacterSet = " + characterSet); }
            if (Tr.IsDebugEnabled(tc) && (input != null)) { Tr.Bytes(tc, input, offset, (input.Length - offset), "ImportBody() input byte[]"); }

            try
            {
                // An empty array is rejected the same way as null, so an empty body cannot be
                // imported. Clear the body instead.
                if ((input == null) || (input.Length == 0))
                {
                    throw (ArgumentNullException)XMSErrUtil.NewException(typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0260",
                                                            new Object[] { "input", "ImportBody(byte[], int, int, int)" },
                                                            null, this, tc);
                }

                // Re-initialize the dataBuffer_[] to the passed in input (as modified by offset)
                dataBuffer_ = ComputeNewBytesFromBytes(input, offset);
                dataStart_ = 0;
            }
            catch (Exception e)
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ImportBody() via Exception"); }
                // Rethrowing with "throw e" resets the exception's stack trace to this point. In
                // this path the exit trace is also written twice, once here and once in the
                // finally block.
                throw e;
            }
            finally
            {
                if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ImportBody()"); }
            }
        }


        /// <summary>
        /// A WMQBytesMessage's resultant body is dependent upon its dataBuffer_ and
        /// dataStart_ variables. So set this.dataBuffer_ to null and dataStart_ to 0.
        /// </summary>
        public override void ClearBody()
        {
            if (Tr.IsEntryEnabled(tc)) { Tr.Entry(tc, "ClearBody()"); }

            // A cleared body is null, not an empty array. Bytes and ExportBody therefore return
            // null until a body is set.
            this.dataBuffer_ = null;
            this.dataStart_ = 0;

            // The base ClearBody is not called, so bodyReadOnly_ is left as it was.
            if (Tr.IsEntryEnabled(tc)) { Tr.Exit(tc, "ClearBody()"); }
        }
    }
}
