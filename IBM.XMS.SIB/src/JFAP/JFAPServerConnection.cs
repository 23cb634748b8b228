using System;

using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.SIB.JFAP.Packets;


namespace IBM.XMS.SIB.JFAP
{
  /// <summary> The JFAP server connection.
  /// </summary>
  class JFAPServerConnection : JFAPConnection
  {
    /// <summary>
    /// Trace component shared by every JFAPServerConnection instance.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(JFAPServerConnection), JFAPUtils.sTrace_GroupJFAP, JFAPUtils.sTrace_MessageFile);

    //------------------------------------------------------------------------------
    // Constructors
    //------------------------------------------------------------------------------
    #region constructor

    /// <summary> Constructs a new JFAPServerConnection.</summary>
    /// <param name="connection"> the underlying connection.</param>
    /// <param name="senderFactory"> the sender factory.</param>
    /// <param name="metaData"> the conversation meta data.</param>

    public JFAPServerConnection(IConnection connection, 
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
      // On the server side, a packet for an unknown conversation id opens that conversation and
      // then goes through normal dispatch.
      try
      {
        // Start a new conversation
        NewConversation(convHdr.Id);
      }
      catch (Exception e)
      {
        // Any failure to open the conversation is only traced and is reported as "not handled", so
        // the caller never sees the exception.
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "JFAPServerConnection::UnknownConversationHandler() : " + e.ToString());
        }
        // The packet is not dispatched when the conversation could not be created.
        return false;
      }
      // The conversation now exists, so the packet goes through the same dispatch path as one for
      // a known conversation.
      return DispatchConversationDataPacket(primaryHdr, convHdr, payloadBuffer);
    }
    /// <summary> Returns the ConversationMetaData.</summary>
    /// <returns> the conversation meta data.</returns>
    public override IConversationMetaData MetaData
    {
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
