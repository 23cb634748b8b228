using IBM.XMS;
using IBM.XMS.Util;
namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Contains a list of constants common to both the XMSAdmin client
    /// as well as the IBM WebSphere MQ Provider.
    /// 
    /// </summary>
    /// <seealso cref="CommonMessageInsertConstants">
    /// </seealso>
	public class CommonConstants : XMSC
	{
		/// <summary>Public Constructor</summary>
		public CommonConstants() : base()
		{

		}
	}
}
