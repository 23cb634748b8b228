using System;

namespace IBM.XMS.Util{
	/// <summary>
	/// Hooks around the pool manager's get and release steps. They let a policy supply objects,
	/// replace them, or track state.
	/// </summary>
	public interface IPoolManagerPolicy
	{
		/// <summary>
		/// Called when PoolObject is about to check the pool for 
		/// an available instance.
		/// </summary>
		/// <returns>
		/// Should return <i>null</i>, or an Object.  If an object
		/// is returned PoolObject will immediatly return this object
		/// back to the caller.
		/// </returns>
		/// <remarks>
		/// Allows the policy to create new objects or return existing
		/// object as appropriate
		/// </remarks>
		Object PreCheckPoolsForObject ();

		/// <summary>
		/// Called when all pools have been checked for an object, and
		/// one has not been found.
		/// </summary>
		/// <returns>
		/// An object to return to the calling thread...  normally, <i>null</i>.
		/// </returns>
		Object NoObjectsAvailable ();

		/// <summary>
		/// called after RemoveObjectFromPool has been called.  May be 
		/// used by a policy to maintain internal state, such as reaching
		/// the end of available objects.
		/// </summary>
		void PostRemoveObjectFromPool ();

		/// <summary>
		/// called before an object is actually added to a pool.
		/// </summary>
		/// <returns>
		/// returns the Object that should actually be added into
		/// the object pool...  if a policy wants to return all objects, by 
		/// reseting them, it can do so here, or implement RemovedFromPoolNotification
		/// to do that same on inital release.
		/// </returns>
		Object PrePoolObject (Object o);

		/// <summary>
		/// called after an object has actually been added to the pool.
		/// </summary>
		void PostPoolObject ();
	}
}
