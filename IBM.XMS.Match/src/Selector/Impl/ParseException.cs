using System;
using System.Text;

namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary> This exception is thrown when parse errors are encountered.
	/// </summary>
    [Serializable]
	internal class ParseException : Exception
	{
		/// <summary> True if the message is built from the token information.</summary>
		protected internal bool specialConstructor;

		/// <summary> This is the last token that has been consumed successfully.  If
		/// this object has been created due to a parse error, the token
		/// followng this token will (therefore) be the first error token.
		/// </summary>
		public Token currentToken;

		/// <summary> The token sequences that were expected at the point of error.</summary>
		public int[][] expectedTokenSequences;

		/// <summary> The printable images of the token kinds.</summary>
		public System.String[] tokenImage;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParseException()
        {
            specialConstructor = false;
        }

		/// <summary> Creates an exception whose message is built from the current
		/// token, the expected token sequences and the token images.
		/// </summary>
		public ParseException(Token currentTokenVal, int[][] expectedTokenSequencesVal, System.String[] tokenImageVal):base("")
		{
			// Message reads all three fields and also currentToken.next, so none of them may be
			// null when this constructor is used.
			specialConstructor = true;
			currentToken = currentTokenVal;
			expectedTokenSequences = expectedTokenSequencesVal;
			tokenImage = tokenImageVal;
		}
		
		/// <summary>This constructor already calls the base class constructor.</summary>
		public ParseException(System.String message):base(message)
		{
            specialConstructor = false;
		}
		
		/// <summary> This method has the standard behavior when this object has been
		/// created using the standard constructors.  Otherwise, it uses
		/// "currentToken" and "expectedTokenSequences" to generate a parse
		/// error message and returns it.
		/// </summary>
        public override string Message
        {
            get
            {

                {
                    if (!specialConstructor)
                    {
                        return base.Message;
                    }
                    // Each expected sequence becomes one line of token images. A sequence whose
                    // last kind is not 0 gets "..." appended.
                    System.String expected = "";
                    // maxSize is the length of the longest expected sequence, and at most that
                    // many input tokens are echoed back.
                    int maxSize =0;
                    for (int i = 0; i < expectedTokenSequences.Length; i++)
                    {
                        if (maxSize < expectedTokenSequences[i].Length)
                        {
                            maxSize = expectedTokenSequences[i].Length;
                        }
                        for (int j =0; j < expectedTokenSequences[i].Length; j++)
                        {
                            expected += tokenImage[expectedTokenSequences[i][j]] + " ";
                        }
                        if (expectedTokenSequences[i][expectedTokenSequences[i].Length - 1] != 0)
                        {
                            expected += "...";
                        }
                        expected += eol + "    ";
                    }

                    System.String retval = "Encountered \"";
                    // The echo starts at the first token after the last one consumed successfully.
                    Token tok = currentToken.next;
                    for (int i = 0; i < maxSize; i++)
                    {
                        if (i != 0)
                        {
                            retval += " ";
                        }
                        // A kind-0 token ends the echo. Its image is taken from tokenImage, and no
                        // further tokens are followed.
                        if (tok.kind == 0)
                        {
                            retval += tokenImage[0];
                            break;
                        }
                        retval += Addescapes(tok.image);
                        tok = tok.next;
                    }
                    // The reported line and column belong to the token after currentToken, not to
                    // currentToken itself.
                    retval += "\"" + " at line " + currentToken.next.beginLine + ", column " + currentToken.next.beginColumn + "." + eol;
                    if (expectedTokenSequences.Length == 1)
                    {
                        retval += "Was expecting:" + eol + "    ";
                    }
                    else
                    {
                        retval += "Was expecting one of:" + eol + "    ";
                    }
                    retval += expected;
                    return retval;
                }
            }
        }

        /// <summary>
        /// This is the line separator used when building the message. It is an instance field, so
        /// it is set before Message can be read.
        /// </summary>
        protected internal string eol = Environment.NewLine;

		/// <summary> Used to convert raw characters to their escaped version
		/// when these raw version cannot be used as part of an ASCII
		/// string literal.
		/// </summary>
        protected internal virtual System.String Addescapes(System.String str)
        {
            StringBuilder retval = new StringBuilder();
            char ch;
            for (int i = 0; i < str.Length; i++)
            {
                switch (str[i])
                {

                    // NUL characters are dropped, not escaped.
                    case (char)(0):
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
                            // Pads with zeros on the left and keeps the last four hex digits. A
                            // char is at most 0xFFFF, so four digits always suffice.
                            System.String s = "0000" + System.Convert.ToString(ch, 16);
                            retval.Append("\\u" + s.Substring(s.Length - 4, (s.Length) - (s.Length - 4)));
                        }
                        else
                        {
                            retval.Append(ch);
                        }
                        continue;

                }
            }
            return retval.ToString();
        }
	}
}
