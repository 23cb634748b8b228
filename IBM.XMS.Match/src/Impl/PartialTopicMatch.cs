using System;

using IBM.XMS.Util;

namespace IBM.XMS.Match.Impl
{
    /// <summary>
    /// Partial Topic represents a partially processed string prefix or suffix, but where we have 
    /// knowledge that we're looking at a topic.
    /// </summary>
    internal class PartialTopicMatch : PartialMatch
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(PartialTopicMatch), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");

        internal PartialTopicMatch(StringMatcher owner)
            : base(owner)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PartialTopicMatch", "owner: "+owner);

            if (tc.EntryEnabled) Tr.Exit(tc, "PartialTopicMatch");
        }

        internal override PartialMatch NewPartialMatch()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch");
            PartialMatch pm = new PartialTopicMatch(owner);
            if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch", pm);

            return pm;
        }

        private PartialTopicMatch(char[] key, PartialMatch next, StringMatcher owner)
            : base(key, next, owner)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PartialTopicMatch", "key: " + new string(key) + ", next: " + next + ", owner: " + owner);
            if (tc.EntryEnabled) Tr.Exit(tc, "PartialTopicMatch");
        }

        internal override PartialMatch NewPartialMatch(char[] key, PartialMatch pm)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch", "key: " + (new string(key)) + ", pm: " + pm);
            PartialMatch ret = new PartialTopicMatch(key, pm, owner);
            if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch", ret);

            return ret;
        }

        internal override void DoPartialGet(char[] chars,
                            int start,
                            int length,
                            bool invert,
                            IMatchSpaceKey msg,
                            IEvalCache cache,
                            ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DoPartialGet", new Object[]{chars, start, length, invert, msg, cache, result});

            if (matchOneChild!=null)
            {
                if (!invert)
                {
                    // In a topic, a single-character wildcard covers a whole level, so it skips up
                    // to the next separator; a zero-length skip, where the level is empty, does
                    // not match.
                    int skip = SkipForward(chars, start, length);
                    if (skip > 0)
                    {
                        matchOneChild.Get(chars, start + skip, length - skip, false, msg, cache, result);
                    }
                }
                else
                {
                    int skip = SkipBackward(chars, start, length);
                    if (skip > 0)
                    {
                        matchOneChild.Get(chars, start, length - skip, true, msg, cache, result);
                    }
                }
            }
            // A '*' in a topic may only start or end at a level boundary: at either end of the
            // string, or next to a separator.
            if ((!invert || (start + length >= chars.Length) || chars[start + length - 1] == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR) &&
            (invert || start <= 0 || chars[start] == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR))
            {
                if (suffix!=null)
                {
                    suffix.Get(chars, start, length, true, msg, cache, result);
                }

                if (matchManyChild!=null)
                {
                    matchManyChild.Get(null, msg, cache, result);
                }
            }


            if (tc.EntryEnabled) Tr.Exit(tc, "DoPartialGet");
        }

        /// <summary>
        /// Attempt to travel forwards up to length characters, stopping at the next subtopic separator in the sequence.
        /// </summary>
        /// <param name="chars">the chars from the parent to the current string climbing the mesh</param>
        /// <param name="start">the position in chars where we need to start looking</param>
        /// <param name="length">the number of characters we are to examine from start</param>
        /// <returns>the number of characters before the next subtopic separator, or length if there is none.</returns>
        private int SkipForward(char[] chars, int start, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SkipForward", new Object[]{chars, start, length});

            int ret = length;
            // Gives the offset of the first separator within the window, or length if there is
            // none. For "ab/c" it returns 2.
            for (int i=0; i<length; i++)
            {
                if (chars[start+i]==MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
                {
                    ret = i;
                    break;
                }
            }
            
            if (tc.EntryEnabled) Tr.Exit(tc, "SkipForward", ret);

            return ret;
        }

        /// <summary>
        /// Attempt to travel backwards up to length characters, stopping at the previous subtopic separator in the sequence.
        /// </summary>
        /// <param name="chars">the chars from the parent to the current string climbing the mesh</param>
        /// <param name="start">the position in chars where the required match MUST end</param>
        /// <param name="length">the total length of the sequence between the parent and the point where we climbed
        /// on to the mesh</param>
        /// <returns>the number of characters after the last subtopic separator, or length if there is none.</returns>
        private int SkipBackward(char[] chars, int start, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SkipBackward", new Object[]{chars, start, length});
            int ret = length;
            // Counts the characters back from the end of the window to the last separator. For
            // "a/bc" it returns 2.
            for (int i=0; i<length; i++)
            {
                if (chars[start + length - i - 1] ==MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
                {
                    ret = i;
                    break;
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SkipBackward", ret);

            return ret;
        }

        internal override void Get(
                          char[] chars,
                          int start,
                          int length,
                          bool invert,
                          IMatchSpaceKey msg,
                          IEvalCache cache,
                          ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Get", new Object[]{chars, start, length, invert, msg, cache, result});
            // A topic that begins with NONWILD_MARKER is never matched against this wildcard mesh.
            if (start==chars.Length || chars[start]!=MatchSpaceConstants.NONWILD_MARKER)
            {
                /* NONWILD_MARKER indicates a topic that can't possibly match a wildcarded pattern */
                base.Get(chars, start, length, invert, msg, cache, result);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Get");
        }
    }
}
