using System;
using IBM.XMS.Match;

namespace IBM.XMS.Match {
	/// <summary> An EvalCache allows reuse of already evaluated expression values
	/// within a match. It is meant for use with tests that may be heavyweight
	/// to evaluate.Groups of semantically identical tests within a matchspace
	/// may sometimes be converted to use the same object. Such groups can be
	/// identified and assigned common cache ids by the matchspace preprocessing
	/// mechanism. If that is so set up then the store method of this interface
	/// will be used to store the result of evaluating a given expression.
	/// The match machiner will subsequently use the fetch method to reuse the
	/// result of a test in which the same object occurs (or would occur).
	/// 
	/// </summary>
	public interface IEvalCache {
		/// <summary> This method is called by the match machine to indicate the
		/// size of the cache that is required. This is determined by the
		/// largest cache id assigned to the root id DVs in this space. If
		/// no caching is required then this method will not be invoked.
		/// 
		/// </summary>
		/// <param name="size">total number of slots to allocate in the cache (0 - size-1)
		/// </param>
		void PrepareCache(int size);

		/// <summary> This method is used by the match machine to indicate that a
		/// given value should be stored for later use.
		/// 
		/// </summary>
		/// <param name="id">the id of the storage slot to put the value into
		/// </param>
		/// <param name="val">the object to be stored
		/// </param>
		void SaveExprValue(int id, Object val);

		/// <summary> This method is used by the match machine to indicate that it
		/// would like to fetch a value which has been previously stored.
		/// 
		/// </summary>
		/// <param name="id">the id of the storage slot to fetch;
		/// </param>
		Object GetExprValue(int id);
	}

	/// <summary>
	/// Holds the shared no-op cache, for callers that need an IEvalCache but want no caching.
	/// </summary>
	internal struct EvalCache_Fields
	{
		/// <summary>
		/// An EvalCache that stores nothing.
		/// </summary>
		public static readonly IEvalCache DUMMY = new DummyEvalCache();
	}

	/// <summary>
	/// Stores nothing and always answers null, so every fetch acts as a cache miss and the caller
	/// must evaluate the expression again.
	/// </summary>
	internal class DummyEvalCache : IEvalCache
	{
		public virtual void PrepareCache(int size)
		{
		}

		public virtual Object GetExprValue(int id)
		{
			return null;
		}

		public virtual void SaveExprValue(int id, Object val)
		{
		}
	}
}
