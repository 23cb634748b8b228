using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The <code>TupleType</code> interface represents an indivisible unit of information
	/// consisting of one of more data elements.
	/// 
	/// </summary>
	public interface JMFTupleType:JMFType
	{
		/// <summary> 
		/// the field count of this type
		/// </summary>
		int FieldCount
		{
			get;
		}

		/// <summary> The <code>boxed</code> is the schema wrapping this tuple, in detail
		/// this schema is one outermost box known as the schema with
		/// a field with an accessor of zero, which then contains this
		/// JMF tuple.  This facility is provided because a JMFTuple can
		/// be expressed in schema variable syntax (JMFTextCoder).
		/// </summary>
		JMFSchema Boxed
		{
			get;
		}

		/// <summary> 
		/// Return a field's element type
		/// </summary>
		JMFType GetField(int position);

		/// <summary> 
		/// Adds a field to this tuple
		/// </summary>
		void AddField(JMFType newField);
	}
}
