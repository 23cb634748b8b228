/*
 * Steps through a Pattern's Prefix and Suffix clauses as a cursor for PartialMatch.Put and Remove.
 * The Prefix items are read forwards, and then, if the Suffix is a different clause, its items are
 * read backwards from the last one. State reports what the next item is, without moving. Both
 * Chars and Advance move the cursor, so callers read Chars once per literal run and call Advance
 * for the skip-one and switch steps.
 */
using IBM.XMS.Util;

using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
    internal class PatternWrapper
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(PatternWrapper), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");

        /// <summary>
        /// Values State can return; PartialMatch switches on them.
        /// </summary>
        internal const int PREFIX_CHARS = 0;
        internal const int SUFFIX_CHARS = 1;
        internal const int SWITCH_TO_SUFFIX = 2;
        internal const int FINAL_EXACT = 3;
        internal const int FINAL_MANY = 4;
        internal const int SKIP_ONE_PREFIX = 5;
        internal const int SKIP_ONE_SUFFIX = 6;

        private Pattern pattern;

        /// <summary>
        /// Phase flag and item index; next counts up through Prefix and, once prefixDone is set,
        /// counts down through Suffix.
        /// </summary>
        internal bool prefixDone = false;
        internal int next = 0;

        internal PatternWrapper(Pattern pattern)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PatternWrapper", pattern);
            this.pattern = pattern;
            if (tc.EntryEnabled) Tr.Exit(tc, "PatternWrapper");
        }

        internal virtual int State
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "getState");

                int state;
                if (!prefixDone)
                {
                    Pattern.Clause c = pattern.Prefix;
                    if (c == null || next >= c.items.Length)
                    {
                        Pattern.Clause s = pattern.Suffix;
                        if (s == null)
                        {
                            state = FINAL_MANY;
                        }
                        else
                        {
                            // When Suffix is the same clause as Prefix, the pattern ends with the
                            // prefix and the string must end too (FINAL_EXACT); otherwise the
                            // suffix phase still has to start.
                            state = s == c ? FINAL_EXACT : SWITCH_TO_SUFFIX;
                        }
                    }
                    else
                    {
                        state = (c.items[next] == Pattern.matchOne) ? SKIP_ONE_PREFIX : PREFIX_CHARS;
                    }
                }
                else
                {
                    Pattern.Clause s = pattern.Suffix;
                    // In the suffix phase, next below zero means every suffix item is used and
                    // whatever lies between prefix and suffix is accepted.
                    if (next < 0)
                    {
                        state = FINAL_MANY;
                    }
                    else
                    {
                        state = s.items[next] == Pattern.matchOne ? SKIP_ONE_SUFFIX : SUFFIX_CHARS;
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "getState", state);
                return state;
            }
        }

        /// <summary>
        /// Returns the current literal item and moves next by one in the current direction. So
        /// reading this property twice skips an item; it is meant to be read only in the
        /// PREFIX_CHARS or SUFFIX_CHARS states.
        /// </summary>
        internal virtual char[] Chars
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "getChars");

                char[] ret;

                if (prefixDone)
                {
                    ret = (char[])pattern.Suffix.items[next--];
                }
                else
                {
                    ret = (char[])pattern.Prefix.items[next++];
                }
                
                if (tc.EntryEnabled) Tr.Exit(tc, "getChars", new string(ret));

                return ret;
            }
        }

        internal virtual void Advance()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Advance");

            if (!prefixDone)
            {
                Pattern.Clause c = pattern.Prefix;
                // Once the prefix is used up, the cursor moves into the suffix phase only if a
                // distinct Suffix clause exists. Otherwise nothing changes, because State already
                // reports a final state.
                if (c == null || next >= c.items.Length)
                {
                    Pattern.Clause s = pattern.Suffix;
                    if (s != null && s != c)
                    {
                        prefixDone = true;
                        next = s.items.Length - 1;
                    }
                }
                else
                {
                    next++;
                }
            }
            else
            {
                next--;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Advance");
        }
    }
}
