namespace IBM.XMS.Match.Selector.Impl
{
	/*
	* An interface that describes the interactions
	* between the lexer and the character stream.
	*/
	internal interface ICharStream
	{
		/*
		* Returns the column number of the last character for current token (being
		* matched after the last call to BeginTOken).
		*/
		int EndColumn
		{
			// Position values describe the token started by the most recent BeginToken.
			get;
			
		}
		
		/*
		* Returns the line number of the last character for current token (being
		* matched after the last call to BeginTOken).
		*/
		int EndLine
		{
			get;
			
		}
		
		/*
		* Returns the column number of the first character for current token (being
		* matched after the last call to BeginTOken).
		*/
		int BeginColumn
		{
			get;
			
		}
		
		/*
		* Returns the line number of the first character for current token (being
		* matched after the last call to BeginTOken).
		*/
		int BeginLine
		{
			get;
			
		}
		
		/*
		* Returns the next character from the selected input.  The method
		* of selecting the input is the responsibility of the class
		* implementing this interface.  Can throw any IOException.
		*/
		char ReadChar();
		
		/*
		* Backs up the input stream by amount steps, so that the lexer
		* can re-read characters it has already consumed.
		*/
		void Backup(int amount);
		
		/*
		* Returns the next character that marks the beginning of the next token.
		*/
		char BeginToken();
		
		/*
		* Returns the string made up of the characters matched for the current token.
		*/
		string GetImage();
		
		/*
		* Returns the suffix of length len of the matched token.
		* Note that this will throw a NullPointerException method if GetSuffix is
		* invoked without at least one call to BeginToken.
		*/
		char[] GetSuffix(int len);
		
		/*
		* The lexer calls this function to indicate that it is done with the stream
		* and hence implementations can free any resources held by this class.
		* Once a class has called done, it may not be used again unless
		* re-initialized.  Additionally, since it's okay to call done more than
		* once, the implementation of this interface should handle multiple
		* done calls by ignoring subsequent calls after the first.
		*/
		void Done();
	}
}
