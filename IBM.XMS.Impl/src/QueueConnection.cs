/*
 * Connection for point-to-point messaging. The constructor passes the core connection and the
 * pass-through properties to Connection unchanged. CreateQueueSession calls the inherited
 * CreateSession and casts the result to QueueSession. InstantiateSession is the override that
 * builds QueueSession objects, and each one is bound to this connection. All methods wrap their
 * work in entry and exit tracing that runs only when the trace component has it enabled.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  internal class QueueConnection : Connection, IQueueConnection
  {
    internal QueueConnection(ISICoreConnection coreConnection,
                             IDictionary passThruProps) : base(coreConnection, passThruProps)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ctor(IDictionary)");
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor(IDictionary)");
      }
    }

    /// <summary>
    /// The new modifier hides any base member with the same signature. The cast throws
    /// InvalidCastException if CreateSession returns a session that is not a QueueSession.
    /// </summary>
    public new IQueueSession CreateQueueSession(Boolean transacted, AcknowledgeMode acknowledgeMode)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "CreateQueueSession()");
        if (tc.DebugEnabled)
        {
          // The parameter string is formatted only when debug tracing is on, so normal calls do
          // not pay for string.Format.
          string dbgstr = string.Format("Params: transacted = {0}, acknowledgeMode = {1}",
           transacted, acknowledgeMode);
          Tr.Debug(tc, "CreateQueueSession(): " + dbgstr);
        }
        QueueSession session = (QueueSession)CreateSession(transacted, acknowledgeMode);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateQueueSession: returns IQueueSession : " + session);
        return session;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateQueueSession()");
      }
    }

    /// <summary>
    /// Each call builds a new QueueSession and passes this connection as its owner, together with
    /// the given core connection and settings.
    /// </summary>
    protected override Session InstantiateSession(Boolean transacted, AcknowledgeMode ackMode, ISICoreConnection coreConnection)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "InstantiateSession()");
        if (tc.DebugEnabled)
        {
          string dbgstr = string.Format(
           "Params: transacted = {0}\nackMode = {1}\ncoreConnection = {2}",
           transacted, ackMode, coreConnection);
          Tr.Debug(tc, "InstantiateSession(): " + dbgstr);
        }
        QueueSession sess = new QueueSession(transacted, ackMode, coreConnection, this);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateSession(): return Session : " + sess);

        return sess;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "InstantiateSession()");
      }
    }

    /// <summary>
    /// Used by every trace call in this class; the static field is initialised once per type.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(
      typeof(QueueConnection),
      "XmsExternal",
      "IBM.XMS.NLS.CWSIAXMSMessages" );
  }
}
