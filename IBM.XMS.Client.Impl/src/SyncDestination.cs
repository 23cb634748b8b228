using System;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Unwraps a destination that carries a synchronised destination (ISyncDestination, linked by the
  /// admin Reference when two factories return an object for one reference) to its XMS client
  /// destination, before the session and the producer check and use it.
  /// </summary>
  internal sealed class SyncDestination
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(SyncDestination),
                                                            "XmsClientImpl",
                                                            "IBM.XMS.NLS.CWSMQMessages");

    private SyncDestination()
    {
    }

    /// <summary>
    /// Replaces dest by the destination stored within it when dest is not itself an XMS client
    /// destination and the stored one is; any other destination is left as it is.
    /// </summary>
    /// <param name="dest">the destination handed to the caller</param>
    /// <param name="methodName">the calling method, for the trace</param>
    internal static void ExtractMqDestination(ref IDestination dest, String methodName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExtractMqDestination(IDestination, String)", dest, methodName);
      try
      {
        if (!(dest is XmsDestinationImpl) && dest is ISyncDestination)
        {
          IDestination mqDest = ((ISyncDestination)dest).SynchronisedDestination;
          if (mqDest is XmsDestinationImpl)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, methodName + ": using the synchronised destination " + mqDest);
            dest = mqDest;
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExtractMqDestination(IDestination, String)", dest);
      }
    }
  }
}
