namespace IBM.XMS.Util{
	/// <summary>
	/// Normally, poolmanager will re-use objects as they are available and
	/// added into the pool.  However, if an object implements IPooledObject,
	/// then AttemptToPoolNotification will be called before attempting to add
	/// an object to a pool and RemovedFromPoolNotification will be called after
	/// completing the add (for some reason, the name is different).<br/>
	/// <br/>
	/// AttemptToPoolNotification may return false, if the object shouldn't be added
	/// to the pool (for whatever reason).
	/// </summary>
	public interface IPooledObject
	{
		/// <summary>
		/// Called before an object is added to a pool
		/// </summary>
		void AttemptToPoolNotication ();

		/// <summary>
		/// called after an object has been removed from a pool.
		/// </summary>
		void RemovedFromPoolNotification ();
	}
}
