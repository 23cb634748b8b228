using System;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Thrown when the mark of a ByteBuffer is used while no mark is set.
	/// </summary>
	public sealed class InvalidMarkException : InvalidOperationException
	{
		/// <summary>
		/// Creates the exception without a description.
		/// </summary>
		public InvalidMarkException()
		{
		}

		/// <summary>
		/// Creates the exception with the given description.
		/// </summary>
		/// <param name="description">The description of the problem.</param>
		public InvalidMarkException(string description) : base(description)
		{
		}
	}
}
