using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> This interface extends the <code>JMFPart</code> interface to allow
	/// another, non-JMF, object to be viewed as a <code>JMFPart</code>.
	/// Using the <code>fill</code> method a non-JMF representation can be
	/// transcribed to a JMF <code>NativePart</code>.
	/// 
	/// </summary>
	public interface JMFEncapsulation:JMFPart
	{
		/// <summary> The <code>JMFNativePart</code> corresponding to this encapsulation</summary>
		/// <summary> get nativePart</summary>
		JMFNativePart NativePart
		{
			get;

		}

		/// <summary> The length of the encapsulation if it is encoded into a
		/// <code>JMFMessage</code>
		/// *
		/// </summary>
		/// <param name="message">the message for which to calculate the encapsulated length
		/// </param>
		/// <returns> the length (in bytes) required to encode this object using the
		/// supplied message as a context
		/// </returns>
		int GetEncapsulatedLength(JMFMessage message);

		/// <summary> the message containing this encapsulation
		/// </summary>
		/// <summary> set containingMessage</summary>
		/// <summary> get containingMessage</summary>
		JMFMessageData ContainingMessageData
		{
			get;
			set;
		}

		/// <summary> Transcribe the content of this encapsulation into the supplied
		/// <code>JMFPart</code>
		/// * 
		/// </summary>
		/// <param name="target">the <code>JMFNativePart</code> to which content of this
		/// encapsulation is to be transcribed
		/// </param>
		/// <param name="deep">if <code>true</code> then the <code>JMFNativePart</code>
		/// contents of any nested encapsulations must also be transcribed.
		/// </param>
		void Transcribe(JMFNativePart target, bool deep);

		/// <summary> This method accumulates the ID of all schemata used in this encapsulation
		/// 
		/// </summary>
		/// <param name="accum">A ISet where the IDs are added
		/// </param>
		void GetSchemata(ISet accum);

		/// <summary> Encapsulate the supplied frame using the schema supplied as a context.
		/// 
		/// </summary>
		/// <param name="frame">a byte array containing the encoded content
		/// </param>
		/// <param name="offset">the offset into the supplied frame at which the encoded
		/// content begins.
		/// </param>
		/// <param name="length">the length of the encoded content
		/// </param>
		/// <param name="message">the <code>JMFMessage</code> containing this encapsulation
		/// </param>
		/// <returns> the number of bytes from the supplied frame consumed by this
		/// encapsulation
		/// </returns>
		int Encapsulate(byte[] frame, int offset, int length, JMFMessage message);

		/// <summary> Duplicate the contents of this <code>JMFPart</code>.
		/// 
		/// </summary>
		/// <returns> a new <C>JMFEncapsulation</C> 
		/// </returns>
		JMFEncapsulation Copy();
	}
}
