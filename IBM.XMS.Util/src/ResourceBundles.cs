using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A class acting as a datatype to hold all resource bundle constants
    /// </summary>
    public class ResourceBundles
    {
        // ResourceBundle constants for CWSI
        public const String RES_COMMS = "IBM.XMS.NLS.CWSICMessages";
        public const String RES_UTIL  = "IBM.XMS.NLS.CWSIUMessages";
        public const String RES_CORE  = "IBM.XMS.NLS.CWSIRMessages";
        public const String RES_MFP   = "IBM.XMS.NLS.CWSIFMessages";
        
        // ResourceBundle constants for XMS
        public const String RES_XMS_INT   = "IBM.XMS.NLS.CWSIAXMSMessages";
        public const String RES_XMS_EXT   = "IBM.XMS.NLS.CWSIAXMSMessages";

        // ResourceBundle constants for RMM
        public const String RES_MULTICAST = null;

        // ResourceBundle constants for SSL
        public const String RES_SSL = "IBM.XMS.NLS.XMSCSMessages";

        // ResourceBundle constants for SIB
        public const String RES_SIB_TRM   = "IBM.XMS.NLS.CWSITMessages";
        public const String RES_SIB_JFAP  = "IBM.XMS.NLS.CWSIJMessages";
        public const String RES_SIB       = "IBM.XMS.NLS.CWSIBMessages";
        public const String RES_SIB_COMMS = "IBM.XMS.NLS.CWSICMessages";

        // ResourceBudle constant for WMQI
        public const String RES_WMQI = "IBM.XMS.NLS.CWSWIMessages";

        // ResourceBundle constants for Matchspace
        public const String RES_MATCH  = "IBM.XMS.NLS.CWSIHMessages";

        // ResourceBundle constants for Admin
        public const String RES_ADMIN = "IBM.XMS.NLS.XMSAOMessages";

        // ResourceBundle constants for WMQ Client
        public const String RES_MQ_CLIENT = "IBM.XMS.NLS.CWSMQMessages";

        public const String RES_API = "IBM.XMS.NLS.XMSAPMessages";

        public const String RES_WMQ_COMMON = "IBM.XMS.WMQ.Common.XMSFMQ.MessageResourceBundle";

    }
}
