using System;
using System.Collections;
using System.Text;
using System.IO;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Impl
{

	/// <summary>
	/// Provides an implementation of the <see cref="IBM.XMS.IBytesMessage"/>
	///  and <see cref="IBM.XMS.IMessage"/> interfaces.
	/// </summary>
	/// 
	internal sealed class BytesMessage : Message, IBytesMessage
	{

		// -----------------------------------------------------------------
		/// <summary>
		/// Provides tracing and administrative capabilities for this class.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(BytesMessage), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// Length to initialize the ArrayLists to.
		/// </summary>
		private const int ARRAY_SIZE = 20;

		/// <summary>
		/// Normal (big-endian) integer encoding.
		/// </summary>
		private const int INT_ENCODING_NORMAL = 1;

		/// <summary>
		/// Reversed (little-endian) integer encoding.
		/// </summary>
		private const int INT_ENCODING_REVERSED = 2;

		/// <summary>
		/// Normal (big-endian) IEEE float encoding.
		/// </summary>
		private const int FLOAT_ENCODING_IEEE_NORMAL = 256;

		/// <summary>
		/// Reversed (little-endian) IEEE float encoding.
		/// </summary>
		private const int FLOAT_ENCODING_IEEE_REVERSED = 512;

		/// <summary>
		/// S/390 float encoding, which is not supported.
		/// </summary>
		private const int FLOAT_ENCODING_S390 = 768;

		/// <summary>
		/// Mask selecting the integer encoding from JMS_IBM_Encoding.
		/// </summary>
		private const int MASK_INT_ENCODING = 15;

		/// <summary>
		/// Mask selecting the float encoding from JMS_IBM_Encoding.
		/// </summary>
		private const int MASK_FLOAT_ENCODING = 3840;

		// ---------------------------------------------------------------------
		// Instance variables
		// ---------------------------------------------------------------------

		/// <summary>
		/// The part of the body of the BytesMessage that CMD can understand.
		/// </summary>
		private IJsJmsBytesMessage jsBytesMsg_;

		/// <summary>
		/// The underlying stream through which output is written, if BodyReadOnly is false.
		/// </summary>
		private MemoryStream writeBytes_;

		/// <summary>
		/// The writer through which output is written, if BodyReadOnly is false.
		/// </summary>
		private DataWriter writer_;

		/// <summary>
		/// The ArrayList where the offsets of the ints seen till now are recorded
		/// when number encoding is changed.
		/// </summary>
		private ArrayList intOffsets_ = new ArrayList(ARRAY_SIZE);

		/// <summary>
		/// The ArrayList where the sizes of the ints seen till now are recorded
		/// when number encoding is changed.
		/// </summary>
		private ArrayList intSizes_ = new ArrayList(ARRAY_SIZE);

		/// <summary>
		/// The ArrayList where the values of the floats seen till now are recorded
		/// when number encoding is changed.
		/// </summary>
		private ArrayList floatValues_;

		/// <summary>
		/// The ArrayList where the offsets of the floats seen till now are recorded
		/// when number encoding is changed.
		/// </summary>
		private ArrayList floatOffsets_;

		/// <summary>
		/// A buffer to hold the body of the message.
		/// </summary>
		private byte[] dataBuffer_;

		/// <summary>
		/// The start of the data that has been written to the message.  If the
		/// body of the message does not have a start marker, this value will be 0.
		/// </summary>
		private int dataStart_;

		/// <summary>
		/// True if the body was set by the client, false if it was set from the
		/// receive path.
		/// </summary>
		private bool populatedByClient_ = true;

		/// <summary>
		/// Reading data out of the dataBuffer.
		/// </summary>
		private MemoryStream readStream_;

		/// <summary>
		/// Integer encoding read from JMS_IBM_Encoding.
		/// </summary>
		private int intEncoding_ = INT_ENCODING_NORMAL;

		/// <summary>
		/// Float encoding read from JMS_IBM_Encoding.
		/// </summary>
		private int floatEncoding_ = FLOAT_ENCODING_IEEE_NORMAL;

		private string cachedBytesToString_;

		private byte[] tempBuf_ = new byte[8];
		private StreamMarkMgr markMgr_;
		private UTF8Encoding utfEncoding_;

		// ---------------------------------------------------------------------
		// Constructors
		// ---------------------------------------------------------------------

		/// <summary>
		/// BytesMessage constructor.
		/// </summary>
		/// <param name="connType">The connection type.</param>
		/// <exception cref="XMSException">
		/// if an exception occurs during construction.
		/// </exception>
		internal BytesMessage(ConnectionType connType) : base(connType)
		{
			if(tc.EntryEnabled)
               Tr.Entry(tc, "ctor()");

			try
			{
				this.ClearBody();
				messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "ctor()");
			}
		} //Constructor BytesMessage

		/// <summary>
		/// Records the size and offset of an integer value added to the message.
		/// </summary>
		/// <param name="offset">The offset within the body of the message.</param>
		/// <param name="size">The size of the value, in bytes.</param>
		private void RecordInteger(int size, long offset)
		{
			// Sizes and offsets must be added as a pair; ExportBody matches them by index.
			intSizes_.Add(size);
			intOffsets_.Add(offset);
		} //RecordInteger

		/// <summary>
		/// Records the offset and value of a Float value added to the message.
		/// </summary>
		/// <param name="value">The value of the float to be recorded.</param>
		/// <param name="offset">The offset within the body of the message.</param>
		private void RecordFloat(object value, long offset)
		{
			// Both float lists are created together on first use and are always filled in step.
			if (floatValues_ == null)
			{
				floatValues_ = new ArrayList(ARRAY_SIZE);
				floatOffsets_ = new ArrayList(ARRAY_SIZE);
			}

			floatValues_.Add(value);
			floatOffsets_.Add(offset);
		} //RecordFloat

		/// <summary>
		/// Constructs a BytesMessage around a Jms message from the provider.
		/// </summary>
		/// <param name="msg">The underlying message from the provider.</param>
		/// <param name="session">The session in use.</param>
		internal BytesMessage(IJsJmsBytesMessage msg, Session session)
			: base(msg, session)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor(msg, session)");

			try
			{
				jsBytesMsg_ = msg;

				dataBuffer_ = jsBytesMsg_.Bytes;

				if (dataBuffer_ == null)
					dataBuffer_ = new byte[0];

				// The stream wraps dataBuffer_ without copying it and is opened read-only, so
				// reads cannot change the received bytes.
				readStream_ = new MemoryStream(dataBuffer_, 0, dataBuffer_.Length, false, true);
				markMgr_ = new StreamMarkMgr(readStream_);
				dataStart_ = 0;

				// A received message starts in read mode, positioned at the start of its body.
				BodyReadOnly = true;
				messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
				populatedByClient_ = false;

				try
				{
					// The top bits of JMS_IBM_Encoding select the float encoding (mask 0xF00) and
					// the low four bits select the integer encoding (mask 0xF). For example, 529
					// (0x211) gives integer encoding 1 and float encoding 512.
					if (PropertyExists("JMS_IBM_Encoding"))
					{
						int n = GetIntProperty("JMS_IBM_Encoding");
						intEncoding_ = n & MASK_INT_ENCODING;
						floatEncoding_ = n & MASK_FLOAT_ENCODING;
					}
				}
				catch (XMSException)
					{ }
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "ctor(msg, session)");
			}
		} //Constructor BytesMessage(IJsJmsBytesMessage msg, Session session)

		/// <summary>
		/// Constructs a BytesMessage around a message from the client.
		/// </summary>
		/// <param name="msg">The message from the client.</param>
		internal BytesMessage(IBytesMessage msg) : base(msg)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor(msg)");

			try
			{
				ClearBody();

				msg.Reset();
				int intendedLen;
				long len = msg.BodyLength;
				// The copy is done in chunks of at most 32768 bytes, so a large body does not need
				// a single buffer of its full size. An empty body gives a zero-length buffer, and
				// the loop stops at once.
				if (len > 32768)
					intendedLen = 32768;
				else
					intendedLen = (int) len;

				// Note that bytes in the body are captured in canonical form, so we don't
				// have to be concerned with number encoding being inherited or not.
				byte[] bytes = new byte[intendedLen];

				int actuallyRead;
				// The loop ends when ReadBytes returns 0 or -1 at the end of the source body.
				while ((actuallyRead = msg.ReadBytes(bytes)) > 0)
					WriteBytes(bytes, 0, actuallyRead);
					// note that actuallyRead != bytes.length technically possible

				messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ctor(msg)");
			}
		} //Constructor BytesMessage(IBytesMessage msg)

		/// <summary>
		/// Instantiates and returns a new messaging provider message object.
		/// </summary>
		/// <param name="connType">The connection type.</param>
		protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "InstantiateMessage()");

			try
			{
				try
				{
					JsJmsMessageFactory fact = Message.GetJmsMessageFactory(connType);
					IJsJmsBytesMessage retVal = fact.CreateJmsBytesMessage();
					// The provider message is kept as the bytes-typed reference that MsgReference
					// and Reset later fill with the exported body.
					jsBytesMsg_ = retVal;
					return retVal;
				}
				catch (MessageCreateFailedException e)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "InstantiateMessage(): Caught exception creating message: " + e);

					throw e;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "InstantiateMessage()");
			}
		} //InstantiateMessage

		/// <summary>
		/// Returns an array of bytes that represents the body of the message, in
		/// the encoding formats requested.
		/// </summary>
		/// <param name="reqIntEncoding">The integer encoding though which the caller
		///                              wants to deal with the data.</param>
		/// <param name="reqFloatEncoding">The float encoding though which the caller
		///                                wants to deal with the data.</param>
		/// <param name="characterSet">The character set through which the caller
		///                                wants to deal with the data.</param>
		private byte[] ExportBody(int reqIntEncoding, int reqFloatEncoding,
		                           String characterSet)
		{
			try
			{
				// A body written by the client is rebuilt from the write stream on every export,
				// so the byte-order changes below always act on a fresh copy of what the writer
				// produced.
				if (populatedByClient_)
				{
					// The message body was written by the client.  Currently only
					// self-converting is supported...
					dataBuffer_ = writeBytes_.ToArray();
					dataStart_ = 0;

					// DataWriter writes numbers in the machine's (little-endian) order, so the copy
					// holds reversed integers and IEEE reversed floats whatever intEncoding_ and
					// floatEncoding_ say; the conversions below start from that order.
					// Reversing each recorded span in place swaps the byte order of every integer
					// written so far. Plain bytes, booleans and UTF strings are never recorded, so
					// they are left untouched.
					if (reqIntEncoding != INT_ENCODING_REVERSED)
					{
						// Offsets and sizes are paired by index. RecordInteger must always add to
						// both lists together, or this loop reverses the wrong spans.
						for (int ii = 0, size = intOffsets_.Count; ii < size; ii++)
							ArrayUtil.Reverse(dataBuffer_, (long)intOffsets_[ii], (int) intSizes_[ii]);
					}
					// The new encoding is stored so that later reads of IntegerEncoding report
					// the order the body was exported in.
					intEncoding_ = reqIntEncoding;

					// Floats are re-encoded from their recorded values rather than by reversing
					// bytes. floatValues_ is null until the first float or double is written, so a
					// body with no floats skips this block.
					if (reqFloatEncoding != FLOAT_ENCODING_IEEE_REVERSED && floatValues_ != null)
					{
						// Do the floats
						for (int ii = 0, size = floatOffsets_.Count; ii < size; ii++)
						{
							object obj = floatValues_[ii];
							long floatOffset = (long) floatOffsets_[ii];
							if (obj is float)
							{
								float f = (float) obj;
								byte[] b;
								switch (reqFloatEncoding)
								{
									case FLOAT_ENCODING_IEEE_NORMAL:
									case FLOAT_ENCODING_IEEE_REVERSED:
										// BitConverter produces bytes in the platform's own order.
										// For the normal encoding they are reversed below; for the
										// reversed encoding they are used as they come.
										b = BitConverter.GetBytes(f); break;
									case FLOAT_ENCODING_S390:
										throw XMSErrUtil.NewException(typeof(XMSException), "UNSUPPORTED_ENCODING_CWSIA0360",
                                                                      new object[] { reqFloatEncoding },
                                                                      null, this, tc, null);
									default:
										throw XMSErrUtil.NewException(typeof(XMSException), "BAD_ENCODING_CWSIA0181",
                                                                      new object[] { reqFloatEncoding },
                                                                      null, this, tc, null);
								}
								if (reqFloatEncoding == FLOAT_ENCODING_IEEE_NORMAL)
									ArrayUtil.Reverse(b, 0, (long) b.Length);
								// This overwrites exactly the 4 bytes written for this float at
								// its recorded offset and leaves the rest of the buffer as it is.
								Array.Copy(b, 0, dataBuffer_, floatOffset, 4);
							}
							else if (obj is double)
							{
								double d = (double) obj;
								byte[] b;
								switch (reqFloatEncoding)
								{
									case FLOAT_ENCODING_IEEE_NORMAL:
									case FLOAT_ENCODING_IEEE_REVERSED:
										b = BitConverter.GetBytes(d); break;
									case FLOAT_ENCODING_S390:
										throw XMSErrUtil.NewException(typeof(XMSException), "UNSUPPORTED_ENCODING_CWSIA0360",
                                                                      new object[] { reqFloatEncoding },
                                                                      null, this, tc, null);
									default:
										throw XMSErrUtil.NewException(typeof(XMSException), "BAD_ENCODING_CWSIA0181",
                                                                      new object[] { reqFloatEncoding },
                                                                      null, this, tc, null);
								}
								if (reqFloatEncoding == FLOAT_ENCODING_IEEE_NORMAL)
									ArrayUtil.Reverse(b, 0, (long) b.Length);
								// This overwrites exactly the 8 bytes written for this double at
								// its recorded offset.
								Array.Copy(b, 0, dataBuffer_, floatOffset, 8);
							}
						}
					}
					floatEncoding_ = reqFloatEncoding;
				}
				else
				{
					// The body has just been read from the provider.
					int length = dataBuffer_.Length - dataStart_;
					// For example, a 10-byte buffer with dataStart_ 0 gives a 10-byte copy, and an
					// empty buffer gives an empty array.
					byte[] temp = new byte[length];
					Array.Copy(dataBuffer_, dataStart_, temp, 0, length);
					return temp;
				}

				return dataBuffer_;
			}
			catch (IOException ioe)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "DATA_STREAM_PROBLEM_CWSIA0182",
			                                       null, ioe, this, tc, "XMS_IMPL_38");
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ExportBody()");
			}
		} //ExportBody

		/// <summary>
		/// Returns a string representation of this message, including the start
		/// of its body in hex.
		/// </summary>
		public override String ToString()
		{
			// Cache the body as a hex string, since hex conversion is expensive and
			// ToString() may be called many times. The hex string is cleared whenever
			// the body of the bytes message is modified.
			if (cachedBytesToString_ == null)
			{
				StringBuilder sb = new StringBuilder();
				bool fixBodyReadOnly = false;
				// In write mode the preview takes a snapshot of the write stream into dataBuffer_.
				// That snapshot is cleared again afterwards so the write-mode state is left as it
				// was.
				if (!BodyReadOnly)
				{
					dataBuffer_ = writeBytes_.ToArray();
					fixBodyReadOnly = true;
				}

				if (dataBuffer_ != null)
				{
					int i = dataStart_;
					// At most 10 rows of 40 bytes are shown, so the preview covers at most 400
					// bytes.
					for(int j=0; j<10; j++) // Only print the first 400 bytes
					{
						// For example, a 100-byte body prints rows of 40, 40 and 20 bytes with no
						// ellipsis. A 500-byte body prints 10 full rows, stops at i = 400 and adds
						// the ellipsis.
						if (dataBuffer_.Length <= i + 40)
						{
							BinToHex.Convert(dataBuffer_, i, (dataBuffer_.Length - i), sb);
							i = dataBuffer_.Length;
							sb.Append("\n");
							break;
						}
						else
						{
							BinToHex.Convert(dataBuffer_, i, 40, sb);
							sb.Append("\n");
							i += 40;
						}
					}

					if (i != dataBuffer_.Length)
						sb.Append("...\n");  // Ellipsis to show there's more that is not displayed
				}

				// The cached text is cleared by ClearBody and by every successful write, so it
				// never outlives a change to the body.
				cachedBytesToString_ = sb.ToString();
				// Only the temporary write-mode snapshot is dropped here; a read-mode buffer is
				// kept.
				if (fixBodyReadOnly)
					dataBuffer_ = null;
			}

			return base.ToString() + "\n" + cachedBytesToString_;
		} //ToString

		/// <summary>
		/// Clears out the body of the message.  One can still add to the message afterwards.
		/// </summary>
		public override void ClearBody()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ClearBody()");

			base.ClearBody();

			dataBuffer_ = null;
			dataStart_ = 0;
			readStream_ = null;

			// Initialize output parameters
			writeBytes_ = new MemoryStream();
			writer_ = new DataWriter(writeBytes_);
			populatedByClient_ = true;
			
			IJsJmsMessage msg = MsgReference;
 			if (msg != null)
			{
				// The encoding properties are cleared so that the next export does not pick up
				// encodings set for the previous body.
				msg.SetObjectProperty("JMS_IBM_Encoding", null);
				msg.SetObjectProperty("JMS_IBM_Character_Set", null);
			}

			// A cleared body is exported in normal integer and normal IEEE float encoding until
			// JMS_IBM_Encoding is set again.
			intEncoding_ = INT_ENCODING_NORMAL;
			floatEncoding_ = FLOAT_ENCODING_IEEE_NORMAL;

			// The recorded offsets describe the old write stream, so they must be cleared along
			// with it.
			intOffsets_.Clear();
			intSizes_.Clear();

			if (floatValues_ != null)
			{
				floatValues_.Clear();
				floatOffsets_.Clear();
			}

			cachedBytesToString_ = null;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ClearBody()");
		} //ClearBody

		// ---------------------------------------------------------------------
		// Member functions - Overrides of get and set
		// ---------------------------------------------------------------------

		/// <summary>
		/// Get the underlying messaging provider's message object.
		/// </summary>
		protected internal override IJsJmsMessage MsgReference
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "MsgReference.get_()");

				try
				{
					// Only a body still in write mode needs exporting; a read-only body is already
					// held by the provider message.
					if (!BodyReadOnly)
					{
						try
						{
							// Ensure that data about floats is up-to-date
							int intEncoding = intEncoding_;
							int floatEncoding = floatEncoding_;

							// A JMS_IBM_Encoding property set by the application takes precedence
							// over the current encodings when the body is exported.
							if (PropertyExists("JMS_IBM_Encoding"))
							{
								int n = GetIntProperty("JMS_IBM_Encoding");
								intEncoding = n & MASK_INT_ENCODING;
								floatEncoding = n & MASK_FLOAT_ENCODING;
							}

							byte[] data = ExportBody(intEncoding, floatEncoding, null);
							jsBytesMsg_.Bytes = data;
						}
						catch (XMSException mfe)
						{
							throw mfe;
						}
					}

					return jsBytesMsg_;
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "MsgReference.get()_");
				}
			} //MsgReference.get_

			set
			{
				base.MsgReference = value;
			}
		} //MsgReference

		/// <summary>
		/// Gets the integer encoding of the bytes message.
		/// </summary>
		public int IntegerEncoding
		{
			get { return intEncoding_; }
		} //IntegerEncoding

		/// <summary>
		/// Gets the float encoding of the bytes message.
		/// </summary>
		public int FloatEncoding
		{
			get { return floatEncoding_; }
		} //FloatEncoding

		// ---------------------------------------------------------------------
		// Implements methods defined in IBytesMessage
		// ---------------------------------------------------------------------

		/// <summary>
		/// Gets the number of bytes of the message body when the message is in read
		/// only mode.  The value returned can be used to allocate a byte array long
		/// enough to hold the entire body of the message.
		/// <p>
		/// The value returned is the number of bytes of the body remaining to be
		/// read at the time BodyLength is called.
		/// </p>
		/// </summary>
		public long BodyLength
		{
			get
			{
				try
				{
					if (tc.EntryEnabled)
						Tr.Entry(tc, "BodyLength.get_()");

					CheckBodyReadable("BodyLength.get_");

	                long len;
					// In read mode the length counts from dataStart_ to the end of the buffer,
					// whatever the current read position is. In write mode it is the number of
					// bytes written so far.
					if (BodyReadOnly)
					{
						if (dataBuffer_ == null)
							len = 0;
						else
							len = dataBuffer_.Length - dataStart_;
						if (tc.DebugEnabled)
							Tr.Debug(tc, "BodyLength.get(): Read mode, len = " + len);
				   }
				   else
				   {
						if (writeBytes_ == null)
							len = 0;
						else
							len = writeBytes_.Length;
						if (tc.DebugEnabled)
							Tr.Debug(tc, "BodyLength.get(): Write mode, len = " + len);
				   }
				   return len;
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "BodyLength.get_()");
				}
			} //BodyLength.get_
		} //BodyLength

		/// <summary>
		/// Reads a long value from the message stream in the body of the message.
		/// </summary>
		/// <returns> The long value read from the message stream in the body of
		///         the message.
		/// </returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public long ReadLong()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadLong()");

			try
			{
				CheckBodyReadable("ReadLong");
				using (StreamMark mark = markMgr_.StreamMark) {
					// Each half is masked to 32 bits so a negative int does not sign-extend into
					// the upper half. For example, ReadInt returning -1 gives 0xFFFFFFFF, not -1L.
					long uInt1 = this.ReadInt() & 0xFFFFFFFFL;
					long uInt2 = this.ReadInt() & 0xFFFFFFFFL;

					// The word order follows the integer encoding. With normal encoding, bytes 00
					// 00 00 01 00 00 00 02 give (1 << 32) + 2 = 4294967298.
					if (intEncoding_ == INT_ENCODING_NORMAL)
						return (uInt1 << 32) + uInt2;
					else
						return (uInt2 << 32) + uInt1;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadLong()");
			}
		} //ReadLong

		/// <summary>
		/// Reads a portion of the byte stream that makes up the body of the
		/// message into the passed in array of bytes.
		/// </summary>
		/// <param name="value">The buffer to read into</param>
		/// <param name="length">The number of bytes to read into the buffer</param>
		/// <returns>The number of bytes actually read, -1 for end of stream</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public int ReadBytes(byte[] value, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadBytes(Byte[], Int32)");

			try
			{
				CheckBodyReadable("ReadBytes(Byte[], Int32)");
				if (length < 0)
					throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");

				if (value == null)
				{
					if (tc.EntryEnabled)
						Tr.Debug(tc, "ReadBytes(Byte[], Int32): array is null.");

					// With a null array, length bytes are skipped instead of copied and 0 is
					// returned. Skipping past the end of the body is rejected and does not move
					// the position.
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

					int actualRead = readStream_.Read(value, 0, length);

					// Check for any errors....
					return ((actualRead == 0) && (length > 0)) ? -1 : actualRead;
				}
			}
			catch(Exception e)
			{
				if(tc.DebugEnabled)
					Tr.Exception(tc, e);
				throw e;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadBytes(Byte[], Int32)");
			}
		} //ReadBytes

		/// <summary>
		/// Reads a portion of the byte stream that makes up the body of the
		/// message into the passed in array of bytes.
		/// </summary>
		/// <param name="value">The buffer to read into</param>
		/// <returns>The number of bytes actually read, -1 for the end of the stream</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public int ReadBytes(byte[] value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadBytes()");

			try
			{
				return ReadBytes(value, value.Length);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadBytes()");
			}
		} //ReadBytes

		/// <summary>
		/// Reads a Char value from the byte stream that makes up the body of the message.
		/// </summary>
		/// <returns>The char value read from the bytes stream that makes up the body of the message</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public char ReadChar()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadChar()");

			try {
				CheckBodyReadable("ReadChar");

				using (StreamMark mark = markMgr_.StreamMark) {
					int b1 = readStream_.ReadByte();
					int b2 = readStream_.ReadByte();
					// Only the second byte is checked: once the first ReadByte hits the end, the
					// second one also returns -1. The mark is reset before the EOF is reported.
					if (b2 < 0) {
						mark.Reset();
						throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
													  null, null, this, tc, null);
					}

					if (intEncoding_ == INT_ENCODING_NORMAL)
						return (char) ((b1 << 8) + b2);
					else
						return (char) ((b2 << 8) + b1);
				}
			}
			finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadChar()");
			}
		} //ReadChar

		/// <summary>
		/// Puts the body of the message into read-only mode and positions reading
		/// at the start of the body.
		/// </summary>
		public void Reset()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Reset()");

			try
			{
				if (!BodyReadOnly)
				{
					// The body must be exported before the writer is closed, because the export
					// reads from writeBytes_.
					jsBytesMsg_.Bytes = ExportBody(intEncoding_, floatEncoding_, null);
					writer_.Close();
					writeBytes_ = null;
					BodyReadOnly = true;
				}

				// A message that was never written reads as an empty body, so later reads report
				// end of data instead of failing on a null buffer.
				if (dataBuffer_ == null)
					dataBuffer_ = new byte[0];

				readStream_ = new MemoryStream(dataBuffer_);
				// Reading starts at dataStart_, so any leading bytes before the data are skipped.
				readStream_.Seek(dataStart_, SeekOrigin.Begin);
				markMgr_ = new StreamMarkMgr(readStream_);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Reset()");
			}
		} //Reset

		/// <summary>
		/// Reads a signed 8-bit value from the bytes stream that makes up the body of the
		/// message, returns this value as a 16 bit value.
		/// </summary>
		/// <returns>The next byte from the bytes stream that makes up the body
		/// of the message, as a 16 bit int.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public short ReadSignedByte()
		{
			// The byte is reinterpreted as signed. For example, 0xFF reads as -1.
			return (SByte) this.ReadByte();
		} //ReadSignedByte

		/// <summary>
		/// Reads an unsigned 8-bit value from the bytes stream that makes up the body of the
		/// message.
		/// </summary>
		/// <returns>The next byte from the bytes stream that makes up the body
		/// of the message.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public byte ReadByte()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadByte()");

			try
			{
				CheckBodyReadable("ReadByte");

				int b = readStream_.ReadByte();
				if (b == -1)
					throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
				                                       null, null, this, tc, null);

				return (byte)b;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadByte()");
			}
		} //ReadByte

		/// <summary>
		/// Reads a signed 16-bit number from the bytes stream that makes up the body of the
		/// message.
		/// </summary>
		/// <returns>The next two bytes from the bytes stream that makes up the body
		/// of the message, interpreted as a signed 16 bit number.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public short ReadShort()
		{
			if(tc.EntryEnabled)
				Tr.Entry(tc, "ReadShort()");

			try
			{
				CheckBodyReadable("ReadShort");

				using (StreamMark mark = markMgr_.StreamMark) {
					int b1 = readStream_.ReadByte();
					int b2 = readStream_.ReadByte();
					if (b2 < 0)
					{
						mark.Reset();
						throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
						                                    null, null, this, tc, null);
					}

					// For example, bytes 0x34 0x12 read as 0x1234 (4660) when the encoding is not
					// normal.
					if (intEncoding_ == INT_ENCODING_NORMAL)
						return (short)((b1 << 8) + b2);
					else
						return (short)((b2 << 8) + b1);
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadShort()");
			}
		} //ReadShort

		/// <summary>
		/// Reads an unsigned 16-bit number from the bytes stream that makes up the
		/// body of the message.
		/// </summary>
		/// <returns>The next two bytes from the bytes stream that makes up
		/// the body of the message, interpreted as an unsigned 16 bit number.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public int ReadUnsignedShort()
		{
			// For example, a short of -1 reads as 65535.
			return (UInt16) this.ReadShort();
		} //ReadUnsignedShort

		/// <summary>
		/// Reads a 32-bit integer which may be encoded from the bytes in the byte stream of the message body.
		/// </summary>
		/// <returns>The next four bytes from the bytes stream that makes up
		/// the body of the message, interpreted as an integer.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public int ReadInt()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadInt()");

			try
			{
				CheckBodyReadable("ReadInt");

				using (StreamMark mark = markMgr_.StreamMark) {
					int actualRead = readStream_.Read(tempBuf_, 0, 4);
					// A short read counts as end of data, so fewer than 4 remaining bytes always
					// cause an EOF.
					if ((actualRead == 0) || (actualRead < 4))
					{
						mark.Reset();
						throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
						                                    null, null, this, tc, null);
					}

					// For example, bytes 00 00 01 00 read as 256 with normal encoding and as 65536
					// otherwise.
					if (intEncoding_ == INT_ENCODING_NORMAL)
						return (tempBuf_[0] << 24) + (tempBuf_[1] << 16) +
								(tempBuf_[2] << 8) + tempBuf_[3];
					else
						return (tempBuf_[3] << 24) + (tempBuf_[2] << 16) +
								(tempBuf_[1] << 8) + tempBuf_[0];
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadInt()");
			}
		} //ReadInt

		/// <summary>
		/// Reads an unsigned 32-bit integer which may be encoded from the bytes in the
		/// byte stream of the message body.
		/// </summary>
		/// <returns>The next four bytes from the bytes stream that makes up
		/// the body of the message, interpreted as an integer.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public UInt32 ReadUInt()
		{
			// This reinterprets the bits of the int. For example, -1 reads as 4294967295.
			return (UInt32) this.ReadInt();
		} //ReadUInt

		/// <summary>
		/// Reads a float from the stream according to the float encoding in use.
		/// </summary>
		/// <returns>The float read from the message stream.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public float ReadFloat()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadFloat()");

			try
			{
				CheckBodyReadable("ReadFloat");

				using (StreamMark mark = markMgr_.StreamMark) {
					int actualRead = readStream_.Read(tempBuf_, 0, 4);
					if ((actualRead == 0) || (actualRead < 4))
					{
						mark.Reset();
						throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
						                               null, null, this, tc, null);
					}

					// The normal encoding stores the bytes in the opposite order to what
					// BitConverter reads, so they are reversed first. The reversed encoding is
					// passed through unchanged. S/390 and unknown encodings fail only after the 4
					// bytes have been consumed.
					switch (floatEncoding_)
					{
						case FLOAT_ENCODING_IEEE_NORMAL:
							Array.Reverse(tempBuf_, 0, 4);
							return BitConverter.ToSingle(tempBuf_, 0);
						case FLOAT_ENCODING_IEEE_REVERSED:
							return BitConverter.ToSingle(tempBuf_, 0);
						case FLOAT_ENCODING_S390:
							throw XMSErrUtil.NewException(typeof(XMSException), "UNSUPPORTED_ENCODING_CWSIA0360",
							           new object[] { floatEncoding_ }, null, this, tc, null);
						default:
							throw XMSErrUtil.NewException(typeof(XMSException), "BAD_ENCODING_CWSIA0181",
							           new object[] { floatEncoding_ }, null, this, tc, null);
					}
				}
			}
			catch (IOException e)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0190",
			                                        new object[] { e, "ReadFloat" }, e, this, tc, null);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadFloat()");
			}
		} //ReadFloat

		/// <summary>
		/// Reads a double from the stream according to the float encoding in use.
		/// </summary>
		/// <returns>The double read from the message stream.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public double ReadDouble()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadDouble()");

			try
			{
				CheckBodyReadable("ReadDouble");
				using (StreamMark mark = markMgr_.StreamMark)
				{
					int actualRead = readStream_.Read(tempBuf_, 0, 8);
					if ((actualRead == 0) || (actualRead < 8)) {
						mark.Reset();
						throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183", null,
						                              null, this, tc, null);
					}

					switch (floatEncoding_)
					{
						case FLOAT_ENCODING_IEEE_NORMAL:
							// tempBuf_ is exactly 8 bytes long, so reversing the whole array
							// reverses just the double's bytes.
							Array.Reverse(tempBuf_);
							return BitConverter.ToDouble(tempBuf_, 0);
						case FLOAT_ENCODING_IEEE_REVERSED:
							return BitConverter.ToDouble(tempBuf_, 0);
						case FLOAT_ENCODING_S390:
							throw XMSErrUtil.NewException(typeof(XMSException), "UNSUPPORTED_ENCODING_CWSIA0360",
							           new object[] { floatEncoding_ }, null, this, tc, null);
						default:
							throw XMSErrUtil.NewException(typeof(XMSException), "BAD_ENCODING_CWSIA0181",
							           new object[] { floatEncoding_ }, null, this, tc, null);
					}
				}
			}
			catch (IOException e)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0190",
			                                       new object[] { e, "ReadDouble" }, e, this, tc, "XMS_IMPL_39");
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadDouble()");
			}
		} //ReadDouble

		/// <summary>
		/// Reads a Boolean value from the byte stream that makes up the body of the message.
		/// </summary>
		/// <returns>The Boolean value read from the bytes stream that makes up the body of the message</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public bool ReadBoolean()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadBoolean()");

			try
			{
				CheckBodyReadable("ReadBoolean");

				int b = readStream_.ReadByte();
				if (b == -1)
					throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
				                                       null, null, this, tc, null);

				return (b != 0);
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "ReadBoolean()");
			}
		} //ReadBoolean

		/// <summary>
		/// Reads a string that has been encoded using a modified UTF-8 format from the
		/// byte stream that makes up the body of the message.
		/// </summary>
		/// <returns>The string read from the bytes stream that makes up the body of the message.</returns>
		/// <exception cref="MessageNotReadableException">
		/// if the body of the message is write only.
		/// </exception>
		/// <exception cref="MessageEOFException">
		/// if reached end of data reading the body of the message.
		/// </exception>
		public String ReadUTF()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadUTF()");

			// The length of a UTF-8 string is always read with normal integer encoding,
			// whatever the setting of intEncoding_; the original setting is restored after.
			const int temporaryIntEncodingForStrings = INT_ENCODING_NORMAL;
			int savedIntEncoding = intEncoding_;	

			try
			{
				CheckBodyReadable("ReadUTF");

				// The length prefix is always read with normal integer encoding. The finally block
				// puts the saved encoding back even when the read fails.
				intEncoding_ = temporaryIntEncodingForStrings;
				using (StreamMark mark = markMgr_.StreamMark)
				{
					// The length prefix is an unsigned 16-bit count, so one string carries at most
					// 65535 encoded bytes. A prefix of 0 yields an empty string.
					int utflen = this.ReadUnsignedShort();
					byte[] bytearr = new byte[utflen];

					if (this.ReadBytes(bytearr) != utflen) {
						mark.Reset();
						throw XMSErrUtil.NewException(typeof(MessageEOFException), "END_BYTESMESSAGE_CWSIA0183",
						                                null, null, this, tc, null);
					}

					// The decoder is created once, without a byte-order mark and set to throw on
					// invalid bytes. That exception is reported as a format error below.
					if (utfEncoding_ == null)
						utfEncoding_ = new UTF8Encoding(false, true);

					return utfEncoding_.GetString(bytearr, 0, bytearr.Length);
				}
			}
			catch (ArgumentException utfe) {
				throw XMSErrUtil.NewException(typeof(MessageFormatException), "UTF8_CONV_CWSIA0184",
				                                    null, utfe, this, tc, null);
			}
			catch (IOException e) {
				throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0022",
				                                   new object[] { e, "ReadUTF" }, e, this, tc, "XMS_IMPL_40");
			}
			finally {
				intEncoding_ = savedIntEncoding;	// restore after change to temporaryIntEncodingForStrings
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReadUTF()");
			}
		} //ReadUTF

		/// <summary>
		/// Writes an object to the number of bytes in the message body defined for the type of object passed in.
		/// </summary>
		/// <param name="value">The object to be written to the bytes message stream.</param>
		/// <exception cref="MessageNotWriteableException">
		/// if the body of the message is read only.
		/// </exception>
		/// <exception cref="MessageFormatException">
		/// if the type of object is valid but the conversion is not valid.
		/// </exception>
		/// <exception cref="ResourceAllocationException">
		/// if the object cannot be serialized.
		/// </exception>
		/// <exception cref="IndexOutOfRangeException">
		/// if the type of the parameter is an unallowed type.
		/// </exception>
	    public void WriteObject(object value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteObject()");

			bool writtenValue = false;
			try
		    {
				if (value == null)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "WriteObject(): value == null.");

					throw new ArgumentNullException("value");
				}

				CheckBodyWriteable("WriteObject");

				// Byte arrays and strings are tested before the value types. Any type not listed
				// is rejected as a format error.
				byte[] b = value as byte[];
				if (b != null)
				{
					this.WriteBytes(b);
					writtenValue = true;
					return;
				}

				string s = value as string;
				if (s != null)
				{
					this.WriteUTF(s);
					writtenValue = true;
					return;
				}
	
				if (value is Int32)
				{
					this.WriteInt((Int32) value);
					writtenValue = true;
					return;
				}
				if (value is Byte)
				{
					this.WriteByte((Byte) value);
					writtenValue = true;
					return;
				}
				if (value is Int64)
				{
					this.WriteLong((Int64) value);
					writtenValue = true;
					return;
				}
				if (value is Int16)
				{
					this.WriteShort((Int16) value);
					writtenValue = true;
					return;
				}
				if (value is Single)
				{
					this.WriteFloat((Single) value);
					writtenValue = true;
					return;
				}
				if (value is Double)
				{
					this.WriteDouble((Double) value);
					writtenValue = true;
					return;
				}
				if (value is Char)
				{
					this.WriteChar((Char) value);
					writtenValue = true;
					return;
				}
				if (value is Boolean)
				{
					this.WriteBoolean((Boolean) value);
					writtenValue = true;
					return;
				}
	
				throw XMSErrUtil.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSIA0185",
				                               new object[] { value.GetType().FullName }, null, this);
			}
			finally
			{
				// The preview cache is cleared only when a value was actually written, not when
				// the write threw.
				if (writtenValue)
					this.cachedBytesToString_ = null;
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteObject()");
			} //finally
		} //WriteObject

		/// <summary>
		/// Write the 32-bit integer passed in to four bytes in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The int to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteInt(int value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteInt()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteInt");
					writer_.Write(value);
					// The offset is taken after the write, so the start of the value is Position -
					// 4. That offset is what ExportBody later reverses.
					RecordInteger(4, writer_.BaseStream.Position - 4);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_41");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_42");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteInt()");
			}
		} //WriteInt

		/// <summary>
		/// Write the 16-bit short passed in to two bytes in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The short to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteShort(short value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteShort()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteShort");
					writer_.Write(value);
					// The 2-byte span is recorded so that a change of integer encoding can swap it
					// at export time.
					RecordInteger(2, writer_.BaseStream.Position - 2);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_43");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_44");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteShort()");
			}
		} //WriteShort

		/// <summary>
		/// Write a boolean as one byte to the message body.
		/// </summary>
		/// <param name="value">
		/// The Boolean value to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
		public void WriteBoolean(bool value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteBoolean()");

			try
			{
				CheckBodyWriteable("WriteBoolean");
				// True is written as 1 and false as 0. ReadBoolean treats any non-zero byte as
				// true.
				if (value)
					WriteByte(1);
				else
					WriteByte(0);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteBoolean()");
			}
		} //WriteBoolean

		/// <summary>
		/// Write the 32-bit float passed in to four bytes in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The float to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteFloat(float value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteFloat()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteFloat");
					writer_.Write(value);
					// The value itself is recorded, not just its offset, because floats are
					// re-encoded from their values when the float encoding changes.
					RecordFloat(value, writer_.BaseStream.Position - 4);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_45");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_46");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteFloat()");
			}
		} //WriteFloat

		/// <summary>
		/// Write the 8-bit byte passed in to one byte in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The byte to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteByte(byte value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteByte()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteByte");
					writer_.Write(value);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_49");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_50");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteByte()");
			}
		} //WriteByte

		/// <summary>
		/// Write the 8-bit byte passed in to one byte in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The byte to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteSignedByte(short value)
		{
			// Only the low 8 bits are kept. For example, -1 is written as 0xFF.
			this.WriteByte((byte) value);
		} //WriteSignedByte

		/// <summary>
		/// Write the byte array passed in to the message body starting at
		/// offset for length bytes.
		/// </summary>
		/// <param name="value">
		/// The byte array to use which the values in are to be written into the
		/// message body.
		/// </param>
		/// <param name="offset">
		/// The position of the first byte in the byte array that is written.
		/// </param>
		/// <param name="length">
		///The number of bytes of the byte array that are to be written.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteBytes(byte[] value, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteBytes(byte[], int, int)");

			try
			{
				try
				{
					CheckBodyWriteable("WriteBytes(byte[], int, int)");
					writer_.Write(value, offset, length);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_51");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_52");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteBytes(byte[], int, int)");
			}
		} //WriteBytes

		/// <summary>
		/// Write the byte array passed in to the message body
		/// </summary>
		/// <param name="value">
		/// The byte array to use which the values in are to be written into the
		/// message body
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteBytes(byte[] value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteBytes(byte[])");

			try
			{
				if (value == null)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "WriteBytes(byte[]): value == null.");

					throw new ArgumentNullException("value");
				}

				WriteBytes(value, 0, value.Length);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteBytes(byte[])");
			}
		} //WriteBytes

		/// <summary>
		/// Write the 64-bit double passed in to eight bytes in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The double to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteDouble(double value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteDouble()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteDouble");
					writer_.Write(value);
					// The double is recorded at Position - 8, and ExportBody overwrites exactly 8
					// bytes there.
					RecordFloat(value, writer_.BaseStream.Position - 8);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_47");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_48");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteDouble()");
			}
		} //WriteDouble

		/// <summary>
		/// Write the 64-bit long passed in to eight bytes in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The long to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteLong(long value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteLong()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteLong");
					writer_.Write(value);
					// A long is recorded as one 8-byte span, so a change of encoding reverses all
					// 8 bytes as a unit.
					RecordInteger(8, writer_.BaseStream.Position - 8);
					this.cachedBytesToString_ = null;
				}
				catch (IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_53");
				}
				catch (NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_54");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "WriteLong()");
			}
		} //WriteLong

		/// <summary>
		/// Write the 16-bit char passed in to two bytes in the body of the message.
		/// </summary>
		/// <param name="value">
		/// The char to be written in the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteChar(char value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteChar()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteChar");
					writer_.Write(value);
					// A char is recorded as a 2-byte integer span, just like a short.
					RecordInteger(2, writer_.BaseStream.Position - 2);
					this.cachedBytesToString_ = null;
				}
				catch(IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_55");
				}
				catch(NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_56");
				}
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "WriteChar()");
			}
		} //WriteChar

		/// <summary>
		/// Write a UTF-8 string out out to the message body using the character set
		/// UTF-8.
		/// </summary>
		/// <param name="value">
		/// The string to be written in UTF-8 format to the message body stream.
		/// </param>
		/// <exception cref="MessageNotWriteableException">
		///if the message is read only
		/// </exception>
  		/// <exception cref="ResourceAllocationException">
		///if there is a writing problem.
		/// </exception>
		public void WriteUTF(String value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteUTF()");

			try
			{
				try
				{
					CheckBodyWriteable("WriteUTF");
					// The string is written without being recorded as an integer, so a change of
					// integer encoding never touches its bytes.
					writer_.Write(value);
					this.cachedBytesToString_ = null;
				}
				catch(ArgumentException utfe)
				{
					throw XMSErrUtil.NewException(typeof(MessageFormatException), "UTF8_CONV_CWSIA0184",
				                                       null, utfe, this, tc, null);
				}
				catch(IOException ex)
				{
					throw XMSErrUtil.NewException(typeof(ResourceAllocationException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_57");
				}
				catch(NotSupportedException ex)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "WRITE_PROBLEM_CWSIA0186",
					                                   null, ex, this, tc, "XMS_IMPL_58");
				}
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "WriteUTF()");
			}
		} //WriteUTF
	}
}
