using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The Java type associated with an <code>EnumType</code> is always
	/// an integer.
	/// 
	/// </summary>
	public interface JMFEnumType:JMFFieldDef
	{
		/// <summary>  an array of values for the enumerator</summary>
		/// <summary> setEnumerators sets the Immutable vector used in the JMFEnumType class</summary>
		string[] Enumerators
		{
			get;
			set;
		}

		/// <summary>  The number of valid enumerators</summary>
		/// <summary> setEnums set the member variable enumsCount in the JMFEnumType class</summary>
		int EnumeratorCount
		{
			get;
			set;
		}
	}
}
