using System;
using System.Collections;

namespace IBM.XMS.Util{
	/// <summary>
	/// Interface representing a set
	/// </summary>
	public interface ISet : ICollection 
	{
		/// <summary>
		/// add an element to the set.
		/// </summary>
		/// <param name="O">object to add</param>
		/// <returns> true if the element was added to the set.  False if the set
		/// already contained this element.</returns>
		Boolean Add(Object O);

		/// <summary>
		/// remove an element from the set if its contained there
		/// </summary>
		/// <param name="O">object to remove</param>
		void Remove(Object O);

		/// <summary>
		/// clear the set
		/// </summary>
		void Clear();

		/// <summary>
		/// Copy all the members of a collection into the set
		/// </summary>
		/// <param name="collection">elements to add to the set</param>
		/// <returns>true of any elements were added, false otherwise</returns>
		Boolean AddAll(ICollection collection);

		/// <summary>
		/// tests whether the set contains the object
		/// </summary>
		/// <param name="O">object to test</param>
		/// <returns> true if contained in the list, false otherwise</returns>
		Boolean Contains(Object O);

		/// <summary>
		/// tests whether the set is empty
		/// </summary>
		/// <returns>whether the set is empty</returns>
		Boolean IsEmpty();

		/// <summary>
		/// test to see whether the set objects are equal
		/// </summary>
		/// <param name="o">set to compare against</param>
		/// <returns>true if the sets are equal, false otherwise</returns>
		Boolean Equals(Object o);
	}
}
