/*
 * Names two trace message groups with their resource bundles, one external and one internal, and
 * makes the external pair the default group and bundle.
 */
namespace IBM.XMS.Client.WMQ
{
  using System;
  using System.Resources;

  using IBM.XMS.Util;

  internal struct XMSTraceConstants
  {
    internal const String MSG_GROUP_EXT = "XmsExternal";
    internal const String MSG_BUNDLE_EXT = "IBM.XMS.NLS.CWSIAXMSMessages";
    internal const String MSG_GROUP_INT = "WMQClient";
    internal const String MSG_BUNDLE_INT = "IBM.XMS.NLS.CWSMQMessages";

    internal const String MSG_GROUP = MSG_GROUP_EXT;
    internal const String MSG_BUNDLE = MSG_BUNDLE_EXT;
  }
}
