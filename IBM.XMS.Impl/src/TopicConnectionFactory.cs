using System;
using System.Collections;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// An XMS TopicConnectionFactory object encapsulates a set of connection
  /// configuration parameters that has been defined by an administrator.
  ///
  /// A client uses Topic Factory to create Topic Connections. The use of
  /// request queue and topic specific factories is the preferred approach
  /// to using the generic factories.
  /// </summary>
  internal class TopicConnectionFactory : ConnectionFactory, ITopicConnectionFactory
  {
    #region Private static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicConnectionFactory),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private static fields.

    #region Public Constructors
    /// <summary>
    /// Constructor of TopicConnectionFactory.
    /// </summary>
    internal TopicConnectionFactory(ConnectionType connType)
      : base(connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
      try
      { }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
      }
    }
    #endregion Public Constructors

    #region Public Methods

    /// <summary>
    /// Creates a Topic connection with the specified user identity.
    ///
    /// From ITopicConnectionFactory.
    /// </summary>
    /// 
    /// <returns> ITopicConnection .
    /// </returns>
    /// 
    /// <param name="userName"> user name .
    /// </param>
    /// <param name="password"> password .
    /// </param>
    /// 
    public ITopicConnection CreateTopicConnection(String userName, String password)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(String, String)");
      try
      {
        ITopicConnection result =
            (ITopicConnection)CreateConnection(userName, password);
        if (tc.DebugEnabled) Tr.Debug(tc, "ctor(String, String): return TopicConnection : " + result);
        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(String, String)");
      }
    }

    /// <summary>
    /// Creates a Topic connection with default user identity.
    ///
    /// From ITopicConnectionFactory.
    /// </summary>
    /// 
    /// <returns> ITopicConnection .
    /// </returns>
    /// 
    ITopicConnection ITopicConnectionFactory.CreateTopicConnection()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
      try
      {
        // Passing null for both credentials means the default user identity is used.
        ITopicConnection result = CreateTopicConnection(null, null);
        if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): return TopicConnection : " + result);
        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
      }
    }
    #endregion Public Methods

    #region implement abstract method

    /// <summary>
    /// Method to instantiate a TopicConnection.
    /// </summary>
    /// 
    /// <returns> Connection .
    /// </returns>
    /// 
    /// <param name="coreConn"> core connection .
    /// </param>
    /// <param name="passThruProps"> used to set up XMSC.J2EEPassThroughProperties .
    /// </param>
    /// 
    protected override Connection InstantiateConnection(ISICoreConnection coreConn, IDictionary passThruProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateConnection()");
      try
      {
        // The base factory calls this override to create connections, which is why every
        // connection from this factory is a TopicConnection.
        TopicConnection result = new TopicConnection(coreConn, passThruProps);
        if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConnection(): return TopicConnection : " + result);
        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateConnection()");
      }
    }
    #endregion implement abstract method
  }// End of class TopicConnectionFactory
}
