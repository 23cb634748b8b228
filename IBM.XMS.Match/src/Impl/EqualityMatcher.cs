using System;
using Tr = IBM.XMS.Util.Tr;
using TraceComponent = IBM.XMS.Util.TraceComponent;

namespace IBM.XMS.Match.Impl
{
	
	/// <summary> Equality matcher.  Implements testing for selectors that are
	/// conjunctions of tests of the form 'attribute == literalValue'.
	/// </summary>
	/// <seealso cref="IBM.XMS.Match.Impl.ContentMatcher">
	/// </seealso>

	internal class EqualityMatcher : SimpleMatcher
	{
		private const int INITIAL_CHILDREN_CAPACITY = 8;

		private System.Collections.IDictionary children;
		private bool cacheing;

		/// <summary> Constructor.</summary>

		internal EqualityMatcher(Identifier id) : base(id)
		{
		}

		/// <returns> true if this matcher has no tests for messages going down
		/// this path in the matcher tree, false otherwise.
		/// </returns>

		internal override bool IsEmpty
		{
			get
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "IsEmpty");
				}
				// Empty only when the base has nothing and no equality child remains.
				bool result = base.IsEmpty && !HaveEqualityMatches;
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "IsEmpty", result);
				}
				return result;
			}
		}

		/// <summary> Sets whether this matcher should use caches for selector values.</summary>

		internal virtual bool Cacheing
		{
			set
			{
				this.cacheing = value;
			}
		}

		/// <summary> Implementations of {@link ContentMatcher} should call
		/// this method to decide how to handle Puts involving
		/// their tests.  Presently this class handles stuff
		/// of the form <code>'attribute = literalValue'</code>.
		/// 
		/// </summary>
		/// <param name="selector">The current selection criteria being examined
		/// for this matcher.
		/// </param>
		/// <param name="obj">The MatchTarget to place at this subtree.
		/// </param>
		/// <param name="subExpr">The current collection of interned sub expressions.
		/// </param>
		/// <seealso cref="IBM.XMS.Match.Impl.EqualityMatcher.HandleEqualityPut">
		/// </seealso>

		internal override void  HandlePut(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandlePut", new object[]{test, selector, obj, subExpr});
			}

			object val = test.Value;

			// An equality test needs a literal, and a null value could not serve as a hashtable
			// key.
			if (val == null)
			{
				throw new System.InvalidOperationException();
			}

			// Handle "=" relation...
			this.HandleEqualityPut(val, selector, obj, subExpr);

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "HandlePut");
			}
		}

		internal virtual void  HandleEqualityPut(object val, IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleEqualityPut", new object[]{val, selector, obj, subExpr});
			}

			// One child matcher per distinct literal value; the table is created lazily on the
			// first put.
			ContentMatcher oldNext = (ContentMatcher) (this.children == null ? null : this.children[val]);
			ContentMatcher next = NextMatcher(selector, oldNext);
			
			// The table is written only when NextMatcher returns a different matcher, so an
			// existing child is reused in place.
			if (next != oldNext)
			{
				if (this.children == null)
				{
					// create small hashtabe for children
					this.children = new System.Collections.Hashtable(INITIAL_CHILDREN_CAPACITY);
				}
				this.children[val] = next;
			}
			
			next.Put(selector, obj, subExpr);

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "HandleEqualityPut");
			}
		}

		/// <summary> Implementations of {@link ContentMatcher} should call
		/// this method to decide how handle Gets involving
		/// their tests of the form
		/// <code>attribute = literalValue</code>.
		/// 
		/// </summary>
		/// <param name="val">The {@link IMatchSpaceKey} attribute value.
		/// </param>
		/// <param name="msg">The {@link IMatchSpaceKey} associated with this message.
		/// </param>
		/// <param name="cache">
		/// @param cache
		/// </param>
		/// <param name="result">
		/// @param result
		/// </param>
		/// <seealso cref="EqualityMatcher.HandleEqualityGet"></seealso>
		/// <seealso cref="EvalCacheImpl">
		/// </seealso>

		internal override void  HandleGet(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleGet", new object[]{val, msg, cache, result});
			}

			// Handle "=" relation...
			this.HandleEqualityGet(val, msg, cache, result);

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "HandleGet");
			}
		}
		
		internal virtual void  HandleEqualityGet(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleEqualityGet", new object[]{val, msg, cache, result});
			}

			if (this.children == null)
			{
				return ;
			}
			
			// Only the child for the message's own value is searched, so the lookup costs one hash
			// probe whatever the number of literals.
			ContentMatcher next = (ContentMatcher) this.children[val];
			if (next != null)
			{
				next.Get(null, msg, cache, result);
			}

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "HandleEqualityGet");
			}
		}

		/// <summary> Implementations of {@link ContentMatcher} should call
		/// this method to decide how to handle Removes involving
		/// their tests.  Presently this class handles stuff
		/// of the form <code>'attribute == literalValue'</code>.
		/// 
		/// </summary>
		/// <param name="selector">The current selection criteria being examined
		/// for this matcher.
		/// </param>
		/// <param name="obj">The MatchTarget to remove from this subtree.
		/// </param>
		/// <param name="subExpr">The current collection of interned sub expressions.
		/// </param>
		/// <param name="parentId">
		/// </param>
		/// <seealso cref="EqualityMatcher.HandleEqualityRemove">
		/// </seealso>
		
		internal override void  HandleRemove(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleRemove", new object[]{test, selector, obj, subExpr});
			}

			object val = test.Value;

			if (val == null)
			{
				throw new System.InvalidOperationException();
			}

			// Handle "=" relation...
			this.HandleEqualityRemove(val, selector, obj, subExpr, parentId);

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "HandleRemove");
			}
		}

		internal virtual void  HandleEqualityRemove(object val, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "HandleEqualityRemove", new object[]{val, selector, obj, subExpr});
			}

			// The literal must already have been put; a missing key leaves oldNext null and the
			// call throws.
			ContentMatcher oldNext = (ContentMatcher) this.children[val];
			ContentMatcher next = oldNext.Remove(selector, obj, subExpr, this.ordinalPosition);
			
			// A null result means the child subtree emptied, so its key is dropped; a different
			// result replaces the child.
			if (next == null)
			{
				this.children.Remove(val);
			}
			else if (next != oldNext)
			{
				this.children[val]=next;
			}

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "HandleEqualityRemove");
			}
		}
		
		/// <returns> true if there are children.
		/// </returns>

		internal virtual bool HaveEqualityMatches
		{
			get
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "HaveEqualityMatches");
				}
				bool result = this.children != null && this.children.Count != 0;
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "HaveEqualityMatches", result);
				}
				return result;
			}
		}

		/// <summary> If this instance, i.e., equality (of) matcher, or an existing
		/// <code>oldMatcher</code> is not suitable for the next matcher,
		/// then this method returns an appropriate (new) matcher
		/// given the left-over (residual) <code>selector</code>.
		/// 
		/// </summary>
		/// <param name="selector">The selector not yet examined.
		/// </param>
		/// <param name="oldMatcher">An existing matcher, possibly <code>null</code>.
		/// </param>
		/// <returns> An appropriate <code>ContentMatcher</code>.
		/// </returns>
		
		internal override ContentMatcher NextMatcher(IConjunction selector, ContentMatcher oldMatcher)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "NextMatcher", new object[]{"selector: " + selector + ", oldMatcher: " + oldMatcher});
			}
			ContentMatcher result;
			
			// With caching on, each new child is wrapped in a CacheingMatcher at this position; an
			// existing child is kept, since it was wrapped when it was created.
			if (! this.cacheing)
			{
				result = base.NextMatcher(selector, oldMatcher);
			}
			else if (oldMatcher == null)
			{
				result = new CacheingMatcher(this.ordinalPosition, base.NextMatcher(selector, null));
			}
			else
			{
				result = oldMatcher;
			}

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "NextMatcher", result);
			}
			return result;
		}

		private static readonly TraceComponent tc = Tr.Register(typeof(EqualityMatcher), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");
	}
}
