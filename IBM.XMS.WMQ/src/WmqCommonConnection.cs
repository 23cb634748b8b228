/*
 * Connection contract that adds temporary-destination creation and deletion to the inherited
 * provider-connection and property-context interfaces.
 */
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Admin;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
interface WmqCommonConnection : ProviderConnection, XmsPropertyContext, XmsReadablePropertyContext
{
    WmqDestination CreateTemporaryDestination(int destType, XmsPropertyContext propContext);
    void DeleteTemporaryDestination(WmqDestination dest);
}

}
