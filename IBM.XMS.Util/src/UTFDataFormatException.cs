using System;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Exception UTFDataFormatException
	/// </summary>
	public class UTFDataFormatException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public UTFDataFormatException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">The exception message</param>
		public UTFDataFormatException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">The exception message</param>
		/// <param name="innerException">The inner exception</param>
		public UTFDataFormatException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
