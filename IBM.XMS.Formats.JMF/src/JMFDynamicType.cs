using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The "Dynamic" type is used to model a type that has no fixed
	/// schema. But the actual contents will typically conform to
	/// some schema. The <c>getExpectedType</c> method returns
	/// the schema to which the message is expected, but might not,
	/// actually conform.
	/// 
	/// </summary>
	public interface JMFDynamicType:JMFFieldDef
	{
		/// <summary> The expected type</summary>
		/// <summary> get expected type</summary>
		/// <summary> set expected type</summary>
		JMFType ExpectedType
		{
			get;
			set;
		}

		/// <summary> The schema indicating the expected type</summary>
		JMFSchema ExpectedSchema
		{
			get;
		}
	}
}
