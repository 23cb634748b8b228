/*
 * Serializable exception for severe matching errors. Its string and inner-exception constructors
 * put a fixed severe-error prefix before the message.
 */
using System;

namespace IBM.XMS.Match
{
    [Serializable]
	public class MatchingException : Exception
	{
		public MatchingException() : base()
		{
		}

		public MatchingException(string s):base("Severe error in matching: "+s)
		{
		}

		public MatchingException(Exception e) : base("Severe error in matching: ",e)
		{
		}
	}
}
