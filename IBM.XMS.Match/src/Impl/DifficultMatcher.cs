/*
 * Keeps match targets whose remaining tests this node cannot route by simple tests, and hands
 * selectors that still have simple tests to the base matcher. Targets with no residual expression
 * go in one list that every Get returns. Targets with a residual are grouped by the interned
 * residual, in the parallel lists roots and objs, where the residual at index i guards the targets
 * at objs[i]. Get evaluates each residual against the message and then always continues into the
 * base matcher. Remove undoes Put and hands back vacantChild once this node holds nothing, so the
 * caller can drop it.
 */
using System;
using Tr = IBM.XMS.Util.Tr;
using TraceComponent = IBM.XMS.Util.TraceComponent;

namespace IBM.XMS.Match.Impl
{
	
	/// <summary> Matcher for selectors whose remaining tests cannot be handled by
	/// the simple matchers.  Residual expressions are evaluated one by one
	/// against each message; targets without residual are always matched.
	/// </summary>
	/// <seealso cref="IBM.XMS.Match.Impl.ContentMatcher">
	/// </seealso>

	internal sealed class DifficultMatcher : ContentMatcher
	{
		private const int INIT_MTTL_SIZE = 0;

		/// <summary>
		/// Kept index-aligned with objs: entries are added together in Put and removed together in
		/// Remove.
		/// </summary>
		internal System.Collections.IList roots;
		internal System.Collections.IList objs;
		/// <summary>
		/// Targets returned for every message, including when Get receives a null msg.
		/// </summary>
		internal MatchTargetTypeList alwaysMatch;

		/// <summary> Constructor.</summary>

