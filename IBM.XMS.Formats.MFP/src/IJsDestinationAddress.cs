/*
 * Extends ISIDestinationAddress with a read-only local-only flag and a settable ME and bus name.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public interface IJsDestinationAddress : ISIDestinationAddress
  {
    bool IsLocalOnly { get; }

       SIBUuid8 ME { get; set; }

       String BusName{ get; set; }
  }
}
