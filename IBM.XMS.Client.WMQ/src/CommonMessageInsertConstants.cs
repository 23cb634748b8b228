using IBM.XMS.Util;
namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Constants used in InsertMessage to tie constant strings when sending
    /// messages to the logs.
    /// 
    /// </summary>
    /// <seealso cref="CommonConstants">
    /// </seealso>
	class CommonMessageInsertConstants
	{
		/// <summary>Public Constructor</summary>
		public CommonMessageInsertConstants() : base()
		{

		}
	}
}
