using System;
using System.Collections;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// A TopicConnection is an active connection to WebSphere MQ.
  /// </summary>
  internal class TopicConnection : Connection, ITopicConnection
  {
    #region Private static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicConnection),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private static fields.

    #region Public Constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="coreConnection"> core connection.</param>
    /// <param name="passThruProps">properties specified by the user.</param>
    internal TopicConnection(ISICoreConnection coreConnection,
                             IDictionary passThruProps)
      : base(coreConnection, passThruProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(IDictionary)");
      try
      { }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(IDictionary)");
      }
    }
    #endregion Public Constructor

    #region Public Methods
    /// <summary>
    /// Creates a TopicSession with the specified ackmode.
    /// </summary>
    /// <param name="transacted">
    ///   Flag indicating whether or not the session is transacted.
    /// </param>  
    /// <param name="acknowledgeMode">
    ///   Acknowledgement required for this message.
    /// </param>  
    public ITopicSession CreateTopicSession(Boolean transacted,
                                            AcknowledgeMode acknowledgeMode)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateTopicSession()");
      try
      {
        String tempString;
        // The parameter string is built only when debug tracing is on, so the formatting costs
        // nothing otherwise.
        if (tc.DebugEnabled)
        {
          tempString = String.Format("Params: transacted = {0}, acknowledgeMode = {1}",
                                     transacted, acknowledgeMode);
          Tr.Debug(tc, "CreateTopicSession(): " + tempString);
        }

        // This cast relies on InstantiateSession below always returning a TopicSession.
        TopicSession result = (TopicSession)CreateSession(transacted, acknowledgeMode);
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateTopicSession: returns TopicSession : " + result);
        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateTopicSession()");
      }
    }
    #endregion Public Methods

    #region Private Method

    /// <summary>
    /// Method to instantiate a TopicSession.
    /// </summary>
    /// <param name="transacted">
    ///   Flag indicating whether or not the session is transacted.
    /// </param>
    /// <param name="ackMode">
    ///   Acknowledgement required for this message.
    /// </param>
    /// <param name="coreConnection">core connection.</param>
    /// 
    /// <returns> Session .
    /// </returns>
    /// 
    protected override Session InstantiateSession(Boolean transacted,
                                                  AcknowledgeMode ackMode,
                                                  ISICoreConnection coreConnection)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateSession()");
      try
      {
        String tempString;
        if (tc.DebugEnabled)
        {
          tempString = String.Format("Params: transacted = {0}\n" +
                                     "ackMode = {1}\n" +
                                     "coreConnection = {2}",
                                     transacted, ackMode, coreConnection);
          Tr.Debug(tc, "InstantiateSession(): " + tempString);
        }

        // The session is given this connection as its parent.
        TopicSession result = new TopicSession(transacted, ackMode, coreConnection, this);
        if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateSession(): return Session : " + result);
        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateSession()");
      }
    }
    #endregion Private Method
  }// End of class TopicConnection
}
