using System;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
	/// <summary>
	/// IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.IdAllocatorException.
	/// </summary>
	[Serializable()]
	internal sealed class IdAllocatorException : System.Exception
	{
		/// <summary>
		/// Construct a new, uninitialised, IdAllocatorException.
		/// </summary>
		public IdAllocatorException() : base()
		{
		}
	}
}
