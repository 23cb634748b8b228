using System;
using Tr = IBM.XMS.Util.Tr;

namespace IBM.XMS.Match.Impl
{
	
	/// <summary> An interning table for selectors.  An instance of this class is
	/// used to manage the interning of selectors.
	/// 
	/// <h3>Design</h3>
	/// Interning tables allow us to share subexpressions.  For example,
	/// if a later subscription inserts a subexpression we've already seen,
	/// then we use the original subexpression instead.  We allow
	/// subexpressions to maintain a running count; we destroy
	/// subexpressions when they are no longer necessary.
	/// 
	/// <p>
	/// Subexpressions are stored in a hash table.  A new instance of a
	/// table is given to the createMatcher method; it is propogated
	/// to instances of {@link ContentMatcher} so they can share
	/// subexpressions.  We'll maintain running counts -- for every subexpression
	/// that is used in a subscription, increment the count.  When we're done,
	/// decrement the count.  If a subscription has multiple instances of
	/// the same subexpression, we don't want to decrement it multiple times
	/// (otherwise, the hashtable will commit suicide and cause us many
	/// problems).
	/// </summary>
	/// <seealso cref="IBM.XMS.Match.Impl.ContentMatcher">
	/// </seealso>
	[Serializable]
	internal sealed class InternTable : System.Collections.Hashtable, IInternTable
	{
		override public void  Clear()
		{
			base.Clear();
			// Ids restart at 1, so id 0 is never handed out.
			this.counter = 1;
		}

		private int counter = 1;
		private const int COUNTER_LIMIT = 10000;
		private const int MIN_REDUCE = 2000;
		
		/// <summary> Gets the next unique id for an interned sub expression.</summary>
		public int NextUniqueId
		{
			get
			{
				// Renumbering happens only after more than 10000 ids and at least 2000 of them out
				// of use, e.g. counter 12500 with 10000 live entries, so the cost is rare and
				// worth it.
				if (this.counter > COUNTER_LIMIT && this.counter - Count >= MIN_REDUCE)
				{
					Compress();
				}
				return this.counter++;
			}
			
		}
		
		/// <summary> Returns the size of the interned table for allocation of the
		/// eval cache.
		/// 
		/// </summary>
		/// <returns> The size required for the eval cache.
		/// </returns>
		public int EvalCacheSize
		{
			get
			{
				// One past the largest id issued, which is enough to index every id into the eval
				// cache.
				return this.counter;
			}
			
		}
		
		/// <summary> Compresses the table and recomputes unique ids to minimize
		/// wasting in eval caches.
		/// 
		/// </summary>
		private void  Compress()
		{
			// Live entries are renumbered densely from 1, so existing eval caches must be prepared
			// again before reuse.
			this.counter = 1;
			System.Collections.IEnumerator it = Values.GetEnumerator();
			while (it.MoveNext())
			{
				ISelector selector = (ISelector) (it.Current);
				selector.UniqueId = this.counter++;
			}
		}
	}
}
