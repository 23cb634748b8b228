using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> This interface describes the basic contents of a JMFPart (i.e.
	/// <code>getValue</code> and <code>setValue</code>).  It also declares methods for
	/// manipulating the all-new-style Field Descriptors
	/// (BoxFieldDef, ARepeatedFieldDef etc).
	/// </summary>
	public interface JMFNativePart:JMFPart, JMFMessageData
	{
		JMFSchema EncodingSchema
		{
			get;
		}

		/// <summary> Create a new <code>JMFNativePart</code> of the implementation's preferred type</summary>
		JMFNativePart NewNativePart(JMFSchema schema);

		/// <summary> Return a List object, allowing modification in style of the Java Collections
		/// API, of the accessed repeated type.
		/// </summary>
		JMFList CreateBoxList(int accessor, object value);

		/// <summary> Return a List object, allowing modification in style of the Java Collections
		/// API, of the accessed repeated type.
		/// </summary>
		JMFList CreateTupleBox(int accessor, object value);
	}
}
