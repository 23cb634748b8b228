namespace IBM.XMS.WMQ {
////////////////////////////////////////////////////////////////////////////////
/// XMSTraceConstants contains the constant definitions which are used by the
/// WMQ trace implementations.
////////////////////////////////////////////////////////////////////////////////
    struct XMSTraceConstants {
        public const string MSG_GROUP_EXT = "XmsExternal";
        public const string MSG_BUNDLE_EXT = "IBM.XMS.NLS.CWSIAXMSMessages";

        public const string MSG_GROUP_INT = "WMQClient";
        public const string MSG_BUNDLE_INT = "IBM.XMS.NLS.CWSMQMessages";

        /// <summary>
        /// Public aliases fixed to the external group and bundle. Changing these two lines switches
        /// all messages that use MSG_GROUP and MSG_BUNDLE to the internal set.
        /// </summary>
        public const string MSG_GROUP = MSG_GROUP_EXT; 
        public const string MSG_BUNDLE = MSG_BUNDLE_EXT;
    } // end XMSTraceConstants
} // end namespace IBM.XMS.WMQ
