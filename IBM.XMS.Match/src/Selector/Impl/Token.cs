namespace IBM.XMS.Match.Selector.Impl
{
	
	/// <summary>  Describes the input token stream.  </summary>
	internal class Token
	{
		
		/// <summary> An integer that describes the kind of this token.
		/// </summary>
		public int kind;
		
		/// <summary>beginLine and beginColumn describe the position of the first
		/// character of this token; endLine and endColumn describe the position of
		/// the last character of this token.
		/// </summary>
		public int beginLine, beginColumn, endLine, endColumn;
		
		/// <summary> The string image of the token.</summary>
		public string image;
		
		/// <summary>
		/// A reference to the next regular (non-special) token from the input
		/// stream.  If this is the last token from the input stream, or if the
		/// token manager has not read tokens beyond this one, this field is
		/// set to null.  This is true only if this token is also a regular
		/// token.  Otherwise, see below for a description of the contents of
		/// this field.
		/// </summary>
		public Token next;
		
		/// <summary>
		/// This field is used to access special tokens that occur prior to this
		/// token, but after the immediately preceding regular (non-special) token.
		/// If there are no such special tokens, this field is set to null.
		/// When there are more than one such special token, this field refers
		/// to the last of these special tokens, which in turn refers to the next
		/// previous special token through its specialToken field, and so on
		/// until the first special token (whose specialToken field is null).
		/// The next fields of special tokens refer to other special tokens that
		/// immediately follow it (without an intervening regular token).  If there
		/// is no such token, this field is null.
		/// </summary>
		public Token specialToken;
		
		/// <summary>
		/// Returns the image.
		/// </summary>
		public override string ToString()
		{
			// May return null for a token whose image has not been set.
			return image;
		}
		
		/// <summary>
		/// Returns a new Token object.
		/// </summary>
		public static Token NewToken(int ofKind)
		{
			// The new token has kind 0 and a null image until the caller sets them.
			// ParseException.Message treats kind 0 as the end of the token chain.
			return new Token();
		}
	}
}
