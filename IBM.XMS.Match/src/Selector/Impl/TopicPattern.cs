/*
 * Matches topic strings against wildcard topic patterns. ParsePattern turns pattern text into a
 * plain string when it has no wildcard, or into a TopicPattern built from literal character runs
 * and wildcard markers. A star becomes the matchOne marker and a doubled separator becomes
 * matchMany. CheckPrefix and CheckSuffix share a two-element cursor holding the start and end of
 * the still-unmatched range of chars, and they narrow that range in place, so each later step sees
 * only what is left.
 */
using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
	internal class TopicPattern:Pattern
	{
		internal TopicPattern(IEnumerator tokens):base(tokens)
		{
		}
		
		/// <summary>
		/// Rejects a range that starts with NONWILD_MARKER, accepts anything when there is no
		/// prefix, and fails early when the range is shorter than prefix.minlen.
		/// </summary>
		internal override bool CheckPrefix(char[] chars, int[] cursor)
		{
			if (chars.Length > cursor[0] && chars[cursor[0]] == MatchSpaceConstants.NONWILD_MARKER)
			{
				return false;
			}
			
			if (prefix == null)
				return true;
			
			if (cursor[1] - cursor[0] < prefix.minlen)
				return false;
			
			for (int i = 0; i < prefix.items.Length; i++)
			{
				System.Object item = prefix.items[i];
				if (item == Pattern.matchOne)
				{
					if (!TopicSkipForward(chars, cursor))
						return false;
				}
				else 
				{
					if (!MatchForward(chars, (char[]) item, cursor))
						return false;
				}
			}
			
			return ((cursor[0] == cursor[1])
				|| chars[cursor[0]] == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR);
		}
		
		/// <summary>
		/// Fails on an empty range; otherwise it moves cursor[0] up to the next separator or to the
		/// range end. Over 'ab&lt;sep&gt;cd' from 0 it stops at 2, and when it starts on a
		/// separator it consumes nothing but still succeeds.
		/// </summary>
		internal static bool TopicSkipForward(char[] chars, int[] cursor)
		{
			if (cursor[0] == cursor[1])
				return false;
			
			while ((cursor[0] < cursor[1]) && (chars[cursor[0]] != MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR))
			{
				cursor[0]++;
			}
			
			return true;
		}
		
		internal override bool CheckSuffix(char[] chars, int[] cursor)
		{
			if (suffix == null)
				return true;
			
			if (cursor[1] - cursor[0] < suffix.minlen)
				return false;
			
			int limit = suffix.items.Length - 1;
			
			for (int i = limit; i >= 0; i--)
			{
				System.Object item = suffix.items[i];
				if (item == Pattern.matchOne)
				{
					if (!TopicSkipBackward(chars, cursor))
						return false;
				}
				else 
				{
					if (!MatchBackward(chars, (char[]) item, cursor))
						return false;
				}
			}
			
			// The remaining range must be empty or end on a separator, so the suffix starts
			// at a level boundary.
			return (cursor[0] == cursor[1]) || chars[cursor[1] - 1] == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR;
		}
		
		internal static bool TopicSkipBackward(char[] chars, int[] cursor)
		{
			if (cursor[0] == cursor[1])
				return false;
			
			while ((cursor[0] < cursor[1]) && chars[cursor[1] - 1] != MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
			{
				cursor[1]--;
			}
			
			return true;
		}
		
		/// <summary>
		/// Uses a temporary cursor, so cursor[0] is left untouched. For example, with range [2,7]
		/// and a 3-char pattern, it checks chars 4 to 6 and then sets cursor[1] to 4.
		/// </summary>
		internal static bool MatchBackward(char[] chars, char[] pattern, int[] cursor)
		{
			int start = cursor[1] - pattern.Length;
			
			if (start < cursor[0])
				return false;
			
			if (!MatchForward(chars, pattern, new int[]{start, cursor[1]}))
				return false;
			
			cursor[1] = start;
			
			return true;
		}
		
		internal virtual bool MatchMiddle(char[] chars, int start, int end)
		{
			return true;
		}
		
		/// <summary>
		/// Before each marker is added, the pending literal characters go to Flush, and where
		/// continues from the value Flush returns.
		/// </summary>
		public static System.Object ParsePattern(System.String pattern)
		{
			char[] result = new char[pattern.Length];
			
			int where = 0;
			
			// buffer will hold pattern components and * markers into final
			// representation
			IList buffer = new System.Collections.ArrayList();
			
			bool identicalPattern = true;
			
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				
				switch (c)
				{
					
					case '*':
						where = Flush(result, where, buffer);
						buffer.Add(Pattern.matchOne);
						identicalPattern = false;
						break;
					
					case MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR: 
						
						if (i == (pattern.Length - 1))
						{
							result[where++] = c;
						}
						else if (pattern[i + 1] == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
						{
							// .. found.
							where = Flush(result, where, buffer);
							buffer.Add(Pattern.matchMany);
							identicalPattern = false;
							i = i + 1;
							// A further '.' right after the pair is consumed as well, so it adds
							// no literal character.
							if (i + 1 < pattern.Length && pattern[i + 1] == '.')
							{
								// triple dots latched.
								i = i + 1;
							}
						}
						else
						{
							result[where++] = c;
						}
						
						break;
					
					
					default: 
						result[where++] = c;
						break;
					
				}
			}
			
			if (identicalPattern)
			{
				return new System.String(result, 0, where);
			}
			
			// to determine wildness, we have to Flush to 'normalize' the results.
			Flush(result, where, buffer);
			
			// all results now go in the buffer.
			return new TopicPattern((buffer as System.Collections.ArrayList).GetEnumerator());
		}
	}
}
