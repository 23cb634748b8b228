/*
 * Lexer token for an unsigned decimal integer, built by ReadNumber from consecutive digits and
 * read back through Number, for example as a field priority.
 */
using System.Collections;
using System.IO;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Tools
{
	internal class NumericSymbol:Symbol
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Formats.JMF.Tools.NumericSymbol), TraceConstants.MSG_GROUP, TraceConstants.MSG_BUNDLE);
		
		private int _number;
		
		private System.Collections.ArrayList _numer__list = new System.Collections.ArrayList();
		
		public NumericSymbol(int n):base(NUMBERKIND, NUMBERNAME)
		{
			_number = n;
		}
		
		internal int Number
		{
			get
			{
				return _number;
			}
			
		}
		
		internal static Symbol ReadNumber(System.IO.TextReader rdr, char ch)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadNumber");
			// ch is the leading character, already taken from the reader, so its digit value seeds
			// the total.
			int accum = ch - '0';
			
			ch = Symbol.Peek(rdr);
			while (Symbol.IsDigit(ch))
			{
				Symbol.GrabChar(rdr);
				// For input "42", accum goes 4, then 4*10+2 = 42; the first non-digit is only
				// peeked, so it remains for the next symbol.
				accum = (accum * 10) + (ch - '0');
				ch = Symbol.Peek(rdr);
			}
			Symbol symb = new NumericSymbol(accum);
			if (tc.EntryEnabled) Tr.Exit(tc, "ReadNumber");
			return symb;
		}
	}
}
