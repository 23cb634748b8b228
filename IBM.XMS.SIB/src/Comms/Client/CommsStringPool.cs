namespace IBM.XMS.SIB.Comms.Client
{
	using System;

	using IBM.XMS;

	using IBM.XMS.Util;


	/// <summary>
	/// This class creates a pool of CommsString objects for a particular
	/// conversation state. The pool will be maintained in a ObjectPool
	/// </summary>
	class CommsStringPool
	{
		/// <summary>
		/// At most this many released strings are kept for reuse.
		/// </summary>
		private const int MAX_POOLED_OBJECTS = 10;

		/// <summary>
		/// Pool containing any *unused* Objects of this pool
		/// </summary>
		private ObjectPool pool_;

		private static readonly TraceComponent tc = Tr.Register(typeof(ConnectionProxy), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

		public CommsStringPool()
		{
			pool_ = new ObjectPool("CommsStringPool_" + this, MAX_POOLED_OBJECTS);
		}

		/// <summary>
		/// Gets a CommsString object. The object will be removed from the ObjectPool.
		/// If the ObjectPool is empty, a new CommsString object will be returned.
		/// </summary>
		public CommsString GetCommsString()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetCommsString()");

			CommsString commsString =null;
            // Only the pool access is locked; creating a new string on an empty pool happens
            // outside the lock.
            lock (this)
			{
				commsString = (CommsString) pool_.Remove();
			}

			if (commsString == null)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "GetCommsString(): ObjectPool (" + pool_.Name + ") EMPTY.  Creating new CommsString.");
				commsString = new CommsString();
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "GetCommsString()");
			return commsString;
		}

		/// <summary>
		/// Returns a CommsString object to the Object pool.
		/// The String of the CommsString is reset to null before it is pooled.
		/// </summary>
		/// <param name="commsString">The CommsString object to be returned to object pool</param>
		public void ReturnCommsString(CommsString commsString)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReturnCommsString()");
			if (commsString == null)
				throw new System.ArgumentNullException("commsString");
			// The string is cleared before pooling so the next user does not see the previous
			// value, such as a password.
			commsString.String = null;
            // The pool is bounded at MAX_POOLED_OBJECTS.
            lock (this)
			{
				pool_.Add(commsString);
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReturnCommsString()");
		}
	}
}
