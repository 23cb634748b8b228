using System;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary>  
	/// Type code enumeration for schema primitive types.  The enumeration
	/// constant values are defined by the JMF specification. 
	/// </summary>
	internal enum DMFTypeCodeType
	{
		/// <summary>
		/// Codes of zero and below are DMF-only kinds; the positive codes match the TypeCodeType
		/// primitives with the same values.
		/// </summary>
		SCHEMA = 0,
		DYNAMIC = - 1,
		STRING = - 2,
		OBJECT = - 3,
		BYTEARRAY = - 4,

		BOOLEAN = 1,
		BYTE = 2,
		SHORT = 3,
		CHAR = 4,
		INT = 5,
		LONG = 6,
		FLOAT = 7,
		DOUBLE = 8
	}
}
