using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> 
	/// This interface describes the functionality of a <code>JMFVariantType</code>.
	/// </summary>
	/// <remarks> 
	/// Variant types are descendents of Box, but there can only be
	/// one variant type in a schema.  This is a requirement put forward
	/// by the JMF working group.
	/// </remarks>
	public interface JMFVariantType:JMFFieldDef
	{
		/// <summary> Returns the number of cases of this variant type</summary>
		int CaseCount
		{
			get;
		}

		/// <summary> Returns true if this is an optional variant type</summary>
		/// <returns> true if the optional variant type
		/// </returns>
		bool IsOptionalData();

		/// <summary> Returns the index'th case in the collection of cases</summary>
		JMFType GetCase(int position);

		/// <summary> Adds the JMFType to this variant type</summary>
		void AddCase(JMFType newCase);

		/// <summary> Returns a schema where this variant type is inside
		/// of an outermost type.
		/// </summary>
		JMFSchema Boxed
		{
			get;
		}

		/// <summary> Returns the accessor of this variant type inside a schema</summary>
		int GetBoxAccessor(JMFSchema schema);

		/// <summary> 
		/// Return the accessor of the box of this variant.
		/// </summary>
		int BoxAccessor
		{
			get;
		}
	}
}
