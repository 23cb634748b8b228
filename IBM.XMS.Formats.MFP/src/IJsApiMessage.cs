/*
 * Combines IJsMessage, ISIBusMessage and ICommonMessageHeaders, and adds string header properties,
 * lookup of user properties by name, and a store of system context objects keyed by string.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public interface IJsApiMessage : IJsMessage, ISIBusMessage, ICommonMessageHeaders
  {
    #region Accessor methods

    string ApiMessageId { get; set; }

    string CorrelationId { get; set; }

    string UserId { get; set; }

    string Format { get; set; }

    object GetUserProperty(string name);

    bool UserPropertyExists(string name);

    void PutSystemContextItem(string key, Object item);

    Object GetSystemContextItem(string key);

    #endregion
  }
}
