using System;

namespace IBM.XMS.Util{
	/// <summary>
	/// interface for a PoolManager.<br/><br/>
	/// 
	/// Only to be accessed by PoolManager.  All methods are called when holding
	/// onto the poolmanager instance lock.
	/// </summary>
	/// 
	public interface IPool{
		
		/// <summary>
		/// Stick an object in a pool
		/// </summary>
		/// <param name="obj">the object to try and put in the pool</param>
		/// <returns>true if the object put in the pool, false otherwise</returns>
		Boolean Add(Object obj);
		

		/// <summary>
		/// Remove an object from the pool
		/// </summary>
		/// <returns>an object from the pool or null if none available</returns>
		Object Remove();
		

		/// <summary>
		/// </summary>
		/// <value>
		/// The name of the pool.
		/// </value>
		String Name{get;}

		/// <summary>
		/// </summary>
		/// <value>
		/// the number of objects currently in the pool
		/// </value>
		int Count{get;}

		/// <summary>
		/// </summary>
		/// <value>
		/// the maximum number of objects this pool can ever hold
		/// </value>
		int MaxObjects{get;}

	}
}
