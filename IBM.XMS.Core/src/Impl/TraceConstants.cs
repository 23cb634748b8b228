using System;

namespace IBM.XMS.Core.Impl
{
  /// <summary>
  /// Class for core constants. Note that only constants that are used by XMS.NET
  /// and which need to match what is used in the core are declared here.
  /// </summary>
  class TraceConstants
  {
    /// <summary>
    /// Trace group shared by the impl classes; the same literal is used by
    /// SIDestinationAddressFactory.
    /// </summary>
    internal const String MSG_GROUP = "XmsCore";
    internal const String MSG_BUNDLE = "IBM.XMS.NLS.CWSIRMessages";
  }
}
