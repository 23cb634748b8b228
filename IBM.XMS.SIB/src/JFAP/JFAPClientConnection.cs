using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.SIB.JFAP.Packets;


namespace IBM.XMS.SIB.JFAP
{
  /// <summary> The JFAP client connection.
  /// </summary>
  class JFAPClientConnection : JFAPConnection
  {
    /// <summary>
    /// Trace component shared by every JFAPClientConnection instance; debug output is written only
    /// when it is enabled.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(JFAPClientConnection), JFAPUtils.sTrace_GroupJFAP, JFAPUtils.sTrace_MessageFile);

    //------------------------------------------------------------------------------
    // Constructors
    //------------------------------------------------------------------------------
    #region constructor

    /// <summary> Constructs a new JFAPClientConnection.</summary>
    /// <param name="connection"> the underlying connection.</param>
    /// <param name="senderFactory"> the sender factory.</param>
    /// <param name="metaData"> the conversation meta data.</param>

    public JFAPClientConnection(IConnection connection, 
                                ISenderFactory senderFactory, 
                                IConversationMetaData metaData) : 
      base(connection, senderFactory)
    {
      // The meta data is kept as given and returned unchanged by the MetaData property.
      this.metaData_ = metaData;
    }

    #endregion constructor

    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------
    #region public methods

    /// <summary> Unknown conversation handler.</summary>
    /// <param name="primaryHdr"> the primary header.</param>
    /// <param name="convHdr"> the conversation header.</param>
    /// <param name="payloadBuffer"> the payload.</param>
    /// <returns> true if the packet was handled.</returns>

    protected override bool UnknownConversationHandler(PrimaryHeader primaryHdr,
                                                       ConversationHeader convHdr,
                                                       IByteBuffer payloadBuffer)
    {
      // The check avoids building the trace text when debug tracing is off.
      if (tc.DebugEnabled)
      {
        // Only the fact of the call is traced; the headers and the payload are not inspected.
        Tr.Debug(tc, "JFAPClientConnection::UnknownConversationHandler() invoked!");
      }

      // we don't support received messages for unknown conversations.
      return false;
    }

    /// <summary> Returns the ConversationMetaData.</summary>
    /// <returns> the conversation meta data.</returns>
    public override IConversationMetaData MetaData
    {
      // Returns the object passed to the constructor, which may be null if null was passed.
      get
      {
        return metaData_;
      } // get
    } // public property MetaData

    #endregion public methods

    //------------------------------------------------------------------------------
    // Instance variables
    //------------------------------------------------------------------------------
    #region private data

    private IConversationMetaData metaData_;

    #endregion private data
  }
}
