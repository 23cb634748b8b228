/*
 * Serializable exception that carries only the caller's message.
 */
using System;

namespace IBM.XMS.Match
{
    [Serializable] 
	public class QuerySyntaxException : Exception
	{
		public QuerySyntaxException (string msg) : base(msg)
		{
		}
	}
}
