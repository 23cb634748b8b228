using System;
using Tr = IBM.XMS.Util.Tr;
using TraceComponent = IBM.XMS.Util.TraceComponent;

namespace IBM.XMS.Match.Impl
{
	
	/// <summary> Default implementation of the EvalCache interface.  Uses simple arrays
	/// to hold values.
	/// 
	/// </summary>
	/// <seealso cref="IBM.XMS.Match.Impl.IEvalCache">
	/// </seealso>
	
	internal class EvalCacheImpl:IEvalCache
	{
		
		internal int[] cacheTag;
		internal object[] cacheValue;
		internal int generation = 1;
		
		/// <summary> Prepares this cache for expression evaluation.</summary>

		public virtual void  PrepareCache(int size)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "PrepareCache", new object[]{"size: " + size});
			}

			// Generation counter increment scheme uses a (non
			// thread-safe!) int to avoid array re-allocations.
			int curSize = (this.cacheTag == null) ? 0 : this.cacheTag.Length;
			if (size <= curSize)
			{
				// no allocation
				if (this.generation == System.Int32.MaxValue)
				{
					this.generation = 1;

					for (int i = 0; i < this.cacheTag.Length; i++)
					{
						this.cacheTag[i] = 0;
					}
				}
				else
				{
					++ this.generation;
				}
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "PrepareCache");
				}
				return ;
			}
			
			// Doubling leaves room to grow: a request for 50 entries allocates 100, so later
			// requests up to 100 need no new arrays.
			this.cacheTag = new int[2 * size];
			this.cacheValue = new object[2 * size];
			this.generation = 1;

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "PrepareCache");
			}
		}
		
		
		/// <summary> Gets the latest value of the expression.</summary>
		public virtual object GetExprValue(int id)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "GetExprValue", new object[]{"id: " + id});
			}

			object result = null;
			// A stale tag yields null, which callers treat as not yet computed.
			if (this.cacheTag[id] == this.generation)
			{
				result = this.cacheValue[id];
			}

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "GetExprValue", new object[]{"result: " + result});
			}
			return result;
		}
		
		/// <summary> Saves the value of an expression evaluation.</summary>
		public virtual void SaveExprValue(int id, object val)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "SaveExprValue", new object[]{"id: " + id + ",value: " + val});
			}

			this.cacheTag[id] = this.generation;
			this.cacheValue[id] = val;

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "SaveExprValue");
			}
		}
		
		private static readonly TraceComponent tc = Tr.Register(typeof(EvalCacheImpl), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");
	}
}
