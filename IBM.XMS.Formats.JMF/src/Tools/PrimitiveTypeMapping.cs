/*
 * Looks up the type code for a primitive type name, using one table for JMF schema text and a
 * separate table for DMF names. Both tables are filled once, in the static constructor, from the
 * paired name/code arrays. An unknown name gives -1 rather than an exception, and the parser
 * relies on that to tell a type name from a field name.
 */
using System;
using System.Collections;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Tools
{
	internal class PrimitiveTypeMapping
	{
		internal const TypeCodeType NOCODE = (TypeCodeType) (- 1);
		private static readonly TraceComponent tc;
		/// <summary>
		/// Static field initializers run before this body, whatever their position in the class, so
		/// both arrays are already filled here; Hashtable.Add throws on a repeated name, so each
		/// name may appear only once per array.
		/// </summary>
		static PrimitiveTypeMapping()
		{
			tc = Tr.Register(typeof(PrimitiveTypeMapping), TraceConstants.MSG_GROUP, TraceConstants.MSG_BUNDLE);

			mappings = new System.Collections.Hashtable();
			dmfMappings = new System.Collections.Hashtable();
			int length;
			int i;
			int ii;
			
			length = MAPPINGSARRAY.GetLength(0);
			for (i = 0; i < length; i++)
			{
				mappings.Add(MAPPINGSARRAY[i, 0], MAPPINGSARRAY[i, 1]);
			}

			length = DMFMAPPINGSARRAY.GetLength(0);
			for (ii = 0; ii < length; ii++)
			{
				dmfMappings.Add(DMFMAPPINGSARRAY[ii, 0], DMFMAPPINGSARRAY[ii, 1]);
			}
		}
		
		/// <summary>  Map of string to object values.
		/// </summary>
		private static Hashtable mappings;

		/// <summary>  Map of string to object values for DMF primitives.
		/// </summary>
		private static Hashtable dmfMappings;

		/// <summary>
		/// "char" and "unsignedShort" both give CHAR; the keys are case-sensitive, so "String"
		/// finds nothing here.
		/// </summary>
		private static readonly System.Object[,] MAPPINGSARRAY = new System.Object[, ] {
				{ "boolean", TypeCodeType.BOOLEAN},
				{ "byte", TypeCodeType.BYTE},
				{ "byte8", TypeCodeType.BYTE8},
				{ "byte12", TypeCodeType.BYTE12},
				{ "decimal", TypeCodeType.DECIMAL},
				{ "short", TypeCodeType.SHORT},
				{ "char", TypeCodeType.CHAR},
				{ "unsignedShort", TypeCodeType.CHAR},
				{ "int", TypeCodeType.INT},
				{ "long", TypeCodeType.LONG},
				{ "float", TypeCodeType.FLOAT},
				{ "double", TypeCodeType.DOUBLE},
				{ "string", TypeCodeType.STRING},
				{ "dateTime", TypeCodeType.DATETIME},
				{ "hexBinary", TypeCodeType.BINARY},
				{ "anySimpleType", TypeCodeType.ANYSIMPLETYPE},
				{ "QName", TypeCodeType.QNAME}
			};
		/// <summary>
		/// The DMF names use different spellings and case, such as "String", "ByteArray" and
		/// "Object", and only this table yields OBJECT.
		/// </summary>
		private static readonly System.Object[, ] DMFMAPPINGSARRAY = new System.Object[, ]{{"boolean", TypeCodeType.BOOLEAN}, {"byte", TypeCodeType.BYTE}, {"short", TypeCodeType.SHORT}, {"char", TypeCodeType.CHAR}, {"int", TypeCodeType.INT}, {"long", TypeCodeType.LONG}, {"float", TypeCodeType.FLOAT}, {"double", TypeCodeType.DOUBLE}, {"String", TypeCodeType.STRING}, {"ByteArray", TypeCodeType.BINARY}, {"Object", TypeCodeType.OBJECT}};
		
		
		
		/// <summary>
		/// Returns -1 (the value of NOT_SET and NOCODE) for unknown names, such as "Object" or
		/// "String".
		/// </summary>
		internal static TypeCodeType GetCode(System.String name)
		{
			System.Object value = mappings[ name];
			
			if (value != null)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "The type code for " + name + " is " + value, new object[0]);
				return (TypeCodeType) value;
			}
			else
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "No type code was found for " + name + "; returning NOCODE" + value, new object[0]);
				return (TypeCodeType) (- 1);
			}
		}
		
		/// <summary>
		/// Same lookup against the DMF table: "Object" gives OBJECT, while "string" gives -1.
		/// </summary>
		internal static TypeCodeType GetDMFCode(System.String name)
		{
			System.Object value = dmfMappings[ name];
			
			if (value != null)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "The type code for " + name + " is " + value, new object[0]);
				return (TypeCodeType) value;
			}
			else
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "No type code was found for " + name + "; returning NOCODE" + value, new object[0]);
				return (TypeCodeType) (- 1);
			}
		}
	}
}
