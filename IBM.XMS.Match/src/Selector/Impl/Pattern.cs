using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary> A Pattern instance represents a parsed SQL-LIKE clause.
	/// 
	/// The pattern is divided into a prefix, an optional list of
	/// middle clauses, and a suffix.  The prefix must be satisfied for a
	/// successful match to occur. The suffix, if present, must be
	/// satisfied at that time. And if the mid-clauses are present, they
	/// must also be satisfied.
	/// </summary>
	internal class Pattern
	{
        /// <summary>
        /// These are marker objects compared by reference. Token lists hold them for _ and %, while
        /// runs of literal chars are char arrays.
        /// </summary>
        public static object matchOne = new object();
        public static char sqlMatchOne = '_';
        public static object matchMany = new object();
        public static char sqlMatchMany = '%';

        // the required head of the string
        internal Clause prefix;

        // the required tail of the string
        internal Clause suffix;

        // required components between the head and tail
        internal Clause[] midClauses;

        /// <summary> Build one from a list of tokens already abstracted from
        /// an SQL-LIKE clause.  The head and tail are contiguous and
        /// are the first and last pattern clauses.
        /// </summary>
        /// <param name="tokens">list of tokens forming pattern</param>
        internal Pattern(IEnumerator tokens)
        {
            // The tokens before the first match-all form the prefix, which
            // may be empty.

            ArrayList buf = new ArrayList();

            // The prefix is the run before the first %. It stays null when the pattern starts with
            // %.
            bool seenAny = GetClause(tokens, buf);
            if (buf.Count > 0)
            {
                prefix = new Clause(buf.ToArray());
            }

            // no any's means suffix matches prefix
            if (!seenAny)
            {
                // Without any %, prefix and suffix are the same clause. Match relies on this
                // reference equality to demand that the prefix consume the whole candidate.
                suffix = prefix;
                return;
            }

            // Go until next any, gathering the clauses
            ArrayList mids = new ArrayList();
            // Each pass reads the run up to the next %. Empty runs between adjacent % signs are
            // dropped, and the run after the last % is left in buf. For example, a%b%c gives
            // prefix a, mids [b] and suffix c.
            while (seenAny)
            {
                buf.Clear();
                seenAny = GetClause(tokens, buf);

                // only add if there's a valid clause
                if (seenAny && buf.Count > 0)
                {
                    mids.Add(new Clause(buf.ToArray()));
                }
            }

            // if the list terminates without any, we have a suffix
            // that came after the last mid-clause

            if (!seenAny)
            {
                // This is always reached, because the loop only exits with seenAny false. A
                // trailing % yields an empty suffix clause with minlen 0, which matches at the
                // end.
                suffix = new Clause(buf.ToArray());
            }

            // list to array
            if (mids.Count > 0)
            {
                Clause[] ret = new Clause[mids.Count];
                for (int i = 0; i < mids.Count; i++)
                {
                    ret[i] = (Clause)mids[i];
                }

                midClauses = ret;
            }
        }

        public virtual Clause Prefix
        {
            get
            {
                return prefix;
            }
        }

        public virtual Clause Suffix
        {
            get
            {
                return suffix;
            }
        }

        /// <summary>
        /// Collect items for a clause.
        /// </summary>
        /// <param name="tokens">Iterator of tokens forming clause</param>
        /// <param name="clause">Receives the clause items</param>
        /// <returns>True if a any token was encountered</returns>
        private bool GetClause(IEnumerator tokens, IList clause)
        {
            while (tokens.MoveNext())
            {
                object obj = tokens.Current;
                // The enumerator is shared between calls, so the next GetClause resumes just after
                // this %.
                if (obj == matchMany)
                {
                    return true;
                }

                clause.Add(obj);
            }

            return false;
        }

        public virtual bool HasMidClauses
        {
            get
            {
                return !(null == midClauses);
            }
        }

        /// <summary>
        /// See if the candidate string contains a portion that satisfies this 
        /// pattern. Noting that the match must be exhaustive, in that this pattern
        /// defines both the head and the tail of the string, irregardless of matches
        /// of intermebdiate clauses, if any.
        /// </summary>
        /// <param name="candidate">String to test for match with this pattern</param>
        /// <returns>true if the candidate matches</returns>
        internal virtual bool Match(String candidate)
        {
            // Order matters. The prefix advances cursor[0], the suffix pulls cursor[1] back, and
            // mid-clauses are searched only between them, so prefix and suffix can never overlap.
            // For example, ab%ba rejects aba.
            char[] carr = candidate.ToCharArray();

            // working cursor, used for find operations, reset
            // to match limits after a successful completion.
            int[] cursor = {
								0, carr.Length
							};
            if (!CheckPrefix(carr, cursor))
            {
                return false;
            }
            // No % in the pattern means the prefix must end exactly at the end of the candidate.
            // An empty pattern therefore matches only the empty string.
            if (prefix == suffix && null == midClauses)
            {
                return cursor[0] == cursor[1];
            }
            if (!CheckSuffix(carr, cursor))
            {
                return false;
            }

            return MatchMiddle(carr, cursor[0], cursor[1]);
        }

        internal virtual bool CheckPrefix(char[] chars, int[] cursor)
        {
            if (null == prefix)
            {
                return true;
            }

            return MatchClause(prefix, chars, cursor);
        }
        
        /// <summary>
        /// Matches the clause against the characters at the start cursor.
        /// </summary>
        /// <param name="clause">The clause being evaluated</param>
        /// <param name="chars">Plain chars of input string</param>
        /// <param name="cursor">[0] is the starting cursor, [1] is the end of 
        ///	match region in the given array. The start cursor advances 
        ///	while matching.</param>
        /// <returns>
        /// true if the match succeeded and the array <br>cursor</br> represents 
        /// the tokens of this clause. else false.
        /// </returns>
        private bool MatchClause(Clause clause, char[] chars, int[] cursor)
        {
            // Check clause length against cursor length. 
            // Clauses must match in whole, so if the clause is longer 
            // than the pattern there's no match.
            if ((clause.minlen > (cursor[1] - cursor[0])))
            {
                return false;
            }

            // Items are matched in order from cursor[0], and a match-one accepts any char. On
            // failure cursor[0] is left where it stopped, so a caller that retries must reset it.
            int size = clause.items.Length;
            // While the clause has items
            for (int i = 0; i < size; i++)
            {
                // Get the clause item
                object item = clause.items[i];

                // if it's a match-one, just advance the cursor
                if (item == matchOne)
                {
                    cursor[0]++;
                    continue;
                }

                // else it is a literal token
                // We go through the pattern and compare chat to chat, advancing the cursor as necessary.
                if (!MatchForward(chars, (char[])item, cursor))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the pattern characters with the candidate characters.
        /// </summary>
        /// <param name="chars">candidate to test</param>
        /// <param name="pattern">pattern to match against</param>
        /// <param name="cursor">
        /// [0] is index to start test, at pattern[0], updated as we 
        /// progress. Not updated as loop index.
        /// <br>[1] is the limit, so we don't test too far.</br>
        /// </param>
        /// <returns>
        /// true if the given pattern matches any part of the array 
        /// starting at the given start cursor(cursor[0]).
        /// </returns>
        internal static bool MatchForward(char[] chars, char[] pattern, int[] cursor)
        {
            // impossible, no match
            if ((pattern.Length > (cursor[1] - cursor[0])))
            {
                return false;
            }
            // cursor[0] advances for every compared char, including the one that mismatched.
            int size = pattern.Length;
            // While the pattern item can be satisfied from the 
            // candidate char data, keep going
            for (int i = 0; i < size; )
            {
                // The candidate char
                char c = chars[cursor[0]++];
                // The pattern item
                char p = pattern[i++];
                // If they don't match, we don't want this clause
                if (c != p)
                {
                    return false;
                }
            }
            // If we get here, there we have all the tokens satisfied,
            // we must have a match
            return true;
        }

        internal virtual bool CheckSuffix(char[] chars, int[] cursor)
        {
            if (suffix == null)
            {
                return true;
            }
            // minlen is the exact width of a clause, because every item has a fixed length. The
            // suffix is therefore tried only at cursor[1] - minlen, on its own cursor. On success
            // cursor[1] moves back so mid-clauses cannot use those chars.
            int tokenLength = suffix.minlen;
            int highCursor = cursor[1] - tokenLength;
            // impossible, no match
            if ((highCursor < cursor[0]))
            {
                return false;
            }
            if (!MatchClause(suffix, chars, new int[] { highCursor, cursor[1] }))
            {
                return false;
            }
            cursor[1] = highCursor;
            return true;
        }

        private bool MatchMiddle(char[] chars, int start, int end)
        {
            if (null == midClauses)
            {
                return true;
            }

            // The start moves forward while the end stays fixed.
            int[] cursor = {
									start, end
								};

            // Try to find each mid-clause in turn, advancing the text
            // cursor as we go. 
            for (int i = 0; i < midClauses.Length; i++)
            {
                Clause c = midClauses[i];
                // Clauses are found greedily from left to right, each at its earliest fit. Later
                // clauses only need room after the end of the earlier ones.
                if (!Find(c, chars, cursor))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary> When the next clause does not fit assuming the current
        /// cursor location, we start advance the cursor a character
        /// at a time until we find a location where it will fit or we
        /// run out of room.
        /// 
        /// If the cursor runs out of room (cursor[0] + clause length is
        /// greater cursor[1]), we return false.
        /// 
        /// </summary>
        /// <param name="clause">
        /// The clause we are seeking within the chars data.
        /// </param>
        /// <param name="chars">
        /// The character data. The cursor points into this array.
        /// </param>
        /// <param name="cursor">[0] is start of interest in chars array and
        ///	[1] is the limit of the interest. Upon a
        ///	successful return the cursor will have
        ///	advanced to the end of the found item.
        /// </param>
        /// <returns>
        /// 	<br>true</br> if we found a match. In this case the cursor has advanced
        ///	to the end of the clause as it appeared in chars, so that the next checks
        ///	will proceed forward from the highest portion of the just-found clause.</br>
        /// </returns>
        private bool Find(Clause clause, char[] chars, int[] cursor)
        {
            int lowest = cursor[0];
            int highest = cursor[1];
            // Tries each start position while the clause still fits before cursor[1], resetting
            // cursor[0] after each miss. For example, %bc% on abcd fails at 0 and matches at 1,
            // leaving cursor[0] at 3.
            while ((highest - lowest) >= clause.minlen)
            {
                if (MatchClause(clause, chars, cursor))
                {
                    return true;
                }
                cursor[0] = ++lowest;
            }
            return false;
        }

        /// <summary>
        /// Prepares the pattern for efficient character comparing by
        /// removing the SQL pattern markup from the original clause.
        /// </summary>
        /// <param name="pattern">Text containing pattern to be broken</param>
        public static object ParsePattern(String pattern, bool escaped, char escape)
        {
            // The pattern cannot be longer than the original string, it is likely
            // to be shorter because of the markup removal, if any.
            char[] crud = new char[pattern.Length];
            // crud gathers the current literal run and finger is its fill count, which every Flush
            // resets to 0. The result is a String when there is no wildcard (escapes removed), the
            // matchMany marker for a lone %, and otherwise a Pattern.
            int finger = 0;

            ArrayList tokens = new ArrayList();

            bool allChars = true;
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                // Single match, this one is compared as a wild match
                // by the tester
                if (c == sqlMatchOne)
                {
                    // A pending literal run becomes its own char[] token before the marker is
                    // added, so token order follows the pattern.
                    finger = Flush(crud, finger, tokens);
                    tokens.Add(matchOne);
                    allChars = false;
                    continue;
                }

                if (c == sqlMatchMany)
                {
                    finger = Flush(crud, finger, tokens);
                    tokens.Add(matchMany);
                    allChars = false;
                    continue;
                }

                // The char after the escape is stored literally, even when it is _, % or the
                // escape itself. An escape as the last char makes the whole result null. Because _
                // and % are tested first, an escape char equal to either acts as a wildcard.
                if (escaped && c == escape)
                {
                    // next char (may be at the end) is an escaped char so
                    // skipthis one and reset so the next char will be
                    // included literally.
                    if (i == (pattern.Length - 1))
                    {
                        return null;
                    }

                    i++;
                    crud[finger++] = pattern[i];
                    continue;
                }

                // if we get here the character is a literal, record it in 
                // the buffer and let it ride until the next item goes in, 
                // then we have a token match.
                crud[finger++] = c;
            }

            // If we never encountered a markup marker, we can
            // just convert the given pattern to a string and return it
            if (allChars)
            {
                return new String(crud, 0, finger);
            }

            // flush any remaining characters
            Flush(crud, finger, tokens);

            // Optimization for pattern of one %
            if ((1 == tokens.Count) && (matchMany == tokens[0]))
            {
                // Only a single % takes this shortcut. %% still yields a Pattern.
                return matchMany;
            }

            return new Pattern(tokens.GetEnumerator());
        }

        /// <summary> When there are characters accumulated, make a copy
        /// of the right length and add them to the list of tokens.
        /// </summary>
        internal static int Flush(char[] accum, int finger, IList tokens)
        {
            // Always returns 0 so the caller resets its count in the same statement. An empty run
            // adds no token.
            if (finger > 0)
            {
                char[] part = new char[finger];
                Array.Copy(accum, 0, part, 0, finger);
                tokens.Add(part);
            }
            return 0;
        }

        /// <summary>
        /// Each clause consists of a series of tokens.
        /// </summary>
        internal class Clause
        {
            public object[] items;
            public int minlen;

            /// <summary>
            /// minlen counts 1 for each match-one plus the length of each literal run. For example,
            /// items ab, _, c give 4.
            /// </summary>
            internal Clause(object[] items)
            {
                this.items = items;

                // figure out the minimum length
                for (int i = 0; i < items.Length; i++)
                {
                    object item = items[i];
                    if (item == matchOne)
                    {
                        minlen += 1;
                    }
                    else
                    {
                        minlen += ((char[])item).Length;
                    }
                }
            }
        }
	}
}
