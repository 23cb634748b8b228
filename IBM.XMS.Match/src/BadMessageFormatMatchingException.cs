/*
 * Serializable exception whose string constructor puts a fixed error-in-matching prefix before the
 * caller's text.
 */
using System;

namespace IBM.XMS.Match
{
    [Serializable]
	public class BadMessageFormatMatchingException : Exception
	{
		public BadMessageFormatMatchingException() : base()
		{
		}

		public BadMessageFormatMatchingException(string s):base("Error in matching: "+s)
		{
		}
	}
}
