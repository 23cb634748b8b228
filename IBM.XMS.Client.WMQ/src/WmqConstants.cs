using System.Runtime;
using System.Security.Principal;

using IBM.XMS;
using IBM.XMS.Client.Impl;

namespace IBM.XMS.Client.WMQ
{
    /// <include file='../Include/IBMXMSClientWMQ_All.xml' path='IBMXMS/members[@name="WmqConstants"]/docs/*' />
    public class WmqConstants : CommonConstants
    {
        // Constructor
        /// <include file='../Include/IBMXMSClientWMQ_All.xml' path='IBMXMS/members[@name="WmqConstants"]/docs/*' />
        public WmqConstants()
        {
        }
    }
}
