/*
 * Keeps a growable array of range entries, each pairing a test's lower and upper bounds and
 * inclusivity flags with a target object. Every lookup is a linear scan. Find collects the targets
 * of all ranges that hold a value. GetExact, Replace and Remove look for an entry whose bounds and
 * flags equal those of a test. A null bound leaves the range open on that side. Insert does not
 * check for duplicates, so identical ranges become separate entries and the exact-match methods
 * act on the first of them.
 */
using System;
using System.Collections;
using IBM.XMS.Match;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	/// <summary>Stores integer ranges m.m..n.n, where each integer i has an
	/// associated target t.t. Naturally when m.n == n.m and when m.m == n.n (or
	/// very close to that case) then it is more efficient to store the ranges in a
	/// hash table or our YTree. This resource is only suitable for small ranges!
	///
	/// </summary>
	internal class CheapRangeTable
	{
		/// <summary>
		/// numTables and numEntries are instrumentation fields.
		/// </summary>
		public static int numTables = 0;
		public static int numEntries = 0;
		/// <summary>
		/// Count of used slots; entries at index size and beyond are ignored.
		/// </summary>
		internal int size = 0;
		internal RangeEntry[] ranges;

        public CheapRangeTable()
		{
			ranges = new RangeEntry[3];
		}

		public virtual bool IsEmpty
		{
			get{return size == 0;}
		}

		public virtual void Insert(ISimpleTest test, Object target)
		{
			if (size == ranges.Length)
			{
                // Capacity doubles when full, going from 3 to 6 to 12.
                RangeEntry[] newRanges = new RangeEntry[2*size];
				Array.Copy(ranges, 0, newRanges, 0, size);
				ranges = newRanges;
			}
			ranges[size] = new RangeEntry(test, target);
			size++;
		}

		public virtual Object GetExact(ISimpleTest test)
		{
			for (int i = 0; i < size; i++)
			{
				if (ranges[i].CorrespondsTo(test)) return ranges[i].target;
			}
			return null;
		}

		public virtual void Replace(ISimpleTest test, Object target)
		{
			for (int i = 0; i < size; i++)
			{
				if (ranges[i].CorrespondsTo(test))
				{
                    ranges[i].target = target;
                    return;
				}
			}
			// Replacing a range that is not stored throws rather than inserting it.
			throw new System.InvalidOperationException();
		}

		public virtual ArrayList Find(System.ValueType val)
		{
            // Returns an empty list, never null, when no range holds the value.
            ArrayList results = new ArrayList(1);
			for (int i = 0; i < size; i++)
			{
				if (ranges[i].Contains(val) == true)
					results.Add(ranges[i].target);
			}
			return results;
		}

		public virtual void Remove(ISimpleTest test)
		{
			if (size == 0)
			{
                throw new System.InvalidOperationException();
            }
			int found = - 1;
			for (int i = 0; found < 0 && i < size; i++)
			{
				if (ranges[i].CorrespondsTo(test))
				{
					found = i;
				}
			}
			if (found < 0)
			{
                throw new System.InvalidOperationException();
            }
			// This shifts the later entries left by one. For example, with size 4 and found 1,
			// entries 2 and 3 move to slots 1 and 2, and size drops to 3.
			Array.Copy(ranges, found + 1, ranges, found, size - found - 1);
			size--;
		}

		internal class RangeEntry
		{
			internal System.ValueType lower, upper;
			internal bool lowIncl, upIncl;
			internal Object target;

			internal RangeEntry(ISimpleTest test, Object t)
			{
                lower = test.Lower;
                lowIncl = test.LowIncl;
                upper = test.Upper;
                upIncl = test.UpIncl;
                target = t;
			}

			internal virtual bool CorrespondsTo(ISimpleTest t)
			{
                // Both inclusivity flags must match. Each bound must then be null on both sides,
                // or non-null on both sides and equal by EvaluatorImpl.Equals.
                if ((lowIncl != t.LowIncl) || (upIncl != t.UpIncl)) return false;
				if (lower == null)
				{
					if (t.Lower != null) return false;
				}
				else
				{
					if (t.Lower == null) return false;
					if (!EvaluatorImpl.Equals(lower, t.Lower)) return false;
				}

                if (upper == null)
				{
					if (t.Upper != null) return false;
				}
				else
				{
					if (t.Upper == null) return false;
					if (!EvaluatorImpl.Equals(upper, t.Upper)) return false;
				}
				return true;
			}

			internal virtual bool Contains(System.ValueType v)
			{
				if (lower != null)
				{
					int comparison = EvaluatorImpl.Compare(lower, v);
					// A positive comparison means the lower bound exceeds v. For example, lower 5
					// exclusive with v 5 gives comparison 0 and lowIncl false, so v is excluded.
					if (comparison > 0 || (!lowIncl && comparison == 0)) return false;
				}

                if (upper != null)
				{
					int comparison = EvaluatorImpl.Compare(upper, v);
					// A negative comparison means the upper bound is below v; an equal value
					// passes only when upIncl is set.
					if (comparison < 0 || (!upIncl && comparison == 0)) return false;
				}
				return true;
			}
		}
	}
}
