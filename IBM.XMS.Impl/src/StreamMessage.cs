using System;
using System.Diagnostics;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /*
     * A content message used to send a stream of primitive values.
     *
     * This interface provides methods to read and write the values of the supported
     * data types. The reads and writes are sequential.
     */
	internal class StreamMessage : Message, IStreamMessage
	{
		// Trace
		private static readonly TraceComponent tc = Tr.Register(typeof(StreamMessage), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

        // Local variables

		private IJsJmsStreamMessage streamMsg_ = null;

        // Whether or not the last element read is only completely read by
        // multiple Read invocations.
        private bool partlyReadBytes_ = false;

        // The byte array beiong read as an element.
        private byte[] bytesElement_ = null;

        // The offset in the last byte array read.
        private int bytesElementOffset_ = 0;

        //--------------------------------
        // Create object.
        //--------------------------------
        public StreamMessage(ConnectionType connType) : base(connType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "StreamMessage()");

            // Set the message class
            this.messageClass_ = "XMS_MESSAGE_TYPE_STREAM";

            if (tc.EntryEnabled) Tr.Exit(tc, "StreaMessageImpl()");
        }

		/*
		 * Constructor
		 *
		 * @param newMsg  The underlying message instance.
		 * @param newSess The Session creating the object.
		 */
        internal StreamMessage(IJsJmsStreamMessage newMsg, Session newSess) : base(newMsg, newSess)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "StreamMessage()");

            // Every read method below calls streamMsg_.StepBack() when conversion fails, so this
            // field must be set before any read; the public constructor leaves it null until
            // InstantiateMessage assigns it.
            this.streamMsg_ = newMsg;

            // Set the message class
            this.messageClass_ = "XMS_MESSAGE_TYPE_STREAM";

            // Set the message to a readable state.
            this.streamMsg_.Reset();

            if (tc.EntryEnabled) Tr.Exit(tc, "StreaMessageImpl()");

            return;
        } // constructor

        //--------------------------------
        // Copy Constructor
        //--------------------------------
        internal StreamMessage(IStreamMessage streamMessage) : base(streamMessage)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "StreamMessage()");

                // Set the message class
                this.messageClass_ = "XMS_MESSAGE_TYPE_STREAM";

                // Set the message to a readable state.
                streamMessage.Reset();

                try
                {
                    while (true)
                    {
                        // The loop has no exit condition: it ends only when ReadObject throws an
                        // XMSException, normally the end-of-stream error from GetNextField, which
                        // is caught and logged below. Any other XMSException raised mid-copy also
                        // ends the copy silently, leaving a partial stream.
                        WriteObject(streamMessage.ReadObject());
                    }
                }
                catch (XMSException xe)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): Caught exception copying stream : " + xe.ToString());
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "StreaMessageImpl()");
            }
        } // copy constructor

		/*
		 * Reads a long value from the message stream
		 *
		 * @return The signed 64-bit value
		 */
		public long ReadLong()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadLong()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadLong");

                try
                {
                    long longValue = ParseInt64(next, "");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadLong(): Returns long : " + longValue);

                    return longValue;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadLong(): " + e.ToString());

                    // Stepping back leaves the failed element as the next field, so the caller can
                    // retry it with a different read method, for example ReadString after ReadLong
                    // fails. The same pattern is used by every typed read in this class.
                    streamMsg_.StepBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadLong(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadLong()");
            }
		} // ReadLong

		/*
		 * Reads a byte array field from the message stream.
		 *
		 * The byte array value is read into the value argument. The length of the
		 * byte array is the same as the number of bytes transferred from the
		 * encoded stream message. The number of bytes transferred is the minumu of
		 * the length of the array and the remaining number of bytes in the encoded
		 * stream message field.
		 *
		 * If this method returns -1 then all the bytes of the field have been
		 * transferred and this method should not be called again until WriteBytes
		 * is called to write a new stream message byte array field.
		 *
		 * Once the first ReadBytes call on a byte[] value has been made, the full
		 * value must be read before the next value can be read.
		 *
		 * @param  value  The byte array to hold the transferred data.
		 * @return The number of bytes transferred, or -1.
		 */
		public int ReadBytes(byte[] value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes()");

            try
            {
                CheckBodyReadable("ReadBytes");

                //  If bytes have not been partly read, then we should be expecting a
                //  new value. Get the next field and make sure it extracts a new
                //  byte[] value
                if (!this.partlyReadBytes_)
                {
                    // GetNextField refuses to run while partlyReadBytes_ is true, so it is reached
                    // only at the start of a new byte[] element.
                    Object next = GetNextField("ReadBytes");

                    if (next == null)
                    {
                        // A null field reads as -1, the same as a fully consumed array, so a
                        // caller cannot tell a null element from the end of one.
                        return -1;
                    }

                    byte[] nextBytes = next as byte[];
                    if (nextBytes != null)
                    {
                        bytesElement_ = nextBytes;
                        this.bytesElementOffset_ = 0;

                        if (this.bytesElement_.Length == 0)
                        {
                            // An empty array returns 0 without touching partlyReadBytes_, so the
                            // element is consumed and the next read moves on.
                            return 0;
                        }
                    }
                    else
                    {
                        streamMsg_.StepBack();
                        throw NewBadConvertException(next, "", "byte[]", tc, "ReadBytes(): ");
                    }
                }

                //  At this point, a partly read byte array should be going on. Check
                //  the value is not null.
                if (value == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes() : Error: value == null");

                    throw new ArgumentNullException("value");
                }


                //  Find the number of bytes remaining to be read in the element value.
                int remainingBytes = (this.bytesElement_.Length - this.bytesElementOffset_);
                //  Find out how many bytes should read in this call.
                int numberOfBytesToCopy;

                // Copies min(remaining, value.Length). For example, a 10-byte element read through
                // a 4-byte buffer returns 4, 4, 2, and then -1.
                if (remainingBytes > value.Length)
                {
                    numberOfBytesToCopy = value.Length;
                }
                else
                {
                    numberOfBytesToCopy = (this.bytesElement_.Length - this.bytesElementOffset_);
                }

                //  If any bytes are copied, then we need to store that the element
                //  has been partly read until a call finds none left; otherwise, we
                //  store that it has been fully read.
                if (numberOfBytesToCopy > 0)
                {
                    this.partlyReadBytes_ = true;
                }
                else
                {
                    this.partlyReadBytes_ = false;
                }

                //  If the number of bytes to read is zero, return -1.
                if (numberOfBytesToCopy == 0)
                {
                    return -1;
                }

                // Do the copying.
                Array.Copy(this.bytesElement_, bytesElementOffset_, value, 0, numberOfBytesToCopy);
                this.bytesElementOffset_ += numberOfBytesToCopy;
                return numberOfBytesToCopy;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes()");
            }
		} // ReadBytes

		/*
		 * Writes a byte to the message stream as a one byte value. The value written
		 * will be the same as the one read.
		 *
		 * @param value The 8-bit value to write to the stream message
		 */
		public void WriteByte(byte value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte()");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteByte(): Params: value = " + value);

            CheckBodyWriteable("WriteByte");
            streamMsg_.WriteByte(value);

			if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte()");
		} // WriteByte

		/**
		 * Writes a signed byte to the message stream. Reading the value back using
		 * ReadByte will be a signed byte.
		 *
		 * @param value The unsigned 8-bit value to write to the stream message
		 */

        public void WriteSignedByte(short value)
        {
            // The cast keeps only the low 8 bits, so -1 is written as 255 and comes back as -1
            // from ReadSignedByte. Values outside -128..255 wrap silently.
            WriteByte((byte)value);
        }	// WriteSignedByte

		/*
		 * Reads a char value from the message stream.
		 *
		 * @return The Unicode character value
		 */
		public char ReadChar()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadChar()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadChar");

                if (next == null)
                {
                    // Unlike the numeric reads, a null char does not step back, so the null field
                    // is consumed even though an exception is thrown.
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "NULL_CHAR_CWSIA0164", null, null, this, tc, null);
                }

                if (next is Char)
                {
                    char charValue = (char)next;
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadChar(): Returns char : " + charValue);

                    return charValue;
                }
                else
                {
                    streamMsg_.StepBack();
                    throw NewBadConvertException(next, "", "Char", tc, "ReadChar(): ");
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadChar()");
            }
		} // ReadChar

		/*
		 * Resets the string to read from its start once more. No field values are
		 * deleted by resetting the stream.
		 */
		public void Reset()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");

            // Reset switches the body to read-only, so any write after Reset fails the
            // CheckBodyWriteable test until the body is made writable again.
            this.BodyReadOnly = true;
			streamMsg_.Reset();
            this.partlyReadBytes_ = false;
            this.bytesElement_ = null;
            this.bytesElementOffset_ = 0;

			if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
		} // Reset

		/*
		 * Reads a float from the message stream.
		 *
		 * @return A 32-bit signed floating point
		 */
		public float ReadFloat()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadFloat()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadFloat");

                try
                {

                    float floatValue = ParseSingle(next, "");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadFloat(): Returns float : " + floatValue);

                    return floatValue;
                } // end try

                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadFloat(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadFloat(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadFloat()");
            }
		} // ReadFloat

		/*
		 * Writes a string to the message stream.
		 *
		 * @param value The string to write to the message.
		 */
		public void WriteString(string value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteString()");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteString(): Params: value = " + value);

            CheckBodyWriteable("WriteString");
            streamMsg_.WriteString(value);

			if (tc.EntryEnabled) Tr.Exit(tc, "WriteString()");
		} // WriteString

		/*
		 * Reads a double value from the message stream
		 *
		 * @return A 64-bit signed double
		 */
		public double ReadDouble()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadDouble()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadDouble");

                try
                {
                    double doubleValue = ParseDouble(next, "");
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadDouble(): Returns double : " + doubleValue);

                    return doubleValue;
                } //end try

                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadDouble(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadDouble(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadDouble()");
            }
		} // readDouble

		/*
		 * Writes a int to the stream message.
		 *
		 * @param value The 32-bit signed int to write to the stream message.
		 */
		public void WriteInt(int value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt()");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteInt(): Params: value = " + value);

            CheckBodyWriteable("WriteInt");
            streamMsg_.WriteInt(value);

			if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt()");
		} // WriteInt

		/*
		 * Writes a short value to the message stream.
		 *
		 * @param value The 16-bit signed short to write to the stream message
		 */
		public void WriteShort(short value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort()");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteShort(): Params: value = " + value);

            CheckBodyWriteable("WriteShort");
            streamMsg_.WriteShort(value);

			if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort()");
		} // WriteShort

		/*
		 * Reads a short from the message stream.
		 *
		 * @return A 16-bit signed short
		 */
		public short ReadShort()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadShort()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadShort");

                try
                {
                    short shortValue = ParseInt16(next, "");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadShort(): Returns short : " + shortValue);

                    return shortValue;

                } // end try

                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadShort(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadShort(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadShort()");
            }
		} // ReadShort

		/*
		 * Reads a byte value from the message stream. The byte value returned is an
		 * 8-bit unsigned byte.
		 *
		 * @return The unsigned 8-bit value
		 */
		public byte ReadByte()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadByte()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadByte");

                try
                {
                    byte byteValue = ParseByte(next, "");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadByte(): Returns byte : " + byteValue);

                    return byteValue;
                } // end try

                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadByte(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadByte(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadByte()");
            }
		} // ReadByte

		/*
		 * Reads a signed byte value from the message stream. The byte value returned
		 * is an 8-bit signed byte.
		 *
		 * @return The signed 8-bit value
		 */

        public short ReadSignedByte()
        {
            // Reinterprets the unsigned byte as signed, so a stored 200 returns -56.
            return (sbyte)ReadByte();  
        }// ReadSignedByte

		/*
		 * Reads a string from the message stream.
		 *
		 * @return The string value embedded in the encoded message.
		 */
		public string ReadString()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadString()");

			string returnString = null;

			// Fetch next element.
			Object next = GetNextField("ReadString");

            // A null field is returned as a null string rather than raising an error.
            if (next != null)
            {
                String nextString = next as String;
                if (nextString != null)
                {
                    returnString = nextString;
                }
                else if ( next is byte[] )
                {
                    // Unlike, say, long, or int, we accept no conversions to
                    // String.
                    streamMsg_.StepBack();
                    Exception ntce = NewBadConvertException(next, "", "String", tc, "ReadString(): ");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): " + ntce.ToString());

                    throw ntce;
                }
                else
                {
                    returnString = next.ToString();
                }
            }

			if (tc.EntryEnabled) Tr.Exit(tc, "ReadString()");

			return returnString;
		} // ReadString

		/*
		 * Writes a object to the message stream.
		 *
		 * @param value The object to write to the stream message.
		 */
		public void WriteObject(Object value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject()");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteObject(): Params: value = " + value);

            CheckBodyWriteable("WriteObject");

			// First check if the type is one of the allowed types.
			if (((value == null) || (value is String))
				|| ((value is Char) || (value is Boolean))
				|| ((value is Byte) || (value is Int16))
				|| ((value is Int32) || (value is Int64))
				|| ((value is Single) || (value is Double))
				|| (value is byte[]))
			{
                byte[] asArray = value as byte[];
                if (asArray != null )
                {
                    // The array is copied so that later changes to the caller's array do not alter
                    // the content of the message.
                    byte[] copy = new byte[asArray.Length];
                    System.Array.Copy(asArray, 0, copy, 0, asArray.Length);
                    value = copy;
                }
                
                streamMsg_.WriteObject(value);
			}
			else
			{
				// The null case was accepted above, so value is never null here and GetType is
				// safe to call.
				throw XMSErrUtil.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSIA0189", new Object[] {value.GetType().FullName}, null, this, tc, null);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject()");
		} // WriteObject

        /*
		 * Reads a boolean value from the message stream
		 *
		 * @return The boolean value
		 */
		public bool ReadBoolean()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadBoolean()");

            // Unlike the other numeric reads, GetNextField sits outside the try block, so the
            // trace Exit is skipped if GetNextField itself throws.
            bool booleanValue;

			// Fetch next element.
			Object next = GetNextField("ReadBoolean");

			try
			{
				booleanValue = ParseBoolean(next, "");
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "ReadBoolean(): " + e.ToString());

				streamMsg_.StepBack();
				throw e;
			}
			catch (Exception e)
			{
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBoolean(): " + e.ToString());
 
				streamMsg_.StepBack();
                throw e;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ReadBoolean()");
			}

            return booleanValue;
		} // ReadBoolean
        //---------------------------------
        // Write a boolean
        //---------------------------------
        public void WriteBoolean(bool value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean()");
            if (tc.DebugEnabled) Tr.Debug(tc, "WriteBoolean(): Params: value = " + value);

            CheckBodyWriteable("WriteBoolean");
            streamMsg_.WriteBoolean(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean()");
        } // WriteBoolean

        /*
         * Writes a float to the message stream.
         *
         * @param value The 32-bit signed floating point
         */
        public void WriteFloat(float value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat()");
            if (tc.DebugEnabled) Tr.Debug(tc, "WriteFloat(): Params: value = " + value);
            
            CheckBodyWriteable("WriteFloat");
            streamMsg_.WriteFloat(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat()");
        } // WriteFloat

        /*
         * Reads an object from the message stream.
         *
         * @return The object read from the stream message
         */
        public Object ReadObject()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadObject()");

            // Holds the object to return.
            Object retObj;

            // Retrieve the next field.
            Object obj = GetNextField("ReadObject");

            // Returns a copy so that callers cannot change the array held inside the message.
            byte[] asArray = obj as byte[];
            if (asArray != null)
            {
                int length = asArray.Length;
                retObj = new byte[length];
                System.Array.Copy(asArray, 0, (byte[])retObj, 0, length);
            }
            else
            {
                retObj = obj;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ReadObject()");

            return retObj;
        } // ReadObject

        /*
         * Writes a subset of a byte array as a byte array field to the message
         * stream.
         *
         * @param value The byte array from which to write the subset.
         * @param offset The offset in the byte array to start from.
         * @param length The size of the byte subset.
         */
        public void WriteBytes(byte[] value, int offset, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes()");
            if ( tc.DebugEnabled ) {
                    string s = String.Format("WriteBytes(): Params: value = {0}, offset = {1}, length = {2}", value, offset, length);
                    Tr.Debug(tc, s);
            }

            CheckBodyWriteable("WriteBytes");
            // Array.Copy throws if offset + length exceeds value.Length or either is negative.
            // This happens before anything is written, so the stream is left unchanged.
            byte[] sub = new byte[length];
            Array.Copy(value, offset, sub, 0, length);
            
            streamMsg_.WriteBytes(sub);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes()");
        } // WriteBytes

        /*
         * Writes a byte array field to the message stream.
         *
         * @param value The byte array to write to the stream message
         */
        public void WriteBytes(byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes()");
            if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(): Params: value = " + value);

            CheckBodyWriteable("WriteBytes");

            // Watch out for a null.
            if ( value != null ) {
                // Copy the data, or we end writing a reference to the byte[].
                byte[] v = new byte[value.Length];
                System.Array.Copy(value, 0, v, 0, value.Length);
                value = v;
            }
            
            streamMsg_.WriteBytes(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes()");
        } // WriteBytes

        /*
         * Writes a double to the message stream
         *
         * @param value The 64-bit signed double
         */
        public void WriteDouble(double value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble()");
            if (tc.DebugEnabled) Tr.Debug(tc, "WriteDouble(): Params: value = " + value);

            CheckBodyWriteable("WriteDouble");
            streamMsg_.WriteDouble(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble()");
        } // WriteDouble

        /*
         * Writes a long to the message stream.
         *
         * @param value The 64-bit signed long to write to the stream message.
         */
        public void WriteLong(long value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong()");
            if (tc.DebugEnabled) Tr.Debug(tc, "WriteLong(): Params: value = " + value);

            CheckBodyWriteable("WriteLong");

            streamMsg_.WriteLong(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong()");
        } // WriteLong

        /*
         * Writes a char value to the message stream.
         *
         * @param value The Unicode character to write to the message.
         */
        public void WriteChar(char value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar()");
            if (tc.DebugEnabled) Tr.Debug(tc, "WriteChar(): Params: value = " + value);

            CheckBodyWriteable("WriteChar");
            streamMsg_.WriteChar(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar()");
        } // WriteChar

        /*
         * Reads an int value from the message stream
         *
         * @return The signed 32-bit value
         */
        public int ReadInt()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadInt()");

            try
            {
                // Fetch next element.
                Object next = GetNextField("ReadInt");

                try
                {
                    int intValue = ParseInt32(next, "");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadInt(): Returns int : " + intValue);

                    return intValue;
                } // end try

                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadInt(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadInt(): " + e.ToString());

                    streamMsg_.StepBack();
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt()");
            }
        } // ReadInt
        
        //---------------------------------
        // Methods to support the common message functionality
        //---------------------------------
        /*
         * Instantiate a new stream message.
         *
         * @param connType The connection type used to create the contained stream message.
         * 
         * @exception MessageCreateFailedException is thrown if the message
         *                      implementation could not be instantiated.
         */
        override protected IJsJmsMessage InstantiateMessage(ConnectionType connType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateMessage()");
            
            IJsJmsStreamMessage message = null;
            
            try
            {
                // First try and create the message.
                message = GetJmsMessageFactory(connType).CreateJmsStreamMessage();
            }
            catch (MessageCreateFailedException mcfe)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateNewMessage(): Error creating message : " + mcfe.ToString());

                throw mcfe;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateMessage()");
            }

            // This assignment is what makes the stream usable for messages built by the public
            // constructor.
            streamMsg_ = message;

            return message;
        } // instantiateNewMessage

        //------------------------------------
        // Equals override
        //------------------------------------
        public override bool Equals(Object obj)
        {
            return base.Equals(obj);
        } // Equals

        //------------------------------------
        // GetHashcode override
        //------------------------------------
        public override int GetHashCode()
        {
            // Hashes the underlying message, which is null before InstantiateMessage runs, and
            // then yields 0.
            if (streamMsg_ == null)
                return 0;
            return streamMsg_.GetHashCode();
        } // GetHashCode

        /*
         * Helper for read commands.
         *
         * This method verifies that the stream is in a state where data can be read
         * from the body, and returns the next object in the stream.
         *
         * @param callingMethodName The name of the calling read method.
         * @return The read object.
         * @exception XMSException
         */
        public Object GetNextField(string callingMethodName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetNextField()");

            CheckBodyReadable(callingMethodName);

            // The rest of a partly read byte[] must be drained with ReadBytes before any other
            // field can be read; once all its bytes are read, the next field can be read.
            if (this.partlyReadBytes_ && this.bytesElementOffset_ < this.bytesElement_.Length)
            {
                throw XMSErrUtil.NewException(typeof(MessageFormatException), "INCOMPLETE_BYTE_ARRAY_CWSIA0163", null, null, this, tc, null);
            }
            this.partlyReadBytes_ = false;

            Object next = streamMsg_.ReadObject();
            // The end marker is compared by reference, not by value.
            if (next == (Object)JsJmsStreamMessageFields.END_OF_STREAM)
            {
                throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_STREAM_CWSIA0162", null, null, this, tc, null);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetNextField()");

            return next;
        } // getNextField

    } // StreamMessageImpl
}
