namespace IBM.XMS.Client.WMQ
{
  using System;

  using IBM.XMS.Util;

  /// <summary> This class contains some static helper methods. In particular, it has
  /// overloaded methods to generate a particular XMSException type given a
  /// resource bundle key and the parameters it's supposed to substitute.
  /// </summary>
  internal sealed class XMSErrUtils
  {
    // Message resources file for the external messages.
    private const string MSGS_FILE = "IBM.XMS.NLS.CWSIAXMSMessages";

    /// <summary> Trace component for this class</summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(XMSErrUtils), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

    // the NLS helper registered with the trace component.
    private static NLSHelper nlsHelper = tc.NLSHelper;

    /// <summary>
    /// Exposes the helper taken from this class's trace component, so callers format messages from
    /// the same bundle the exceptions use.
    /// </summary>
    internal static NLSHelper NLS
    {
      get
      {
        return nlsHelper;
      }
    }

    /// <summary> This method creates a new XMException to be thrown by the
    /// framework to indicate a problem with the operation of the public API.
    /// </summary>
    ///
    /// <param name="messageName"> The KEY from the Message File (e.g. XMSCL0001)</param>
    /// <param name="messageParams"> An array of Objects to be substituted into the text of the
    /// located message at the appropriate point.</param>
    /// <param name="caughtException"> If this new exception is being created as a result of
    /// catching some other Exception the other Exception can be passed in
    /// here. May be null.
    /// </param>
    /// <param name="caller"> The Object creating the new Exception. May be null.
    /// </param>
    internal static Exception NewException(Type classType,String messageName, Object[] messageParams = null,
      Exception caughtException = null,
      Object caller = null, TraceComponent theirTc = null)
    {
      // Passes no probe id, so no probe id reaches the exception.
      return NewException(classType, messageName, messageParams, caughtException, caller, theirTc, null);
    }

    /// <summary> This method creates a new XMException to be thrown by the
    /// framework to indicate a problem with the operation of the public API.
    /// </summary>
    ///
    /// <param name="messageName"> The KEY from the Message File (e.g. CWSIA0001)</param>
    /// <param name="messageParams"> An array of Objects to be substituted into the text of the
    /// located message at the appropriate point.</param>
    /// <param name="caughtException"> If this new exception is being created as a result of
    /// catching some other Exception the other Exception can be passed in
    /// here. May be null.
    /// </param>
    /// <param name="caller"> The Object creating the new Exception. May be null.
    /// </param>
    internal static Exception NewException(Type classType, String messageName, Object[] messageParams,
      Exception caughtException,
      Object caller, TraceComponent theirTc, string probeId)
    {
      // The finally block always writes the exit trace, even if exception creation itself throws.
      try
      {
        if (tc.EntryEnabled) { Tr.Entry(tc, "NewException() "); }

        // The message text comes from the bundle registered with tc, not from the one named by
        // MSGS_FILE.
        Exception e = ExceptionHelper.Create(classType, messageName, messageParams, nlsHelper, caller, caughtException, probeId);

        // Debug output goes to the caller's trace component, so it appears under the caller's
        // class; it is skipped when theirTc is null.
        if (theirTc != null && theirTc.DebugEnabled)
          Tr.Debug(theirTc, "NewException() : exception created : " + e);

        return e;
      }
      finally
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "NewException() "); }
      }
    }

  }
}
