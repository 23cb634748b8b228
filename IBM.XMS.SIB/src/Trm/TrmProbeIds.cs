/*
 * Holds the probe identifier strings passed to FFDCFilter.ProcessException, so each failure
 * capture point in the TRM connection code reports its own distinct id.
 */
namespace IBM.XMS.SIB.Trm
{
    internal class TrmProbeIds
    {
        internal const string ClientAttachHandler_Connect_1 = "XMS_TRM_1";
        internal const string TrmSICoreConnectionFactory_TrmSICoreConnectionFactory_1 = "XMS_TRM_2";
        internal const string TrmSICoreConnectionFactoryImpl_CreateConnection_1 = "XMS_TRM_3";
        internal const string TrmSICoreConnectionFactoryImpl_Bootstrap_1 = "XMS_TRM_4";
        internal const string TrmSICoreConnectionFactoryImpl_Bootstrap_2 = "XMS_TRM_5";
        internal const string TrmSICoreConnectionFactoryImpl_Attach_1 = "XMS_TRM_6";
    }
}
