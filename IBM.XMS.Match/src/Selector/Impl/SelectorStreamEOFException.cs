using System;

namespace IBM.XMS.Match.Selector.Impl
{
	/// <summary>
	/// Thrown when there are no more characters left in the
	/// selector stream.
	/// </summary>
    [Serializable]
	internal class SelectorStreamEOFException : System.IO.IOException
	{
		/// <summary>
		/// Empty constructor
		/// </summary>
		public SelectorStreamEOFException():base()
		{
		}
	}
}
