using System;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The interface <c>JMFType</c> is defines an element in a schema.  A schema
	/// consists of a tree of <c>JMFType</c> objects.
	/// 
	/// </summary>
	public interface JMFType
	{
		/// <summary> The <code>JMFFrame.Field</code> variable.
		/// 
		/// </summary>
		/// <summary> set FeatureName</summary>
		/// <summary> get FeatureName</summary>
		System.String FeatureName
		{
			get;
			set;
		}


		/// <summary> 
		/// Valid for all getters, <code>true</code> if this field is referenceable.
		/// 
		/// </summary>
		/// <summary> 
		/// Valid for all setters, if boolean param is true then make this field
		/// referenceable.
		/// </summary>
		bool Referenceable
		{
			get;
			set;
		}


		/// <summary> Returns the position of this type within its siblings</summary>
		int SiblingPosition
		{
			get;
		}

		/// <summary> Returns the parent of this element in the schema
		/// 
		/// </summary>
		/// <returns> the parent of this element
		/// </returns>
		JMFType Parent
		{
			get;
		}


		/// <summary>  An association object, but really only a String object, intended for use with
		/// to allow callers to optionally bind implementation objects to each element of
		/// schema.  It is up to the caller to coordinate with the IBM supplied schema compiler
		/// the form of this object; for example the method in this interface may be used to
		/// weakly bind a JavaBean to the element.
		/// </summary>
		/// <summary> set Association</summary>
		/// <summary> get Association</summary>
		System.Object Association
		{
			get;
			set;
		}

		bool IsDMF
		{
			get;
			set;
		}

		/// <summary>  Set the priority
		/// 
		/// </summary>
		/// <param name="NewPriority">
		/// 
		/// </param>
		void SetPriority(int NewPriority);

		/// <summary> Walks down the schema looking for the template Field Definition.
		/// 
		/// </summary>
		/// <param name="type">
		/// </param>
		void UpdateAssociations(JMFType type);
	}
}
