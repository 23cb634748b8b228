using System;
namespace IBM.XMS.Util{
	/// <summary>
	/// A delegate taking an object, and returning an object for use in
	/// resource pools.
	/// </summary>
	public delegate IPool CreatePoolHandler (String name, Object context);
}
