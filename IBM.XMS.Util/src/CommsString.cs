using System;
using System.Text;
using IBM.XMS.NLS;
namespace IBM.XMS.Util
{
	/// <summary>
	/// This class is used to hold a String, and also contains
	/// helper methods to encode/decode from/to flows.
	/// </summary>
	public class CommsString
	{
		#region Private(local) fields

		/// <summary>
		/// Maximum encoded length of a communications string.
		/// </summary>
		private const short STRING_LENGTH_MAX = 32767;

		/// <summary>
		/// String member
		/// </summary>
		private string  str_;

		/// <summary>
		/// Bytes encoding
		/// </summary>
		private byte [] bytes_;

		/// <summary>
		/// Length
		/// </summary>
		private int length_;

		/// <summary>
		/// Boolean flag indicating whether or not the internal String
		/// is set to null.
		/// </summary>
		private bool isNull_;

		/// <summary>
		/// TraceComponent for the .Net client log.
		/// </summary>
		static private readonly TraceComponent tc = Tr.Register(typeof(CommsString), "XmsUtil", "IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// Reference to the client's NLS service object.
		/// </summary>
		static private NLSHelper nls = tc.NLSHelper;

		#endregion
		/// <summary>
		/// Public default constructor. By default, the object's String is null.
		/// </summary>
		public CommsString()
		{
			// Default is a null String
			SetString(null);
		}
		/// <summary>
		/// Public string constructor.
		/// </summary>
		/// <param name="s">String to encapsulate</param>
		/// <exception cref="System.Exception">Thrown when the string's length is
		/// above 32767 characters.</exception>
		public CommsString(String s)
		{
			SetString(s);
		}
		/// <summary>
		/// Public constructor taking a ByteBuffer as a parameter.
		/// This executes the decoding algorithm immediatly.
		/// </summary>
		/// <param name="buf">byte buffer to read the communications string encoding from</param>
		public CommsString(IByteBuffer buf)
		{
			Decode(buf);
		}
		/// <summary>
		/// Set the value of the internal string.
		/// </summary>
		/// <param name="s">String to set.</param>
		/// <exception cref="System.Exception">Thrown when the string's length is above
		/// 32767 characters.</exception>
		public void SetString(String s)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetString");

			if (s != null) {
				// Need to encode the String into a UTF-8 encoding of bytes.
				byte [] tbytes = null;
				try {
					// Throwing mode (second argument true) makes unpaired surrogates raise an
					// ArgumentException instead of being replaced silently, and false means no
					// byte-order mark is emitted.
					UTF8Encoding utf8e = new UTF8Encoding(false, true);
					tbytes = utf8e.GetBytes(s);
				} catch (ArgumentException e)
				{
					Tr.Error(tc, "UNSUPPORTED_STRING_ENCODING_SICO8005", "UTF8", e);
					throw e;
				}


				// Validation runs before any field is assigned, so a string that is too long
				// leaves the previous value fully intact.
				CommsString.Validate(tbytes.Length);

				str_  = s;
				bytes_ = tbytes;
				length_ = bytes_.Length;
				isNull_ = false;
			}
			else {
				// A null string is carried as one zero byte with length 1, which SetBytes
				// recognises and turns back into null when decoding.
				this.bytes_ = new byte[1];
				str_  = null;
				length_ = 1;
				isNull_ = true;
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "SetString");
		}
		/// <summary>
		/// Set the value of the internal string using bytes
		/// </summary>
		/// <param name="bytes">UTF-8 Encoded byte array</param>
		/// <exception cref="ArgumentNullException">Thrown when the bytes
		/// reference is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when the 
		/// bytes array's length is above 32767
		/// characters.</exception>
		public void SetBytes(byte[] bytes) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetBytes");
			if (bytes == null) {
				if (tc.DebugEnabled) 
					Tr.Debug(tc, "SetBytes(): bytes == null.");
				throw new System.ArgumentNullException("bytes");
			}
			// See if bytes is one byte holding the null character.
			int blen = bytes.Length;
			// A single zero byte always decodes to null, so a real string consisting of just
			// U+0000 cannot be told apart from null on the wire.
			if (blen == 1 && bytes[0] == 0) {
				isNull_ = true;
				length_ = 1;
				bytes_ = bytes;
				str_   = null;
			}
			else {
				char[] cval;
				// Need to convert the UTF-8 bytes into a String
				// using a Decoder object.
				try {	
					UTF8Encoding utf8e = new UTF8Encoding(false, true);
					System.Text.Decoder d = utf8e.GetDecoder();
					// The throwing decoder rejects malformed UTF-8 here, before any field changes.
					int cnt = d.GetCharCount(bytes, 0, blen);
					cval = new char [cnt];
					d.GetChars(bytes, 0, blen, cval, 0);
				} catch (ArgumentException e)
				{
					Tr.Error(tc, "UNSUPPORTED_STRING_ENCODING_SICO8005", "UTF8", e);
					throw e;
				}

				// The length is checked after decoding, so invalid UTF-8 is reported ahead of an
				// oversized length.
				CommsString.Validate(blen);
				str_ = new string(cval);
				length_ = blen;
				// The caller's array is kept by reference rather than copied, so later changes to
				// it alter Bytes without updating the String property.
				bytes_ = bytes;
				isNull_ = false;
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "SetBytes");
			return;
		}
		/// <summary>
		/// Encodes itself into the parameter byte buffer.
		/// </summary>
		/// <param name="buf">Byte buffer to encode to</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the byte
		/// buffer was null</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown if the remaining
		/// bytes in the buffer are less than the encoding length of the commsString</exception>
		public void Encode(IByteBuffer buf)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Encode");
			if (buf == null) {
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Encode(): buf == null.");
				throw new System.ArgumentNullException("buf");
			}
			// Two extra bytes are needed for the length prefix, so a 5-byte string needs 7 bytes
			// remaining.
			if (buf.NumberRemaining < length_ + 2) {
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Encode(): buf.NumberRemaining = " + buf.NumberRemaining + ". Must be at least " + (length_ + 2));
				throw new System.ArgumentOutOfRangeException("buf");
			}
			// The cast is lossless because Validate keeps length_ at or below 32767.
			buf.WriteShort((short)length_); 
			buf.Write(bytes_);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Encode");
		}
		/// <summary>
		/// Reads the communications string from the buffer and
		/// creates a string out of it.
		/// </summary>
		/// <param name="buf">Buffer to read from</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the buffer is
		/// null.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown if the length
		/// of the retreived data is out of range.</exception>
		public void Decode(IByteBuffer buf)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Decode");
			if (buf == null) {
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Decode(): buf == null.");
				throw new System.ArgumentNullException("buf");
			}
			if (buf.NumberRemaining < 2) {
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Encode(): buf.NumberRemaining = " + buf.NumberRemaining + ". Must be at least " + length_ + 2);
				throw new System.ArgumentOutOfRangeException("buf");
			}
			// A prefix written from a length above 32767 would read back negative, and that case
			// is rejected below.
			int len = buf.ReadShort();
			if (len < 0) {
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Decode(): byteLen (" + len + ") <= 0. Invalid length!"); 
				throw new System.ArgumentOutOfRangeException("buf");
			}
			// A zero length gives an empty array, which SetBytes stores as an empty, non-null
			// string.
			byte [] data = new byte[len];
			buf.Read(data, 0, len);
			SetBytes(data);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Decode");
			return;
		}

		/// <summary>
		/// Utility function used to validate the length of a commsString
		/// </summary>
		/// <param name="length">Length of the communications
		/// string represented by this object.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown when the length
		///	is larger than 32767</exception>
		private static void Validate(int length)
		{
			// The limit applies to the UTF-8 byte count, not the character count, so 10923
			// three-byte characters (32769 bytes) are rejected.
			if (length > STRING_LENGTH_MAX) {
				Tr.Error(tc, "STRING_TOO_LONG_SICO8006",
					length, STRING_LENGTH_MAX);
				string message = nls.FormatResString("STRING_TOO_LONG_SICO8006",
					length, STRING_LENGTH_MAX);
				throw new System.ArgumentOutOfRangeException(message);
			}
		}

		/// <summary>
		/// String property.
		/// </summary>
		public String String
		{
			get
			{
				return str_;
			}
			set
			{
				SetString(value);
			}
		}

		/// <summary>
		/// UTF-8 encoding length in bytes.
		/// </summary>
		public int EncodingLength
		{
			get
			{
				// Adds the 2-byte length prefix written by Encode.
				return (length_ + 2);
			}
		}
		/// <summary>
		/// Length of the communications string's internal UTF-8 representation,
		/// without counting the space required to encode that length in bytes
		/// to be transported over the communications network.
		/// </summary>
		public short Length
		{
			get
			{
				return (short)(length_);
			}
		}

		/// <summary>
		/// Bytes member
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				return bytes_;
			}
			set
			{
				SetBytes(value);
			}
			
		}

		/// <summary>
		/// Boolean value indicating whether the comms string is
		/// null.
		/// </summary>
		public bool IsNull
		{
			get
			{
				return isNull_;
			}
		}
	}
}
