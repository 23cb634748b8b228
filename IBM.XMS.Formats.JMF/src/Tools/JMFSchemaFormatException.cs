namespace IBM.XMS.Formats.JMF.Tools
{
	//
	// Reports a schema text that could not be parsed.
	//
	public class JMFSchemaFormatException : JMFException
	{
		/// <summary>
		/// Thrown by the symbol reader on unexpected end of input or unreadable characters.
		/// </summary>
		public JMFSchemaFormatException()
		{
		}

		public JMFSchemaFormatException(string message) : base(message)
		{
		}
	}
}
