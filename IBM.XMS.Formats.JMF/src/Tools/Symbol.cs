using System;
using System.IO;
using System.Text;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Tools
{
	/*
	* <p>A class describing "symbols" in format (parenthesized) S-Expressions.
	* Symbols include atoms, commas, left and right brackets, parentheses and
	* braces.
	*/

	using TraceComponent = IBM.XMS.Util.TraceComponent;
	using Tr = IBM.XMS.Util.Tr;

	/// <summary>
	/// Punctuation symbols exist once each as static fields, and ReadSymbol's loop tests for NONE
	/// by reference, so these instances must not be duplicated.
	/// </summary>
	internal class Symbol
	{
		protected static readonly int NUMBERKIND = 14;
		protected static readonly string NUMBERNAME = "NUMBER";

		protected static readonly int IDENTIFIERKIND = 15;
		protected static readonly string IDENTIFIERNAME = "IDENTIFIER";
		/// <summary>
		/// Matches the -1 that TextReader.Read and Peek return at end of input.
		/// </summary>
		private const int FILE_EOF = -1;
	    private int _kind;
	    private String _name;
	    private static readonly TraceComponent tc =
	        Tr.Register(typeof(Symbol), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

		protected Symbol(int k, String n)
		{
		    _kind = k;
		    _name = n;
		}

		/// <summary>
		/// NONE is never returned by ReadSymbol; ReadComment returns it to make ReadSymbol's loop
		/// read again.
		/// </summary>
		internal static readonly Symbol NONE = new Symbol(0, "NONE");
		internal static readonly Symbol COMMA = new Symbol(1, "COMMA");
		internal static readonly Symbol COLON = new Symbol(2, "COLON");
		internal static readonly Symbol VBAR = new Symbol(3, "VBAR");
		internal static readonly Symbol LPAREN = new Symbol(4, "LPAREN");
		internal static readonly Symbol RPAREN = new Symbol(5, "RPAREN");
		internal static readonly Symbol LBRACKET = new Symbol(6, "LBRACKET");
		internal static readonly Symbol RBRACKET = new Symbol(7, "RBRACKET");
		internal static readonly Symbol LBRACE = new Symbol(8, "LBRACE");
		internal static readonly Symbol RBRACE = new Symbol(9, "RBRACE");
		internal static readonly Symbol LARRAY = new Symbol(10, "LARRAY");
		internal static readonly Symbol RARRAY = new Symbol(11, "RARRAY");
		internal static readonly Symbol LANGLE = new Symbol(12, "LANGLE");
		internal static readonly Symbol RANGLE = new Symbol(13, "RANGLE");
		internal static readonly Symbol STAR = new Symbol(14, "RANGLE");

		internal static readonly Symbol EOF = new Symbol(FILE_EOF, "EOF");
		internal static readonly Symbol ERROR = new Symbol(99, "ERROR");

		internal static Symbol ReadSymbol(TextReader rdr)
		{
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadSymbol");
		    Symbol ans = NONE;
			while (ans == NONE)
			{
				// ERROR is the default each time round, so any unmatched character, such as '#',
				// or a '/' not followed by '/' or '*', produces ERROR.
				ans = ERROR;
				int ch = rdr.Read();
				while (IsLayout(ch))
					ch = rdr.Read();

				switch (ch)
				{
					case -1: ans = EOF; break;
					case ',': ans = COMMA; break;
					case ':': ans = COLON; break;
					case '|': ans = VBAR; break;
					case '(': ans = LPAREN; break;
					case '{': ans = LBRACE; break; 
					case '}': ans = RBRACE; break; 
					case '[': ans = LBRACKET; break; 
					case ']': ans = RBRACKET; break; 
					case '<': ans = LANGLE; break; 
					case '>': ans = RANGLE; break; 
					case '*':
						// Two-character tokens use one character of lookahead: "*(" gives LARRAY
						// and a lone '*' gives STAR, while ")*" gives RARRAY and a lone ')' gives
						// RPAREN.
						if (Peek(rdr) == '(') {
							GrabChar(rdr);
							ans = LARRAY;
						} else {
							ans = STAR;
						}
						break;
					case ')':
						if (Peek(rdr) == '*') {
							GrabChar(rdr);
							ans = RARRAY;
						} else {
							ans = RPAREN;
						}
						break;
					case '/':
						// The first '/' is already consumed; the second '/' or '*' is consumed
						// here and passed on so ReadComment knows which comment form it is
						// reading.
						if (rdr.Peek() == '/' || rdr.Peek() == '*') {
							char ans2 = GrabChar(rdr);
							ans = ReadComment(rdr, ans2);
						}
						break;
					default:
						if (IsDigit(ch))
							ans = NumericSymbol.ReadNumber(rdr, (char) ch);
						else if (IsIDStart(ch))
							ans = IdentifierSymbol.ReadIdentifier(rdr, (char) ch);
						break;
				}
			}
		    
            if (tc.EntryEnabled) Tr.Exit(tc, "ReadSymbol");
		    return ans;
		}

		/// <summary>
		/// Consumes one character, unlike Peek, which leaves it in the reader for the next read.
		/// </summary>
		protected static char GrabChar(TextReader rdr)
		{
			return convertToCharacter(rdr.Read());
		}

		protected static char Peek(TextReader rdr)
		{
			return convertToCharacter(rdr.Peek());
		}

		/// <summary>
		/// If the cast raises OverflowException, -1 is reported as an unexpected end of file and
		/// any other value is reported by number, both as JMFSchemaFormatException.
		/// </summary>
		private static char convertToCharacter(int integer)
		{
	        try
			{
	            return (char) integer;
	        }
			catch (OverflowException)
			{
	            if (integer == FILE_EOF)
				{
	                throw new JMFSchemaFormatException("An unexpected End-Of-File was encountered parsing the schema.");
	            }
				throw new JMFSchemaFormatException("The value " + integer + " could not be interpreted as a character.");
	        }
		}

		protected static bool IsLayout(int ch)
		{
			return ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n';
		}

		protected static bool IsDigit(int ch)
		{
			return ch >= '0' && ch <= '9';
		}

		protected static bool IsIDStart(int ch)
		{
			return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || ch == '_';
		}

		/// <summary>
		/// After the first character, identifiers may also hold digits, '.' and '-', so "a.b-1"
		/// reads as one identifier.
		/// </summary>
		protected static bool IsIDChar(int ch)
		{
			return IsIDStart(ch) || IsDigit(ch) || ch == '.' || ch == '-';
		}

		private static Symbol ReadComment(TextReader rdr, char startingch)
		{
	        if (tc.EntryEnabled) Tr.Entry(tc, "ReadComment");
	        int ch;
	        if (startingch == '/') {
	            // then this is a double-forward-slash comment
	            String comment = rdr.ReadLine();
	            if (tc.DebugEnabled) Tr.Debug(tc, "Read a one line comment: " + comment);
	        } else {
	            // then this is a /* comment. */
	            ch = (int) startingch;
	            StringBuilder sb = new StringBuilder();
	            if (tc.DebugEnabled) sb.Append(startingch);
	            while (true) {
	                while (ch != '*' && ch != -1) {
	                    ch = rdr.Read();
	                    if (tc.DebugEnabled) sb.Append((char) ch);
	                }
	                ch = rdr.Read();
	                if (ch == '/' || ch == -1)
	                    break; 
	            }
	            if (tc.DebugEnabled) {
	                String comment = sb.ToString();
	                Tr.Debug(tc, "Read a comment: " + comment);
	            }
	        }
	        if (tc.EntryEnabled) Tr.Exit(tc, "ReadComment");
	        return NONE;
		}
		
		public override String ToString() {
		    return base.ToString() + " (" + _name + ")";
		}

	    internal virtual string Name
	    {
	        get { return _name; }
	    }
	}
	
	/// <summary>
	/// Carries the identifier's text; its Name override returns that text instead of the kind name
	/// "IDENTIFIER".
	/// </summary>
	internal class IdentifierSymbol : Symbol
    {
        private const string DYNAMIC_TYPE = "Dynamic";
        private string _string;
        
        public IdentifierSymbol(String s) 
            : base(IDENTIFIERKIND, IDENTIFIERNAME)
        {
            _string = s;
        }
		
        /// <summary>
        /// Peeks before consuming, so the first character that cannot continue the identifier stays
        /// in the reader for the next ReadSymbol call.
        /// </summary>
        internal static Symbol ReadIdentifier(TextReader rdr, char ch)
        {
            StringBuilder ans = new StringBuilder();
            ans.Append(ch);
            ch = Peek(rdr);
            while (IsIDChar(ch))
                {
                    GrabChar(rdr);
                    ans.Append(ch);
                    ch = Peek(rdr);
                }
            return new IdentifierSymbol(ans.ToString());
        }
        
        internal override String Name {
            get { return _string; }
        }
        
        /// <summary>
        /// True only for the exact, case-sensitive text "Dynamic".
        /// </summary>
        internal bool IsDynamicType()
        {
            return DYNAMIC_TYPE.Equals(_string);
        }
    }
}
