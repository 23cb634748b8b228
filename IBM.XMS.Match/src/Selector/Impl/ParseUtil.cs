using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary>
	/// Methods that are shared between the tokenizer and the grammar.
	/// </summary>
	internal sealed class ParseUtil
	{
		/// <summary>
		/// Only static methods
		/// </summary>
		private ParseUtil()
		{
		}
		
		/// <summary>
		/// String literals from the grammar have a quote character at the
		/// beginning and another at the end.  This routine removes those and
		/// converts a doubled occurrence of the quote character into a single
		/// occurrence.
		/// </summary>
		internal static ISelector ParseStringLiteral(String image)
		{
			return new LiteralImpl(ReduceStringLiteralToken(image));
		}

		/// <summary>
		/// Strips the quotes and reduces
		/// doubled occurrence of the quote characters to single occurrences.
		/// </summary>
		/// <param name="image">Image of input token</param>
		/// <returns>Reduced string</returns>
		private static String ReduceStringLiteralToken(String image)
		{
			// strip off the quotes
			image = image.Substring(1, (image.Length - 1) - 1);
			
			// reduce doubled quotes (if any)
			for (int q = 0; q < image.Length; q++)
			{
				// With the quotes already stripped, each quote found keeps itself and removes the
				// char right after it, and the loop then moves past the kept quote. For example,
				// it''s becomes it's.
				if (image[q] == '\'')
				{
					image = image.Substring(0, (q + 1) - 0) + image.Substring(q + 2, (image.Length) - (q + 2));
				}
			}
			
			return image;
		}

		/// <summary>
		/// Converts an integer literal to a number.  Integer literals can be
		/// representations as long or int.  Long integers are terminated with
		/// an 'l' or 'L'.
		/// Integers are guaranteed to fit the appropriate sized type.
		/// </summary>
		internal static ISelector ParseIntegerLiteral(String val)
		{
			// The suffix test reads the last character, so val must not be empty.
			char last = val[val.Length - 1];

			// Get rid of 'l' or 'L' at end (if it exists).
			bool isLong = false;
			if (last == 'l' || last == 'L')
			{
				val = val.Substring(0, (val.Length - 1) - (0));
				isLong = true;
			}

			// The text is parsed as long first, so values outside the int range are seen before
			// any narrowing.
			// The token may be hexadecimal (0x1F) or octal (017), and an octal one may carry a minus.
			bool neg = val[0] == '-';
			String digits = neg ? val.Substring(1) : val;
			long l2 = (digits.Length > 1 && (digits[1] == 'x' || digits[1] == 'X')) ? Convert.ToInt64(digits.Substring(2), 16)
				: (digits.Length > 1 && digits[0] == '0') ? Convert.ToInt64(digits, 8)
				: System.Int64.Parse(digits, System.Globalization.CultureInfo.InvariantCulture);
			if (neg) l2 = -l2;

			// An l or L suffix keeps the value long even when it fits an int. Otherwise the int
			// range decides: 2147483648 stays long and 7 becomes int.
			if (isLong || l2 > System.Int32.MaxValue || l2 < System.Int32.MinValue)
			{
				return new LiteralImpl(l2);
			}

			return new LiteralImpl((int) l2);
		}

		/// <summary>
		/// Converts a double literal to a number.  Double literals can be
		/// representations as float or double.  Floats are terminated with
		/// an 'f' or 'F'.
		/// </summary>
		internal static ISelector ParseFloatingLiteral(String val)
		{
			ValueType o;
			char last = val[val.Length - 1];

			// Only the last character chooses between float and double. The f or d suffix is not
			// part of the number, and the point is always '.', whatever the culture.
			System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
			String num = ("fFdD".IndexOf(last) >= 0) ? val.Substring(0, val.Length - 1) : val;
			if ('f' == last || 'F' == last)
			{
				o = System.Single.Parse(num, ci);
			}
			else
			{
				o = System.Double.Parse(num, ci);
			}

			return new LiteralImpl(o);
		}
		
		/// <summary> Converts a list of operands into an IN expression.</summary>
		internal static ISelector ConvertSet(ISelector expr, IList list)
		{
			// Each operand gets its own clone of expr, so the tests never share an expr node.
			// Tests are chained left-deep under OR in list order, so operands a, b, c give
			// OR(OR(ta, tb), tc). An empty list returns null.
			ISelector accum = null;
			for (int i = 0; i < list.Count; i++)
			{
				ISelector operand = ( ISelector ) list[i];
				ISelector test = new OperatorImpl(SelectorConstants.EQ, ( ISelector ) expr.Clone(), operand);
                if (null == accum)
                {
                    accum = test;
                }
                else
                {
                    accum = new OperatorImpl(SelectorConstants.OR, accum, test);
                }
			}
			return accum;
		}
		
		/// <summary> Converts a list of operands into a BETWEEN expression.</summary>
		internal static ISelector ConvertRange(ISelector expr, ISelector bound1, ISelector bound2)
		{
			// expr is cloned once per bound so the two comparisons do not share a node.
			return new OperatorImpl(SelectorConstants.AND, new OperatorImpl(SelectorConstants.GE, ( ISelector ) expr.Clone(), bound1), new OperatorImpl(SelectorConstants.LE, ( ISelector ) expr.Clone(), bound2));
		}

		/// <summary>
		/// Create LIKE clause from 
		/// </summary>
		/// <param name="arg">identifier making up LHS of LIKE clause</param>
		/// <param name="pattern">escaped pattern of RHS of LIKE clause</param>
		/// <param name="escape">escape symbol for pattern of RHS of LIKE (may be null)</param>
		/// <returns>Formatted LIKE clause</returns>
		internal static ISelector ConvertLike(ISelector arg, String pattern, String escape)
		{
            try
            {
                // pattern and escape arrive as quoted literal images and are unquoted here.
                pattern = ReduceStringLiteralToken(pattern);

                bool isEscaped = false;
                char escapeChar = '\0';

                if (escape != null)
                {
                    escape = ReduceStringLiteralToken(escape);
                    // An escape that is not exactly one character makes the result null instead of
                    // throwing.
                    if (escape.Length != 1)
                    {
                        // Invalid escape character
                        return null;
                    }
                    isEscaped = true;
                    escapeChar = escape[0];
                }

                return Matching.Instance.CreateLikeOperator(arg, pattern, isEscaped, escapeChar);
            }catch(Exception z)
            {
                // The failure is recorded under this probe id before it is rethrown to the caller.
                FFDCFilter.ProcessException(z, "IBM.XMS.Match.Selector.Impl.ParseUtil.ConvertLike",
                                    "XMS_MATCH_8");
                throw z;
            }
		}

	  }
}
