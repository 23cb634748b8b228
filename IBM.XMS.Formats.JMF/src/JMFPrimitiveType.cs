using System;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{


	/// <summary>  
	/// This interface represents a primitive type within a schema.
	/// </summary>
	public interface JMFPrimitiveType:JMFFieldDef
	{
		/// <summary>  TypeCode for this primitive type. 
		/// </summary>
		/// <summary> set TypeCode</summary>
		/// <summary> get TypeCode</summary>
		TypeCodeType TypeCode
		{
			get;
			set;
		}

		/// <summary>  XSDTypeName for this primitive type. 
		/// </summary>
		/// <summary> set XSD type name</summary>
		/// <summary> get XSD type name</summary>
		string XSDTypeName
		{
			get;
			set;
		}

		/// <summary>  
		/// Java class to which encoded types can contain.  This method
		/// always returns a non-null <code>Class</code>, Null should not be confused
		/// with non-containment.
		/// </summary>
		System.Type JavaClass
		{
			get;
		}

		/// <summary> Return the length of the Java class.
		/// 
		/// </summary>
		/// <returns> the length of the Java class.
		/// 
		/// </returns>
		int JavaClassSize
		{
			get;
		}
	}
}
