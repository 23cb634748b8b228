using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The <c>JMFMessage</c> interface exposes methods to work with
	/// JMF messages.  It extends the native part interface
	/// <c>JMFNativePart</c>
	/// 
	/// </summary>
	public interface JMFMessage:JMFNativePart, JMFMessageData
	{
		/// <summary>  Return the JMF encoding version of this message.
		/// </summary>
		short JMFEncodingVersion
		{
			get;
		}

		/// <summary>  Return all the Schema objects of this JMF message. Typically every
		/// EType object belongs to their corresponding schema, which is indicated
		/// by the getSchema() method of EType interface.
		/// 
		/// </summary>
		/// <returns> all the Schema objects of this message.
		/// 
		/// </returns>
		JMFSchema[] Schemata
		{
			get;
		}

		/// <summary> return the Triplet value of the original byte frame</summary>
		int OriginalFrame
		{
			get;
		}

		/// <summary> return if any fields have been changed</summary>
		bool IsChanged
		{
			get;
		}

		/// <summary> return if the message is mostly made up of native parts and
		/// whether or not encoding can be skipped.
		/// </summary>
		bool ATypicalChanges
		{
			get;
		}

		/// <summary>  Return the encoded length to be used in the message. Typically, this is
		/// the entire length of the message.  However, if there is data at the end of the 
		/// JR type that is not JMF, then the method should return the length of the JMF
		/// message, but the whole buffer (as returned by toByteArray() for example) will
		/// have length greater than the return value of this method.
		/// 
		/// This is typically the length to be used in the encoded message.
		/// 
		/// Remainder of the message
		/// 
		/// </summary>
		/// <returns> the encoded length to be used in the message
		/// </returns>
		int EncodedLength
		{
			get;
		}

		/// <summary>  Return the encoded length to be used in the DMF formatted message. Might
		/// return zero if unable to encode the JMFMessage in DMF.
		/// 
		/// </summary>
		/// <returns> the encoded length in the DMF format
		/// </returns>
		int DMFEncodedLength
		{
			get;
		}

		/// <summary>  Encode the message into the supplied byte[].
		/// </summary>
		/// <param name="buffer">the byte[] into which the message is to be encoded.
		/// 
		/// </param>
		/// <param name="offset">the first position in the buffer to be used.
		/// </param>
		/// <param name="length">the expected length of the encoded message.
		/// 
		/// </param>
		/// <returns> the total length of the encoded message.
		/// 
		/// </returns>
		int ToByteArray(byte[] buffer, int offset, int length);

		/// <summary>  encodeDMF the message into the supplied byte[].
		/// 
		/// </summary>
		/// <param name="buffer">the byte[] into which the message is to be encoded.
		/// </param>
		/// <param name="offset">the first position in the buffer to be used.
		/// </param>
		/// <param name="length">the expected length of the encoded message.
		/// 
		/// </param>
		/// <returns> the total portion of the array used
		/// </returns>
		int ToDMFByteArray(byte[] buffer, int offset, int length);

		/// <summary>  Encode the message into a byte[]. The length of the supplied buffer
		/// must equal 'encodedLength'.
		/// 
		/// </summary>
		/// <param name="length">The required length of the send buffer.
		/// 
		/// </param>
		/// <returns> The encoded value
		/// 
		/// </returns>
		byte[] ToByteArray(int length);

		/// <summary>  Return a copy of the contents of this message.</summary>
		JMFMessage Copy();
	}
}
