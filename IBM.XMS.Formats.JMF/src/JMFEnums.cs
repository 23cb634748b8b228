using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{

	/// <summary>  
	/// FieldPriority specifies the priority given to each field.
	/// Each Field Descriptor's priority can be set by calling 
	/// FieldDef.
	/// 
	/// Higher priority fields are appear earlier in the encoded message 
	/// than lower priority fields.
	/// </summary>
	public enum FieldPriority
    {
        /// <summary>
        /// Priorities must be in the range 0 to 9.
        /// 
        /// Priority zero is the highest.
        ///
        /// Default priority of a Field Descriptor.
        /// </summary>
        Default = 2
	}

	/// <summary>  Type code enumeration for schema primitive types.  The enumeration
	/// constant values are defined by the JMF specification. 
	/// </summary>
	public enum TypeCodeType
	{
		/// <summary>
		/// No type code: what the name lookups of the schema parsers return for an unknown name.
		/// </summary>
		NOT_SET = -1,

		/// <summary>
		/// These values are part of the encoding and must not be renumbered.
		/// </summary>
		BOOLEAN = 1,
		BYTE = 2,
		SHORT = 3,
		CHAR = 4,
		INT = 5,
		LONG = 6,
		FLOAT = 7,
		DOUBLE = 8,
		STRING = 9,

		DECIMAL = 10,
		DATETIME = 11,
		BINARY = 12,
		ANYSIMPLETYPE = 13,
		BIGINTEGER = 14,
		IDREF = 15,
		SIMPLELIST = 16,
		BYTE8 = 17,
		BYTE12 = 18,
		QNAME = 19,
		OBJECT = 20

	}
}
