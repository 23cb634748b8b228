using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> This interface represents a repeating field with minimum and maximum bounds.
	/// 
	/// </summary>
	public interface JMFRepeatedType:JMFType
	{
		int MinOccurs
		{
			get;
		}

		int MaxOccurs
		{
			get;
		}

		/// <summary>  Member for the associated ItemType (FieldDef) </summary>
		/// <summary> set ItemType</summary>
		/// <summary> get ItemType</summary>
		JMFType ItemType
		{
			get;
			set;
		}

		/// <summary>  Sets the lower and upper length bounds.  Corresponds to minOccurs and maxOccurs.
		/// </summary>
		/// <param name="minOccurs">
		/// 
		/// </param>
		/// <param name="maxOccurs"> 0x7fffffff or -1 can be used to indicate that there is no
		/// maximum length.
		/// </param>
		void SetBounds(int minOccurs, int maxOccurs);
	}
}
