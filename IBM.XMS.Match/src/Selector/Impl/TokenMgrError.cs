using System;
using System.Text;

namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary>
	/// This error class defines the various reasons that 
	/// an exception may be thrown.
	/// </summary>
    [Serializable]
	internal class TokenMgrError : Error
	{
		/// <summary> Lexical error ocurred.</summary>
		internal const int LEXICAL_ERROR = 0;
		
		/// <summary> An attempt wat made to create a second instance of a static token manager.</summary>
		internal const int STATIC_LEXER_ERROR = 1;
		
		/// <summary> Tried to change to an invalid lexical state.</summary>
		internal const int INVALID_LEXICAL_STATE = 2;
		
		/// <summary> Detected (and bailed out of) an infinite loop in the token manager.</summary>
		internal const int LOOP_DETECTED = 3;
		
		/// <summary> Indicates the reason why the exception is thrown. It will have
		/// one of the above 4 values.
		/// </summary>
		internal int errorCode;
		
		/// <summary>
		/// Basic default ctor
		/// </summary>
		public TokenMgrError():base()
		{
		}
		
		/// <summary>
		/// Ctor for this type of error
		/// </summary>
		/// <param name="message">String</param>
		/// <param name="reason">Integer</param>
		public TokenMgrError(System.String message, int reason):base(message)
		{
			// The reason is stored as given, with no range check.
			errorCode = reason;
		}
		
		/// <summary>
		/// Ctor from the lexer state at the point of error
		/// </summary>
		/// <param name="eofSeen">True if the end of input was reached</param>
		/// <param name="lexState">Lexer state</param>
		/// <param name="errorLine">First line where error occurred</param>
		/// <param name="errorColumn">First column on error line</param>
		/// <param name="errorAfter">String immedately prior to error for formatting</param>
		/// <param name="curChar">Char at error point</param>
		/// <param name="reason">Reason code</param>
		public TokenMgrError(bool eofSeen, int lexState, int errorLine, int errorColumn, System.String errorAfter, char curChar, int reason):this(LexicalError(eofSeen, lexState, errorLine, errorColumn, errorAfter, curChar), reason)
		{
		}
		
		/// <summary>
		/// Replaces special and non-printable characters in the given string
		/// with their escape sequences.
		/// </summary>
		/// <param name="str">Raw string</param>
		/// <returns>Formatted string</returns>
		protected internal static System.String AddEscapes(System.String str)
		{
            StringBuilder retval = new StringBuilder();
			char ch;
			for (int i = 0; i < str.Length; i++)
			{
				switch (str[i])
				{
					
					case (char) (0): 
						continue;
					
					
					case '\b': 
						retval.Append("\\b");
						continue;
					
					
					case '\t': 
						retval.Append("\\t");
						continue;
					
					
					case '\n': 
						retval.Append("\\n");
						continue;
					
					
					case '\f': 
						retval.Append("\\f");
						continue;
					
					
					case '\r': 
						retval.Append("\\r");
						continue;
					
					
					case '\"': 
						retval.Append("\\\"");
						continue;
					
					
					case '\'': 
						retval.Append("\\\'");
						continue;
					
					
					case '\\': 
						retval.Append("\\\\");
						continue;
					
					
					default: 
						if ((ch = str[i]) < 0x20 || ch > 0x7e)
						{
							System.String s = "0000" + System.Convert.ToString(ch, 16);
							retval.Append("\\u" + s.Substring(s.Length - 4, (s.Length) - (s.Length - 4)));
						}
						else
						{
							retval.Append( ch );
						}
						continue;
					
				}
			}
			return retval.ToString();
		}
		
		/// <summary>
		/// Compute a formatted message to describe a lexical error.
		/// </summary>
		private static System.String LexicalError(bool EOFSeen, int lexState, int errorLine, int errorColumn, System.String errorAfter, char curChar)
		{
			// For example, a tab at line 1, column 5 after a gives: Lexical error at line 1,
			// column 5.  Encountered: "\t" (9), after : "a". When the end of input was seen, <EOF>
			// replaces the char and its code.
			return ("Lexical error at line " + errorLine + ", column " + errorColumn + ".  Encountered: " + (EOFSeen?"<EOF> ":("\"" + AddEscapes(System.Convert.ToString(curChar)) + "\"" + " (" + (int) curChar + "), ")) + "after : \"" + AddEscapes(errorAfter) + "\"");
		}
		
		/// <summary>
		/// Obtain a formatted message from the upstream Error class
		/// </summary>
        public override System.String Message
        {
            get
            {
                // Returns the message fixed at construction; nothing is formatted lazily.
                return base.Message;
            }
        }
	}
}
