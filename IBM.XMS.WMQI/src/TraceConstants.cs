/*
 * Holds a message group name and a message bundle name as constants.
 */
namespace IBM.XMS.WMQI
{
  using System;

    internal struct TraceConstants
    {
       internal const String  MSG_GROUP  = "XmsWmqi" ;
       internal const String  MSG_BUNDLE = "IBM.XMS.NLS.CWSWIMessages" ;
    };
}
