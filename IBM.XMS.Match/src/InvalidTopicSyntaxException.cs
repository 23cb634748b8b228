/*
 * Serializable exception that carries only the caller's message.
 */
using System;

namespace IBM.XMS.Match
{
  [Serializable]
	public class InvalidTopicSyntaxException : Exception
	{
		public InvalidTopicSyntaxException (String msg) : base(msg)
		{
		}
	}
}
