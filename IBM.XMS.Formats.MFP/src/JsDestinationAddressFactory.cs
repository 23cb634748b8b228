/*
 * Declares the abstract overloads a concrete factory implements to build IJsDestinationAddress
 * values, either from a destination name with a local-only flag or from a system prefix, each
 * taking an SIBUuid8 and optionally a bus name.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Creates instances of JsDestinationAddress for a queue, topic or system destination.
  /// </summary>
  public abstract class JsDestinationAddressFactory : SIDestinationAddressFactory
  {
    public abstract IJsDestinationAddress CreateJsDestinationAddress(
      String destinationName,
      bool localOnly,
      SIBUuid8 meId
    );

    public abstract IJsDestinationAddress CreateJsDestinationAddress(
      String destinationName,
      bool localOnly,
      SIBUuid8 meId,
      String busName
    );

    public abstract IJsDestinationAddress CreateJsSystemDestinationAddress(
      String prefix,
      SIBUuid8 meId
    );

    public abstract IJsDestinationAddress CreateJsSystemDestinationAddress(
      String prefix,
      SIBUuid8 meId,
      String busName
    );

  }
}
