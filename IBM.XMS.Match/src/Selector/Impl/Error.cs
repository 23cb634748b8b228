using System;

namespace IBM.XMS.Match.Selector.Impl
{
	//--------------------------------------------------------------------------------
	// Unchecked exception thrown when an internal error occurs in the selector
	// evaluator or transformer.
	//--------------------------------------------------------------------------------
	[global::System.Serializable]
	internal class Error : SystemException
	{
		public Error() : base()
		{}

		public Error(String msg) : base(msg)
		{}
	}
}//Package
