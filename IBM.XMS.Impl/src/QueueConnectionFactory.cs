/*
 * Factory for point-to-point connections. Both CreateQueueConnection overloads go through the
 * two-argument form. That form calls the inherited CreateConnection and casts the result to
 * IQueueConnection. InstantiateConnection is the override that builds QueueConnection objects from
 * a core connection and pass-through properties, so a cast succeeds when the connection comes from
 * that override. The constructor only records the connection type in the base class, and every
 * method adds entry, exit and debug tracing.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  internal class QueueConnectionFactory : ConnectionFactory,
                                          IQueueConnectionFactory,
                                          IConnectionFactory
  {
    internal QueueConnectionFactory(ConnectionType connType) : base(connType)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ctor()");
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor()");
      }
    }

    public IQueueConnection CreateQueueConnection(string userName,
                                                  string password)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ctor(String, String)");
        // The cast throws InvalidCastException if CreateConnection returns an object that does not
        // implement IQueueConnection.
        IQueueConnection qc = (IQueueConnection)CreateConnection(userName, password);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ctor(String, String): return QueueConnection : " + qc);

        return qc;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor(String, String)");
      }
    }

    public IQueueConnection CreateQueueConnection()
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ctor()");
        // Passes null for both user name and password, so the overload without credentials shares
        // one code path with the two-argument form, including its cast.
        IQueueConnection qc = CreateQueueConnection(null, null);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ctor(): return QueueConnection : " + qc);

        return qc;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor()");
      }
    }

    /// <summary>
    /// Wraps the given core connection in a new QueueConnection, which passes both arguments
    /// unchanged to the Connection base.
    /// </summary>
    protected override Connection InstantiateConnection(ISICoreConnection coreConn,
                                                        IDictionary passThruProps)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "InstantiateConnection()");
        QueueConnection qc = new QueueConnection(coreConn, passThruProps);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateConnection(): return QueueConnection : " + qc);
        return qc;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "InstantiateConnection()");
      }
    }

    private static readonly TraceComponent tc = Tr.Register(
      typeof(QueueConnectionFactory),
      "XmsExternal",
      "IBM.XMS.NLS.CWSIAXMSMessages" );
  }
}