		public DifficultMatcher(int pid) : base(pid)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "DifficultMatcher", new object[]{"pid", pid});
			}

			this.roots = new System.Collections.ArrayList(2);
			this.objs = new System.Collections.ArrayList(2);
			this.alwaysMatch = new MatchTargetTypeList();

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "DifficultMatcher");
			}
		}

		internal override void  Put(IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "Put", new object[]{selector, obj, subExpr});
			}

			// A selector qualifies here only if none of its simple tests lies past this matcher's
			// ordinal position; otherwise the base matcher routes it further.
			if (selector == null || NoEligibleTests(selector))
			{
				ISelector residual = (selector == null) ? null : selector.Residual;
				MatchTargetTypeList targets;
				if (residual == null)
				{
					targets = this.alwaysMatch;
				}
				else
				{
					// Interning first means an equal residual registered earlier is found by
					// IndexOf and shares its target list.
					residual = residual.Intern(subExpr);
					// Static and overwritten on every residual Put, so it holds the intern table
					// size at the latest such call.
					totalDifficultEntries = subExpr.Count;
					int index = this.roots.IndexOf(residual);
					if (index == -1)
					{
						MatchTargetTypeList newList = new MatchTargetTypeList();
						targets = newList;
						this.objs.Add(newList);
						this.roots.Add(residual);
					}
					else
					{
						targets = (MatchTargetTypeList) this.objs[index];
					}
				}
				targets.AddTarget(obj);
			}
			else
			{
				base.Put(selector, obj, subExpr);
			}

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "Put");
			}
		}

		/// <returns> true if the selector has no simple tests beyond this
		/// matcher's ordinal position.
		/// </returns>

		private bool NoEligibleTests(IConjunction selector)
		{
			for (int i = 0; i < selector.SimpleTests.Length; i++)
			{
				// Tests at or before this position count as already handled upstream.
				if (selector.SimpleTests[i].Identifier.OrdinalPosition > this.ordinalPosition)
				{
					return false;
				}
			}
			return true;
		}

		internal override void  Get(object rootVal, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "Get", new object[]{"msg: " + msg + ", result: " + result});
			}

			// Always-match targets are added before, and independently of, any residual
			// evaluation.
			System.Collections.IList[] lists = this.alwaysMatch.lists;
			if (lists.Length > 0)
			{
				result.AddObjects(lists);
			}

			if (msg != null)
			{
				int count = this.roots.Count;
				for (int i = 0; i < count; i++)
				{
					object val = Matching.Evaluator.Eval((ISelector) this.roots[i], msg, cache, false);
					// A null evaluation result counts as no match; only a boxed true adds the
					// targets.
					if (val != null && (bool) val)
					{
						MatchTargetTypeList targets = (MatchTargetTypeList) this.objs[i];
						lists = targets.lists;
						if (lists.Length > 0)
						{
							result.AddObjects(lists);
						}
					}
				}
			}

			// Runs whether or not any residual matched.
			base.Get(null, msg, cache, result);

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "Get");
			}
		}

		internal override ContentMatcher Remove(IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "Remove", new object[]{"selector: " + selector + ", object: " + obj});
			}

			if (this.objs == null)
			{
				throw new System.InvalidOperationException();
			}

			if (selector == null || NoEligibleTests(selector))
			{
				int count = this.objs.Count;
				bool found = false;
				// Stops at the first list that holds the target, so the RemoveAt calls below never
				// disturb an index still to be visited.
				for (int i = 0; !found && i < count; i++)
				{
					MatchTargetTypeList targets = (MatchTargetTypeList) this.objs[i];
					found = targets.DeleteTarget(obj);
					if (found)
					{
						ISelector root = (ISelector) this.roots[i];
						if (root == null)
						{
							throw new System.InvalidOperationException();
						}
						// Releases this selector's hold on the shared residual in the intern
						// table.
						root.Unintern(subExpr);
						// Count is the number of type slots, and it reaches zero only when every
						// type list is empty, because DeleteTarget trims trailing empty slots.
						if (targets.Count == 0)
						{
							this.objs.RemoveAt(i);
							this.roots.RemoveAt(i);
						}
					}
				}

				if (!found)
				{
					found = this.alwaysMatch.DeleteTarget(obj);
					if (!found)
					{
						// A target found neither under a residual nor in alwaysMatch was never put
						// here.
						throw new System.InvalidOperationException();
					}
				}
			}
			else
			{
				base.Remove(selector, obj, subExpr, this.ordinalPosition);
			}

			ContentMatcher result = this;
			if (this.roots.Count == 0 && this.alwaysMatch.Count == 0)
			{
				// May be null; EqualityMatcher's removal then drops its child entry, or stores
				// this successor in place of this node.
				result = this.vacantChild;
			}

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "Remove", new object[]{"result: " + result});
			}
			return result;
		}

		internal override bool HasTests
		{
			get
			{
				// Always-match targets alone do not count as tests.
				return this.roots.Count > 0 || this.vacantChild != null;
			}
		}

		private static readonly TraceComponent tc = Tr.Register(typeof(DifficultMatcher), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");

		public static int totalDifficultEntries = 0;

		/// <summary> Holds match targets in one list per target type.</summary>

		internal class MatchTargetTypeList
		{
			/// <summary>
			/// Indexed by target Type; a slot is null when that type has no targets, and after
			/// AddTarget or DeleteTarget the last slot is never null.
			/// </summary>
			internal System.Collections.IList[] lists;

			internal MatchTargetTypeList()
			{
				this.lists = new System.Collections.IList[0];
			}

			public void  AddTarget(MatchTarget t)
			{
				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Entry(DifficultMatcher.tc, "AddTarget", new object[]{"target: " + t});
				}

				int type = t.Type;
				Resize(type);
				if (this.lists[type] == null)
				{
					this.lists[type] = new System.Collections.ArrayList(2);
				}
				// Each target records its own position, so DeleteTarget can find it without a
				// search.
				t.Index = this.lists[type].Count;
				this.lists[type].Add(t);

				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Exit(DifficultMatcher.tc, "AddTarget");
				}
			}

			public bool DeleteTarget(MatchTarget t)
			{
				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Entry(DifficultMatcher.tc, "DeleteTarget", new object[]{"target: " + t});
				}

				int type = t.Type;
				bool result = false;
				if (type < this.lists.Length)
				{
					System.Collections.IList list = this.lists[type];
					if (list != null)
					{
						int index = t.Index;
						// Checks both bounds and identity, so a stale or foreign Index returns
						// false instead of removing another target.
						if (index < list.Count && (object) t == list[index])
						{
							if (list.Count == 1)
							{
								list.Clear();
							}
							else
							{
								// move the last target into the freed slot
								MatchTarget last = (MatchTarget) list[list.Count - 1];
								// Swap-remove: for [A,B,C], deleting A moves C into slot 0, sets
								// C.Index to 0, and leaves [C,B].
								last.Index = index;
								list[index] = last;
								list.RemoveAt(list.Count - 1);
							}

							if (list.Count == 0)
							{
								this.lists[type] = null;
								if (type == this.lists.Length - 1)
								{
									int newLength = this.lists.Length;
									// Trims trailing null slots: for [X,null,null,Y], deleting Y
									// leaves length 1.
									while (newLength > 0 && this.lists[newLength - 1] == null)
									{
										newLength--;
									}
									if (newLength > 0)
									{
										System.Collections.IList[] newLists = new System.Collections.IList[newLength];
										System.Array.Copy(this.lists, 0, newLists, 0, newLength);
										this.lists = newLists;
									}
									else
									{
										this.lists = new System.Collections.IList[0];
									}
								}
							}
							result = true;
						}
					}
				}

				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Exit(DifficultMatcher.tc, "DeleteTarget", new object[]{"result: " + result});
				}
				return result;
			}

			public System.Collections.IList GetTypeList(int type)
			{
				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Entry(DifficultMatcher.tc, "GetTypeList", new object[]{"type: " + type});
				}

				System.Collections.IList result = null;
				if (type < this.lists.Length)
				{
					// Returns null for types past the end or for empty slots.
					result = this.lists[type];
				}

				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Exit(DifficultMatcher.tc, "GetTypeList", new object[]{"result: " + result});
				}
				return result;
			}

			private void  Resize(int maxType)
			{
				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Entry(DifficultMatcher.tc, "Resize", new object[]{"maxType: " + maxType});
				}

				int length = this.lists.Length;
				if (length <= maxType)
				{
					// Grows to exactly maxType+1 slots: type 3 on an empty array gives length 4,
					// with existing slots copied.
					System.Collections.IList[] newLists = new System.Collections.IList[maxType + 1];
					System.Array.Copy(this.lists, 0, newLists, 0, length);
					this.lists = newLists;
				}

				if (DifficultMatcher.tc.EntryEnabled)
				{
					Tr.Exit(DifficultMatcher.tc, "Resize");
				}
			}

			public int Count
			{
				get
				{
					// Counts type slots, not targets.
					return this.lists.Length;
				}
			}
		}
	}
}
