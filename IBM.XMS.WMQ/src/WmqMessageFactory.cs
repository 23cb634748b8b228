namespace IBM.XMS.WMQ
{
  using System.Collections.Generic;
  using System.Diagnostics;

  using System.Security;

  // Import XMS packages
  using XMSC = IBM.XMS;
  using XMSP = IBM.XMS.Provider;
  using XMSA = IBM.XMS.Admin;
  using XMSU = IBM.XMS.Util;

  // ---------------------------------------------------------------------------
  // .NET implementation of XMS objects
  // One-to-one mapping with XMSP object expected.
  // NOTE: Internal class (not public)
  // ---------------------------------------------------------------------------
  internal class WmqMessageFactory : XMSP.ProviderMessageFactory
  {
    /// <summary>
    /// Registered once per type and shared by every instance and every method; all trace calls
    /// below are checked against its switches first, so tracing costs only a flag test when it is
    /// off.
    /// </summary>
    private static readonly XMSU.TraceComponent tc =
      XMSU.Tr.Register(
          typeof(WmqMessageFactory),
          "WMQClient",
          "IBM.XMS.NLS.CWSMQMessages");

    // SCCS info
    static WmqMessageFactory()
    {
      // Static field initializers run before the static constructor body, so tc is already
      // registered here. This debug line is written at most once per application domain, when the
      // type is first used.
      if (tc.DebugEnabled)
        XMSU.Tr.Debug(tc, "static", "SCCS id",
          "@(#) clients/dotnetclient/src/code/Wmq/Impl/WmqMessageFactory.cs, netClient, nn200, nn200-L140304  1.3.1.1 09/08/14 15:40:49");
    }

    // ---------------------------------------------------------------------------
    // Method to create XMS Message objects
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderBytesMessage CreateBytesMessage(
                XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "createBytesMessage(ProviderSession)";

      // Entry is traced before the session is inspected, so the trace shows the session as
      // received, even when it is null.
      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, session);

      // Select the correct WmqBytesMessage;
      // either 'remote (Client)' or 'local (Queue Manager bound)'
      XMSP.ProviderBytesMessage msg;
      // Both branches build the same message type, so a session of any kind, including a null one,
      // gets a WmqBytesMessage; the branch only decides whether the exit trace carries 1 or 5.
      if (session is WmqSession)
      {
        msg = new WmqBytesMessage();
        // The exit trace is gated on EntryEnabled rather than a separate exit switch, so entry and
        // exit records stay paired in the trace.
        if (tc.EntryEnabled)
          XMSU.Tr.Exit(tc, methodName, msg, 1);
        return msg;
      }

      // Reached for any session that is not a WmqSession, including null, since the "is" test is
      // false for null.
      msg = new WmqBytesMessage();
      if (tc.EntryEnabled)
        XMSU.Tr.Exit(tc, methodName, msg, 5);
      return msg;
    } // end method createBytesMessage(ProviderSession)

    // ---------------------------------------------------------------------------
    // Method to create XMS Message objects
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderMapMessage CreateMapMessage(XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "createMapMessage(ProviderSession)";

      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, session);

      // Select the correct WmqMapMessage;
      // either 'remote (Client)' or 'local (Queue Manager bound)'
      XMSP.ProviderMapMessage msg;
      // As with bytes messages, both outcomes create a WmqMapMessage and differ only in the trace
      // id passed on exit.
      if (session is WmqSession)
      {
        msg = new WmqMapMessage();
        if (tc.EntryEnabled)
          XMSU.Tr.Exit(tc, methodName, msg, 1);
        return msg;
      }

      msg = new WmqMapMessage();
      if (tc.EntryEnabled)
        XMSU.Tr.Exit(tc, methodName, msg, 5);
      return msg;
    } // end method createMapMessage(ProviderSession)

    // ---------------------------------------------------------------------------
    // Method to create XMS Message objects
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderMessage CreateMessage(XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "createMessage(ProviderSession)";

      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, session);

      // Select the correct WmqMessage;
      // either 'remote (Client)' or 'local (Queue Manager bound)'
      XMSP.ProviderMessage msg;
      // Both outcomes create a WmqNullMessage, the type used here for a plain message with no body
      // kind.
      if (session is WmqSession)
      {
        msg = new WmqNullMessage();
        if (tc.EntryEnabled)
          XMSU.Tr.Exit(tc, methodName, msg, 1);
        return msg;
      }

      msg = new WmqNullMessage();
      if (tc.EntryEnabled)
        XMSU.Tr.Exit(tc, methodName, msg, 5);
      return msg;
    } // end method createMessage(ProviderSession)

    // ---------------------------------------------------------------------------
    // Method to create XMS Message objects
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderObjectMessage CreateObjectMessage(
                XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "createObjectMessage(ProviderSession)";

      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, session);

      // Select the correct WmqObjectMessage;
      // either 'remote (Client)' or 'local (Queue Manager bound)'
      XMSP.ProviderObjectMessage msg;
      // Both outcomes create a WmqObjectMessage and differ only in the exit trace id.
      if (session is WmqSession)
      {
        msg = new WmqObjectMessage();
        if (tc.EntryEnabled)
          XMSU.Tr.Exit(tc, methodName, msg, 1);
        return msg;
      }

      msg = new WmqObjectMessage();
      if (tc.EntryEnabled)
        XMSU.Tr.Exit(tc, methodName, msg, 5);
      return msg;
    } // end method createObjectMessage(ProviderSession)

    // ---------------------------------------------------------------------------
    // Method to create XMS Message objects
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderStreamMessage CreateStreamMessage(XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "createStreamMessage(ProviderSession)";

      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, session);

      // Select the correct WmqStreamMessage;
      // either 'remote (Client)' or 'local (Queue Manager bound)'
      XMSP.ProviderStreamMessage msg;
      // Both outcomes create a WmqStreamMessage and differ only in the exit trace id.
      if (session is WmqSession)
      {
        msg = new WmqStreamMessage();
        if (tc.EntryEnabled)
          XMSU.Tr.Exit(tc, methodName, msg, 1);
        return msg;
      }

      msg = new WmqStreamMessage();
      if (tc.EntryEnabled)
        XMSU.Tr.Exit(tc, methodName, msg, 5);
      return msg;
    } // end method createStreamMessage(ProviderSession)

    // ---------------------------------------------------------------------------
    // Method to create XMS Message objects
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderTextMessage CreateTextMessage(
                XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "createTextMessage(ProviderSession)";

      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, session);

      // Select the correct WmqTextMessage;
      // either 'remote (Client)' or 'local (Queue Manager bound)'
      XMSP.ProviderTextMessage msg;
      // Both outcomes create a WmqTextMessage and differ only in the exit trace id.
      if (session is WmqSession)
      {
        msg = new WmqTextMessage();
        if (tc.EntryEnabled)
          XMSU.Tr.Exit(tc, methodName, msg, 1);
        return msg;
      }

      msg = new WmqTextMessage();
      if (tc.EntryEnabled)
        XMSU.Tr.Exit(tc, methodName, msg, 5);
      return msg;
    } // end method createTextMessage(ProviderSession)

    // ---------------------------------------------------------------------------
    // Method to convert a message to the correct type for the session
    // ---------------------------------------------------------------------------
    public virtual XMSP.ProviderMessage ConvertMessageUsingSession(
                XMSP.ProviderMessage message, XMSP.ProviderSession session)
    {
      // Method name used in tracing
      string methodName = "convertMessageUsingSession(ProviderMessage,ProviderSession)";

      // The message and the session are both recorded on entry so that a trace shows what was
      // passed in.
      if (tc.EntryEnabled)
        XMSU.Tr.Entry(tc, methodName, message, session);

      // The message is returned as the same instance it came in as, with no copy, no type check
      // and no dependence on the session, so a null message comes back as null.
      return message;
    }
  } // end class WmqMessageFactory
}
