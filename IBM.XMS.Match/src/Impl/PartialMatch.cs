/*
 * Matches strings against prefix and suffix patterns, using a mesh of these nodes built up one
 * pattern at a time. Each node holds a key of literal characters, and its next link chains other
 * nodes with different keys in order of key length. Put and Remove take a PatternWrapper cursor
 * and follow its State to a node. There they either hang a ContentMatcher, as the exact or
 * match-many end, or step down into a skip-one child, a suffix child or a chain node for the next
 * literal run. Get walks the same mesh over a char range, forwards for prefixes and from the end
 * (invert) for suffixes, and passes every ContentMatcher it reaches to the result.
 */
using System;
using System.Collections.Generic;

using IBM.XMS.Util;

using IBM.XMS.Match.Impl;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
    /// <summary>
    /// This class represents a partially processed string prefix or suffix
    /// </summary>
    internal class PartialMatch
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(PartialMatch), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");

        /// <summary>
        /// The list of alternative matches with different keys, ordered by key length
        /// </summary>
        internal PartialMatch next;

        /// <summary>
        /// The string matcher that owns this partial match
        /// </summary>
        internal StringMatcher owner;

        /// <summary>
        /// The characters in the sequence so far
        /// </summary>
        internal char[] key;

        /// <summary>
        /// The matcher reached by adding '*' after the current point
        /// </summary>
        internal ContentMatcher matchManyChild;

        /// <summary>
        /// Sub-mesh that matches the rest of the string from its end backwards; Put enters it on
        /// SWITCH_TO_SUFFIX and DoPartialGet searches it with invert set.
        /// </summary>
        internal PartialMatch suffix;

        /// <summary>
        /// Sub-mesh reached by consuming a single character, for SKIP_ONE_PREFIX and
        /// SKIP_ONE_SUFFIX steps.
        /// </summary>
        internal PartialMatch matchOneChild;

        /// <summary>
        /// Matcher reached when the string ends exactly where this node's key ends (FINAL_EXACT).
        /// </summary>
        internal ContentMatcher exactChild;

        /// <summary>
        /// Builds a node with an empty key, which is how chain heads and the roots of matchOneChild
        /// and suffix sub-meshes start; Remove treats an empty key as the head of a chain.
        /// </summary>
        internal PartialMatch(StringMatcher owner)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PartialMatch", "owner: "+owner);

            this.key = new char[0];
            this.owner = owner;

            if (tc.EntryEnabled) Tr.Exit(tc, "PartialMatch");
        }

        /// <summary>
        /// Virtual so a subclass can make its own node type for new sub-mesh roots while sharing
        /// the owner.
        /// </summary>
        internal virtual PartialMatch NewPartialMatch()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch");

            PartialMatch pm = new PartialMatch(owner);
            
            if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch", pm);

            return pm;
        }

        internal PartialMatch(char[] key, PartialMatch next, StringMatcher owner)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PartialMatch", "key: " + new string(key) + " next: " + next + " owner: " + owner);

            this.key = key;
            this.next = next;
            this.owner = owner;

            if (tc.EntryEnabled) Tr.Exit(tc, "PartialMatch");
        }

        /// <summary>
        /// Makes a keyed node placed in front of pm in a chain; virtual for the same reason as the
        /// parameterless overload.
        /// </summary>
        internal virtual PartialMatch NewPartialMatch(char[] key, PartialMatch pm)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch", "key: " + new string(key) + ", pm:" + pm);

            PartialMatch ret = new PartialMatch(key, pm, owner);
            
            if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch", ret);

            return ret;
        }

        /// <summary>
        /// Determines whether this partial match can be deleted from its parent.
        /// </summary>
        internal virtual bool IsEmpty
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IsEmpty");

                // A node is empty once it has no children; its key and next link do not count.
                bool ret = matchManyChild == null &&
                       matchOneChild == null &&
                       exactChild == null &&
                       suffix == null;

                if (tc.EntryEnabled) Tr.Exit(tc, "IsEmpty", "result: " + ret);

                return ret;
            }
        }

        /// <summary>
        /// True when this node is empty and nothing follows it, so a parent may drop the whole
        /// chain.
        /// </summary>
        internal virtual bool EmptyChain
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "EmptyChain");

                bool ret = next == null && IsEmpty;
                
                if (tc.EntryEnabled) Tr.Exit(tc, "EmptyChain", "result: " + ret);

                return ret;
            }
        }

        /// <summary>
        /// Returns the node in the chain from here whose key equals key, inserting a new one if
        /// none does. The insert goes just before the first node with a longer key, so the chain
        /// stays sorted by ascending key length. Get depends on that order to stop early. Keys of
        /// equal length keep their insertion order.
        /// </summary>
        internal virtual PartialMatch FindOrCreate(char[] key)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "FindOrCreate", "key: " + new string(key));

            PartialMatch here = this;

            while (true)
            {
                if (ArrayUtil.Equals(key, here.key))
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "FindOrCreate", "pm: " + here);

                    return here;
                }

                // Insert point reached: the end of the chain, or a node whose key is already
                // longer than the one sought.
                if (here.next == null || here.next.key.Length > key.Length)
                {
                    here.next = NewPartialMatch(key, here.next);
                    if (tc.EntryEnabled) Tr.Exit(tc, "FindOrCreate", "pm.next: " + here.next);

                    return here.next;
                }

                here = here.next;
            }
        }

        /// <summary>
        /// Unlinks every empty node after this one; this node itself is never removed, even if
        /// empty.
        /// </summary>
        internal virtual void CleanChain()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CleanChain");

            PartialMatch here = this;

            while (here.next != null)
            {
                if (here.next.IsEmpty)
                {
                    here.next = here.next.next;
                }
                else
                {
                    here = here.next;
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "CleanChain");
        }

        /// <summary>
        /// Adds the selector along the path the pattern describes. Each case moves the pattern
        /// cursor on, either by reading Chars or by Advance, before recursing, so the pattern must
        /// be at its start when Put is first called on a root.
        /// </summary>
        internal virtual void Put(PatternWrapper pattern,
                          IConjunction selector,
                          MatchTarget obj,
                          InternTable subExpr)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Put", new object[] { pattern, selector, obj, subExpr });

            switch (pattern.State)
            {
                case PatternWrapper.FINAL_EXACT:
                    // NextMatcher may give back the existing child or a new one, so the field is
                    // reassigned before the selector is put into it.
                    this.exactChild = owner.NextMatcher(selector, exactChild);
                    exactChild.Put(selector, obj, subExpr);
                    break;

                case PatternWrapper.FINAL_MANY:
                    this.matchManyChild = owner.NextMatcher(selector, matchManyChild);

                    matchManyChild.Put(selector, obj, subExpr);
                    break;

                case PatternWrapper.PREFIX_CHARS:
                case PatternWrapper.SUFFIX_CHARS:
                {
                    // Reading Chars also moves the cursor past this literal run, so the node found
                    // continues from the next pattern item.
                    PartialMatch next = FindOrCreate(pattern.Chars);
                    next.Put(pattern, selector, obj, subExpr);
                    break;
                }

                case PatternWrapper.SKIP_ONE_PREFIX:
                case PatternWrapper.SKIP_ONE_SUFFIX:
                    // The skip-one sub-mesh is created lazily and shared by every pattern that
                    // skips one character at this point.
                    if (matchOneChild == null)
                    {
                        matchOneChild = NewPartialMatch();
                    }
                    pattern.Advance();
                    matchOneChild.Put(pattern, selector, obj, subExpr);
                    break;
                
                case PatternWrapper.SWITCH_TO_SUFFIX:
                    if (suffix == null)
                    {
                        suffix = NewPartialMatch();
                    }
                    pattern.Advance();
                    suffix.Put(pattern, selector, obj, subExpr);
                    break;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Put");
        }

        /// <summary>
        /// Undoes Put for the same pattern, which must have been put before. The children named by
        /// the pattern's path are assumed to exist, and a missing literal node raises
        /// MatchingException. Children whose chains end up empty are set to null.
        /// </summary>
        internal virtual void Remove(PatternWrapper pattern,
                            IConjunction selector,
                            MatchTarget obj,
                            InternTable subExpr,
                            int parentId)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Remove", new object[] { pattern, selector, obj, subExpr });

            switch (pattern.State)
            {
                case PatternWrapper.FINAL_EXACT:
                    exactChild = exactChild.Remove(selector, obj, subExpr, parentId);
                    break;
                
                case PatternWrapper.FINAL_MANY:
                    matchManyChild = matchManyChild.Remove(selector, obj, subExpr, parentId);
                    break;
                
                case PatternWrapper.PREFIX_CHARS:
                case PatternWrapper.SUFFIX_CHARS:

                {
                    // Unlike Put, this searches only for an existing node with the same key and
                    // never creates one.
                    char[] chars = pattern.Chars;
                    PartialMatch target = this;
                    while (true)
                    {
                        if (target == null)
                        {
                            throw new MatchingException();
                        }

                        if (ArrayUtil.Equals(chars, target.key))
                        {
                            target.Remove(pattern, selector, obj, subExpr, parentId);
                            break;
                        }
                        target = target.next;
                    }
                    break;
                }
                case PatternWrapper.SKIP_ONE_PREFIX:
                case PatternWrapper.SKIP_ONE_SUFFIX:
                    pattern.Advance();
                    matchOneChild.Remove(pattern, selector, obj, subExpr, parentId);
                    
                    // After the child has removed the selector, the whole sub-mesh is dropped if
                    // its root is empty and has no chain.
                    if (matchOneChild.EmptyChain)
                    {
                        matchOneChild = null;
                    }

                    break;
                
                case PatternWrapper.SWITCH_TO_SUFFIX:
                    pattern.Advance();
                    suffix.Remove(pattern, selector, obj, subExpr, parentId);
                    if (suffix.EmptyChain)
                    {
                        suffix = null;
                    }
                    break;
            }

            // Only a chain head (empty key) prunes its chain; keyed nodes reached by recursion
            // leave that to the head.
            if (key.Length == 0)
            {
                CleanChain();
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Remove");
        }

        /// <summary>
        /// Matches chars[start .. start+length) against the chain from this node. When invert is
        /// false, keys are compared at the start of the range; when it is true, at its end.
        /// Example: after "ab*" is put, the chain holds "" then "ab". For "abc", forwards, the "ab"
        /// node matches chars 0-1, and DoPartialGet(start 2, length 1) reaches its matchManyChild.
        /// </summary>
        internal virtual void Get(
                         char[] chars,
                         int start,
                         int length,
                         bool invert,
                         IMatchSpaceKey msg,
                         IEvalCache cache,
                         ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Get", new object[] { chars, start, length, invert, msg, cache, result });

            // Because the chain is sorted by key length, the walk stops at the first key longer
            // than the remaining range.
            for (PartialMatch here = this; here != null && length >= here.key.Length; here = here.next)
            {
                // Find which part of the string we are going to compare
                int myStart = invert ? (start + length - here.key.Length) : start;

                // Compare each character against the ones in the key
                bool keyMatches = true;
                // With invert, myStart places the key at the end of the range; for start 0, length
                // 5 and key "yz" it compares chars 3-4.
                for (int i = 0; i < here.key.Length; i++)
                {
                    if (here.key[i] != chars[myStart + i])
                    {
                        keyMatches = false;
                        break;
                    }
                }

                if (!keyMatches)
                {
                    continue;
                }

                // We've finished pattern-matching
                if (length == here.key.Length)
                {
                    // The key used up the whole range, so only ends that accept no further
                    // characters (exact) or any number of them (many) can match.
                    if (here.exactChild != null)
                    {
                        here.exactChild.Get(null, msg, cache, result);
                    }
                    if (here.matchManyChild != null)
                    {
                        here.matchManyChild.Get(null, msg, cache, result);
                    }
                }
                else if (!invert)
                {
                    // Forwards, the remaining range starts after the key.
                    here.DoPartialGet(chars, start + here.key.Length, length - here.key.Length, false, msg, cache, result);
                }
                else
                {
                    // Backwards, start stays put and the range is shortened by the key length,
                    // cutting the key off its end.
                    here.DoPartialGet(chars, start, length - here.key.Length, true, msg, cache, result);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Get");
        }

        /// <summary>
        /// Tries each way to go on from this node with a non-empty remaining range: skip one char,
        /// switch to matching from the end, or accept the rest through matchManyChild.
        /// </summary>
        internal virtual void DoPartialGet(
                        char[] chars,
                        int start,
                        int length,
                        bool invert,
                        IMatchSpaceKey msg,
                        IEvalCache cache,
                        ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DoPartialGet", new object[] { chars, start, length, invert, msg, cache, result });

            if (matchOneChild != null)
            {
                if (!invert)
                {
                    // Consumes the first char of the range; inverted, the next line consumes the
                    // last char instead.
                    matchOneChild.Get(chars, start + 1, length - 1, false, msg, cache, result);
                }
                else
                {
                    matchOneChild.Get(chars, start, length - 1, true, msg, cache, result);
                }
            }

            if (suffix != null)
            {
                // The suffix sub-mesh always scans the same remaining range from its end.
                suffix.Get(chars, start, length, true, msg, cache, result);
            }

            if (matchManyChild != null)
            {
                // Any non-empty remainder is accepted here, which is what a trailing '*' after
                // this point allows.
                matchManyChild.Get(null, msg, cache, result);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "DoPartialGet");
        }
    }
}
