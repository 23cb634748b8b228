/*
 * Turns a text reader into a token stream with one token of lookahead: PeekSymbol returns the next
 * symbol without consuming it and GrabSymbol consumes it.
 */
using System.IO;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Tools
{
	internal class SymbolReader
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Formats.JMF.Tools.SymbolReader), TraceConstants.MSG_GROUP, TraceConstants.MSG_BUNDLE);
		
		private System.IO.TextReader rdr;
		private Symbol mostRecentSymbol = Symbol.NONE;
		public SymbolReader(System.IO.TextReader reader)
		{
			rdr = reader;
		}
		
		internal Symbol PeekSymbol()
		{
			return NextSymbol(false);
		}
		
		internal Symbol GrabSymbol()
		{
			return NextSymbol(true);
		}
		
		private Symbol NextSymbol(bool consume)
		{
			Symbol symbol;
			if (mostRecentSymbol != Symbol.NONE)
			{
				symbol = mostRecentSymbol;
				mostRecentSymbol = Symbol.NONE;
			}
			else
			{
				symbol = Symbol.ReadSymbol(rdr);
			}
			// A peeked symbol is kept for the next call, and EOF is kept even when grabbed, so
			// once input ends every later call returns EOF without reading again.
			if (!consume || (symbol == Symbol.EOF))
			{
				mostRecentSymbol = symbol;
			}
			if (tc.DebugEnabled)
				Tr.Debug(tc, "Read symbol: " + symbol.Name, null);
			return symbol;
		}
	}
}
