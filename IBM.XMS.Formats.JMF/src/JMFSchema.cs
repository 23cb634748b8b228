using System;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary>  The interface describes the general format of a message.  It exposes methods
	/// that work on a schema within a message in a generic and implementation independent
	/// way.
	/// </summary>
	public interface JMFSchema
	{
		/// <summary>  Whether this schema is used with DMF.  If it isn't, than the
		/// schema is used with JMF which it becomes stricter.
		/// </summary>
		bool IsDMF
		{
			get;
		}

		/// <summary>  Returns the number of accessors
		/// 
		/// </summary>
		int AccessorCount
		{
			get;
		}

		/// <summary>  Java object describing the types within this schema
		/// 
		/// </summary>
		JMFType JMFType
		{
			get;
		}

		/// <summary>  ID can return zero if and only if this schema is for DMF.
		/// 
		/// </summary>
		long ID
		{
			get;
		}

		/// <summary>  The value used for non long schema IDs if an arbitrary type is allowed.
		/// 
		/// </summary>
		object LongID
		{
			get;
		}

		System.String Name
		{
			get;
		}

		/// <summary>  Return a byte array representing the schema.
		/// 
		/// </summary>
		/// <returns> a byte array representing the schema
		/// </returns>
		byte[] ToByteArray();

		/// <summary>  Given a named message element as defined in the schema return an accessor.
		/// 
		/// </summary>
		/// <param name="name">the message element name
		/// </param>
		/// <returns> the accessor relating to the name or -1 if the name is not present.
		/// </returns>
		int GetAccessor(System.String name);

		/// <summary>  Given a accessor and a name of a Variant type case return that cases index, -1
		/// is returned if the name is not present or the accessor does not relate to a Variant type.
		/// 
		/// </summary>
		/// <param name="accessor">the accessor of the message element containing the Variant type
		/// </param>
		/// <param name="name">the message element name
		/// </param>
		/// <returns> the index of the naemd case or -1
		/// </returns>
		int GetCaseIndex(int accessor, System.String name);

		/// <summary>  Return the path name in the form A.0.1.B for an element nested down another
		/// compound type.
		/// 
		/// </summary>
		/// <param name="accessor">the accessor of the desired element
		/// </param>
		/// <returns> the path name of the requested element
		/// </returns>
		System.String GetPathName(int accessor);

		/// <summary>  Return the path name in the form A.0.1.B for a message element
		/// 
		/// </summary>
		/// <param name="type">the type to get a path name of relative to the schema
		/// </param>
		/// <returns> the path name or null if the type is not a member of this schema
		/// </returns>
		System.String GetPathName(JMFType type);

		/// <summary>  Any subclass of FieldDef, which is accessed by an non-negative index.
		/// 
		/// </summary>
		/// <param name="accessor">
		/// 
		/// </param>
		/// <returns>
		/// </returns>
		JMFFieldDef GetFieldDef(int accessor);
	}
}
