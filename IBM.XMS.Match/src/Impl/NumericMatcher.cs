using System;
using System.Collections.Generic;

using IBM.XMS.Util;

using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
    /// <summary>
    /// Indexes numeric selectors two ways: tests that carry a single value go to the equality map
    /// inherited from the base class, and tests with no value are treated as ranges and kept in a
    /// range table.
    /// </summary>
    internal sealed class NumericMatcher : EqualityMatcher
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(NumericMatcher), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");

        /// <summary>
        /// Each range test maps to the content matcher that holds every selector sharing that exact
        /// range; the matcher counts as empty only when both this table and the equality map are
        /// empty.
        /// </summary>
        private CheapRangeTable ranges = new CheapRangeTable();

        /// <summary>
        /// Construct a numeric matcher, used to index numeric (byte, int etc.) selectors in the matchspace
        /// </summary>
        /// <param name="id">the identifier of this matcher</param>
        public NumericMatcher(Identifier id)
            : base(id)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NumericMatcher", "identifier: " + id);
            if (tc.EntryEnabled) Tr.Exit(tc, "NumericMatcher");
        }

        /// <summary>
        /// Determine whether the numeric matcher is empty, indicating that it may be discarded from its parent map.
        /// </summary>
        /// <returns>true if the matcher is empty</returns>
        internal override bool IsEmpty
        {
            get { return base.IsEmpty && this.ranges.IsEmpty; }
        }

        /// <summary>
        /// Handles a selector with a compound test, looking for numeric values to add into the matchspace structure.
        /// </summary>
        /// <param name="test">the compound test being processed</param>
        /// <param name="selector">the selector</param>
        /// <param name="obj">the consumer being linked into the matchspace</param>
        /// <param name="subExpr">the list of already processed subexpressions that may share the same matcher</param>
        internal override void HandlePut(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandlePut", new Object[] {test, selector, obj, subExpr});

            Object value = test.Value;
            // A non-null test value means an equality test, so it is wrapped to get the numeric
            // hashing and equality described on the wrapper.
            if (value!=null)
            {
                HandleEqualityPut(new Wrapper(value), selector, obj, subExpr);
            }
            else
            {
                // A null result means this range has not been stored yet.
                ContentMatcher oldMatcher = (ContentMatcher) this.ranges.GetExact(test);
                // NextMatcher may return a different matcher than the old one, so the table entry
                // has to be inserted or replaced after the put.
                ContentMatcher newMatcher = NextMatcher(selector, oldMatcher);
                // The put happens before the table is updated, so the matcher stored always
                // already contains this selector.
                newMatcher.Put(selector, obj, subExpr);
                if (newMatcher!=oldMatcher)
                {
                    if (oldMatcher==null)
                    {
                        this.ranges.Insert(test, newMatcher);
                    }
                    else
                    {
                        this.ranges.Replace(test, newMatcher);
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "HandlePut");
        }

        /// <summary>
        /// Recursive search algorithm, locate matching selectors against a given message.
        /// If the value argument is a numeric value type, look in the range table for any ranges it falls in and
        /// recursively search those matchers.  Then do the same for equality matchers stored using the default class
        /// comparison.
        /// </summary>
        /// <param name="val">value to match against</param>
        /// <param name="msg">parsed message for evaluation</param>
        /// <param name="cache">cache holding properties that have been parsed out of the message</param>
        /// <param name="result">list into which to write the results, and provider of intern table</param>
        internal override void HandleGet(Object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleGet", new Object[] { val, msg, cache, result });

            // Only value types can fall in a numeric range or equal a numeric key, so anything
            // else, including null, returns at once.
            if (!(val is System.ValueType))
            {
                // Not a number, can't possibly appear in the range table
                return;
            }

            // A value can fall in several overlapping ranges, and every matcher found is searched.
            System.Collections.IList rangeMatchers = this.ranges.Find((System.ValueType) val);
            for (int i = 0; i < rangeMatchers.Count; i++)
            {
                ContentMatcher matcher = (ContentMatcher) rangeMatchers[i];
                // The value has already been consumed by the range test, so null is passed on to
                // the next matcher.
                matcher.Get(null, msg, cache, result);
            }

            // This skips wrapping and hashing the value when no equality selectors are stored.
            if (HaveEqualityMatches)
            {
                HandleEqualityGet(new NumericMatcher.Wrapper(val), msg, cache, result);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "HandleGet");
        }

        /// <summary>
        /// Removing a selector from the matchspace that comprises a compound test. 
        /// </summary>
        /// <param name="test">the compound test being processed</param>
        /// <param name="selector">the selector to remove</param>
        /// <param name="obj">the associated consumer for unlinking</param>
        /// <param name="subExpr">the list of already processed subexpressions that may share the same matcher</param>
        /// <param name="parentId">the identifier of the parent matcher, to determine when selector needs unlinking</param>
        internal override void HandleRemove(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleRemove", new object[] { test, selector, obj, subExpr });

            Object value = test.Value;
            if (value!=null)
            {
                HandleEqualityRemove(new Wrapper(value), selector, obj, subExpr, parentId);
            }
            else
            {
                // A range test being removed must already have been put, so oldMatcher is expected
                // to be non-null here.
                ContentMatcher oldMatcher = (ContentMatcher) this.ranges.GetExact(test);
                // Remove returns the matcher that should replace the old one, or null once nothing
                // is left under this range.
                ContentMatcher newMatcher = oldMatcher.Remove(selector, obj, subExpr, ordinalPosition);
                if (newMatcher!=oldMatcher)
                {
                    if (newMatcher!=null)
                    {
                        this.ranges.Replace(test, newMatcher);
                    }
                    else
                    {
                        // The range entry is dropped when its matcher becomes empty, so IsEmpty
                        // can report true.
                        this.ranges.Remove(test);
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "HandleRemove");
        }

        /// <summary>
        /// Wraps a key so that equality and hashing go through EvaluatorImpl rather than the boxed
        /// value's own Equals and GetHashCode.
        /// </summary>
        private class Wrapper
        {
            private Object wrapped;

            private int hashcode;

            internal Wrapper(Object wrapped)
            {
                this.wrapped = wrapped;
                // The hash is computed once here, so the wrapped value must not change while it is
                // used as a key.
                this.hashcode = EvaluatorImpl.Hash(wrapped);
            }

            public override bool Equals(Object obj)
            {
                if (obj is Wrapper)
                {
                    // The compare is symmetric whether or not the other side is wrapped, so a bare
                    // value can be compared with a wrapper.
                    obj = ((Wrapper) obj).wrapped;
                }

                return EvaluatorImpl.Equals(this.wrapped, obj);
            }

            public override int GetHashCode()
            {
                return this.hashcode;
            }
        }
    }
}
