using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

using IBM.WMQ;
using IBM.WMQ.Nmqi;

using IBM.XMS.Util;
using IBM.XMS;

namespace IBM.XMS.Client.WMQ
{
  //-----------------------------------------------------------------------------
  // Class describing the marshaling of messages between Managed XMS (.NET) 
  // message classes and managed XMS WebSphere MQ messages (MQMD + buffers)
  //-----------------------------------------------------------------------------
  public class WmqSendMarshal : WmqMarshal
  {
    private const int RFH2_HEADER_POS = 0;
    private const int MCD_FOLDER_POS = 1;
    private const int JMS_FOLDER_POS = 2;
    /// <summary>
    /// Constructs a marshaling helper object. This is used for converting  
    /// between XMS and nmqi message types ready for sending
    /// </summary>
    public WmqSendMarshal()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WmqSendMarshal_ctor()");
      if (tc.EntryEnabled) Tr.Exit(tc, "WmqSendMarshal_ctor()");
    }//end constructor

    internal bool AttachedToPoisonMsgHandler
    {
      get { return attachedToPoisonHandler;}
      set { attachedToPoisonHandler = value;}
    }
    //-----------------------
    //   ConstructMessageBuffers()
    //
    // If an MQRFH2 header is required:
    // Constructs buffers containing the MQRFH2 header, its folders and the message data.
    //
    // Otherwise:
    // Constructs a single buffer containing the exported message body (without headers)
    //-----------------------
    private void ConstructMessageBuffers()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ConstructMessageBuffers()");

      int messageBodyEncoding = CalculateMessageBodyEncoding();
      int messageBodyCcsid = CalculateMessageBodyCcsid();

      bool isMQRFH2Required = IsMQRFH2Required();
      
      //------------------------------------------------------
      // Process the message body, to convert it into its
      // on wire format.
      //-----------------------------------------------------
      byte[] messageBody = providerMessage.ExportBody(messageBodyEncoding, messageBodyCcsid);

      // should never be null, if exportBody has been called, but
      // we check it anyway.
      int messageBodyLength = messageBody == null ? 0 : messageBody.Length;

      //------------------------------------------------------
      // Does the message require an MQRFH2 header ?
      // used for transporting JMS messages
      //------------------------------------------------------
      if (isMQRFH2Required)
      {
        // This must run before the MQMD format is replaced below, because WriteMQRFH2 copies the
        // current format into the header. It also sets msgDataPos, which is used for the body slot
        // here.
        this.WriteMQRFH2(messageBodyEncoding, messageBodyCcsid);
        //----------------------------------------------------
        //  Update the MQMD format field to be an RFH2 header
        //----------------------------------------------------
        byte[] format = mqmd.Format;
        // The format name is blank-padded to the 8-byte MQ format field.
        GetBytes("MQHRF2  ", ref format);
        mqmd.Format = format;
        if (tc.DebugEnabled) Tr.Debug(tc, "ConstructMessageBuffers()", new object[] { "Body of the message", messageBody });

        messageDataForSend[msgDataPos] = new MemoryStream(messageBodyLength);

        if (messageBody != null)
        {
          messageDataForSend[msgDataPos].Write(messageBody, 0, messageBodyLength);
        }
      }
      else //no MQRFH2 header required
      {
        // Without a header, the body's encoding and CCSID go straight into the MQMD. This
        // overrides the UTF-8 CCSID set when the descriptor was built.
        mqmd.Encoding = messageBodyEncoding;
        mqmd.CodedCharacterSetId = messageBodyCcsid;
        if (tc.DebugEnabled) Tr.Debug(tc, "ConstructMessageBuffers()", new object[] { "Body of the message", messageBody });

        // The array is replaced by a single body buffer. The streams from an earlier header layout
        // are not reused here.
        messageDataForSend = null;
        messageDataForSend = new MemoryStream[1];
        messageDataForSend[0] = new MemoryStream(messageBodyLength);

        if (messageBody != null)
        {
          messageDataForSend[0].Write(messageBody, 0, messageBodyLength);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "ConstructMessageBuffers()");
    }//end constructMessageBuffers
    private void ConstructMQMD()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ConstructMQMD()");

      //--------------------------------------------------------------------
      // Create a new MQMD field object. We need this, as Mq puts
      // back emptied, and shortly populated strings into it to indicate 
      // values unknown at open time
      //--------------------------------------------------------------------
      mqmd = env.NewMQMD();

      //-------------------------
      // Set JMSPriority
      //-------------------------
      mqmd.Encoding = CalculateMessageBodyEncoding();
      // The CCSID starts as UTF-8 and stays that way unless the no-header path replaces it with
      // the body CCSID.
      mqmd.CodedCharacterSetId = WmqMarshal.CCSID_UTF8;

      mqmd.Priority = providerMessage.JMSPriority;

      //-------------------------
      // Set CorrelationId
      //-------------------------

      byte[] correlId = providerMessage.JMSCorrelationIDAsBytes;
      if (correlId != null)
      {
        // CorrelId is a 24-byte field. Shorter ids are copied and then blank-padded, longer ids
        // are cut to 24 bytes, and exact ids are copied unchanged.
        if (correlId.Length < 24)
        {
          Array.Copy(correlId, mqmd.CorrelId, correlId.Length);
          // BlankPad turns trailing zero bytes into spaces, including zero bytes that are part of
          // the id itself.
          BlankPad(mqmd.CorrelId);
        }
        else if (correlId.Length > 24) // truncate into
        {
          Array.Copy(correlId, mqmd.CorrelId, 24);
        }
        else
        {
          Array.Copy(correlId, mqmd.CorrelId, 24);
        }
      }
      else
      {
        // otherwise use the JMSCorrelationID string, if set
        string strCorrelID = providerMessage.JMSCorrelationID;
        if(strCorrelID == null)
          mqmd.CorrelId = MQC.MQCI_NONE;
        else
        {
          // A string correlation id is sent as its UTF-8 bytes, subject to the same 24-byte fit as
          // a byte id.
          byte[] jmsCorrelID = WmqXmsUtils.ComputeBytesFromText(strCorrelID, WmqMarshal.CCSID_UTF8);

          if(jmsCorrelID != null)
          {
            if(jmsCorrelID.Length < 24)
            {
              Array.Copy(jmsCorrelID, mqmd.CorrelId, jmsCorrelID.Length);
              BlankPad(mqmd.CorrelId);
            }
            else if(jmsCorrelID.Length > 24) // truncate into
              Array.Copy(jmsCorrelID, mqmd.CorrelId, 24);
            else
              Array.Copy(jmsCorrelID, mqmd.CorrelId, 24);
          }
        }
      }

      //-------------------------
      // Set Persistence
      //-------------------------

      DeliveryMode jmsDeliveryMode = providerMessage.JMSDeliveryMode;
      try
      {
        // Only NON_PERSISTENT and PERSISTENT are accepted here. UpdateMQMD may later override
        // persistence from the destination settings.
        switch ((int)jmsDeliveryMode)
        {
          case (int)DeliveryMode.NON_PERSISTENT:
            mqmd.Persistence = MQC.MQPER_NOT_PERSISTENT;
            break;

          case (int)DeliveryMode.PERSISTENT:
            mqmd.Persistence = MQC.MQPER_PERSISTENT;
            break;

          default:

            throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123", new object[] { "deliveryMode", jmsDeliveryMode.ToString("X") }, null, this, tc);
        }

        //--------------------
        // Set format
        //--------------------
        if ((this.providerMessage is WmqTextMessage) ||
            (this.providerMessage is WmqStreamMessage) ||
            (this.providerMessage is WmqMapMessage))
        {
          byte[] formatBytes = mqmd.Format;
          GetBytes("MQSTR   ", ref formatBytes);
          mqmd.Format = formatBytes;
        }
        else
        {
          byte[] formatBytes = mqmd.Format;
          GetBytes("        ", ref formatBytes);
          mqmd.Format = formatBytes;
        }
        //-------------------------
        // Set Expiry
        //-------------------------
        long jmsExpiry = providerMessage.JMSExpiration;

        if (jmsExpiry == 0)
        {
          mqmd.Expiry = MQC.MQEI_UNLIMITED;
        }
        else
        {
          // JMS times are in milliseconds and MQ expiry is in tenths of a second. For example, a
          // difference of 60000 ms becomes 600.
          long timeToLive = jmsExpiry - providerMessage.JMSTimestamp;
          timeToLive = timeToLive / 100; // number of 10ths

          // An expiry that is already due or under 100 ms still becomes 1, the smallest live
          // value. A value too large for an int becomes unlimited.
          if (timeToLive < 1)
            mqmd.Expiry = 1;
          else if (timeToLive < Int32.MaxValue)
            mqmd.Expiry = (int)timeToLive;
          else
            mqmd.Expiry = MQC.MQEI_UNLIMITED;
        }
        //-------------------------
        // Set ReplyToQ
        //-------------------------
        String jmsReplyTo = providerMessage.JMSReplyToAsString;
        WmqDestinationURIParser uriParser = null;

        // Set the ReplyToQ on the message
        if (jmsReplyTo != null)
        {
          uriParser = new WmqDestinationURIParser(jmsReplyTo);

          // only deal with queues for now
          if (uriParser.Domain == 1)
          {
            // note. jms spec 19.8 requires not null but
            // i cant see how sender can overcome this if
            // reply q manager is on different mq cluster

            string queueName = uriParser.DestinationName;

            // set targetq from qname
            if (queueName != null)
            {
              byte[] replyToQueue = mqmd.ReplyToQueue;
              GetBytes(queueName, ref replyToQueue);
              mqmd.ReplyToQueue = replyToQueue;
            }
            string qmName = uriParser.QmName;

            // set reply-to queue manager from qmname
            if (qmName != null)
            {
              byte[] replyToQueueMgr = mqmd.ReplyToQueueMgr;
              GetBytes(qmName, ref replyToQueueMgr);
              mqmd.ReplyToQueueMgr = replyToQueueMgr;
            }
            mqmd.MsgType = MQC.MQMT_REQUEST;
          }
        }
        else
        {
          // With no reply destination the message is a datagram. JMS_IBM_MsgType, handled later in
          // the loop, can still override this.
          mqmd.MsgType = MQC.MQMT_DATAGRAM;
        }

        //--------------------------------------------------
        // iterate over properties, testing for special
        // JMS_IBM properties
        //--------------------------------------------------
        IEnumerator jmsPropertyNames = providerMessage.PropertyNames;

        uriParser = new WmqDestinationURIParser(providerMessage.JMSDestinationAsString);

        // isTopic is true for domain 1, the same domain value the reply-to check treats as a
        // queue. It gates only the last-in-group flag.
        bool isTopic = uriParser.Domain == 1;

        string propertyName = null;

        while (jmsPropertyNames.MoveNext())
        {
          propertyName = (String)jmsPropertyNames.Current;
          if (propertyName.StartsWith("JMS"))
          {

            if (tc.DebugEnabled) Tr.Debug(tc, "ConstructMQMD(): processing propery", propertyName);

            // write groupId - only supported on queues
            if (destination.IsQueue && propertyName.Equals("JMSXGroupID"))
            {
              // get the groupid
              String jmsxGroupId = providerMessage.GetStringProperty("JMSXGroupID");
              if (jmsxGroupId != null)
              {
                // work out actual id value, then encode
                // in the MQMD.
                byte[] groupId = null;

                // An "ID:"-prefixed value is converted from its hex text to bytes. Any other value
                // is used as its UTF-8 bytes. Both are fitted to the 24-byte GroupID.
                if (jmsxGroupId.StartsWith("ID:"))
                {
                  // id:string is 00112233445566
                  // where the first byte of 0 is at index 3 in
                  // the string (char0 = 'i', char1 = 'd')
                  groupId = WmqXmsUtils.StringToId(jmsxGroupId);

                  if (groupId != null)
                  {
                    if (groupId.Length > 24)
                    {
                      Array.Copy(groupId, mqmd.GroupID, 24);
                    }
                    else if (groupId.Length < 24)
                    {
                      Array.Copy(groupId, mqmd.GroupID, groupId.Length);
                      BlankPad(mqmd.GroupID);
                    }
                    else
                    {
                      mqmd.GroupID = groupId;
                    }
                  }
                }
                else
                {
                  groupId = WmqXmsUtils.ComputeBytesFromText(jmsxGroupId, WmqMarshal.CCSID_UTF8);

                  if (groupId != null)
                  {
                    if (groupId.Length > 24)
                      Array.Copy(groupId, mqmd.GroupID, 24);
                    else if (groupId.Length < 24)
                    {
                      Array.Copy(groupId, mqmd.GroupID, groupId.Length);
                      BlankPad(mqmd.GroupID);
                    }
                    else
                      mqmd.GroupID = groupId;
                  }
                }

                // indicate that this message is part of a group
                mqmd.MsgFlags = mqmd.MsgFlags | MQC.MQMF_MSG_IN_GROUP;
                mqmd.Version = MQC.MQMD_VERSION_2;
              }
              else if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ConstructMQMD()", new Object[] { "Ignoring null jmsxGroupId", jmsxGroupId });
              }
            }
            // write sequenceNumber - only supported on queues
            else if (destination.IsQueue && propertyName.Equals("JMSXGroupSeq"))
            {
              int jmsxGroupSeqNumber = providerMessage.GetIntProperty("JMSXGroupSeq");
              // Zero or negative sequence numbers are ignored and left at the descriptor default.
              if (jmsxGroupSeqNumber > 0)
              {
                mqmd.MsgSequenceNumber = jmsxGroupSeqNumber;
                // indicate that this message is part of a group
                mqmd.MsgFlags = mqmd.MsgFlags | MQC.MQMF_MSG_IN_GROUP;
                mqmd.Version = MQC.MQMD_VERSION_2;
              }
              else if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ConstructMQMD()Ignoring invalid seqNumber", new Object[] { jmsxGroupSeqNumber });
              }
            }

            //--------------
            // All other properties
            //--------------
            else if (propertyName.StartsWith("JMS_IBM_"))
            {
              if (propertyName.Equals("JMS_IBM_Format"))
              {
                String format = providerMessage.GetStringProperty("JMS_IBM_Format");
                byte[] formatBytes = mqmd.Format;
                // Applied in property enumeration order, so this overrides the format chosen from
                // the message type above.
                GetBytes(format, ref formatBytes);
                mqmd.Format = formatBytes;
              }
              else if (propertyName.Equals("JMS_IBM_MsgType"))
              {
                int message = providerMessage.GetIntProperty("JMS_IBM_MsgType");
                mqmd.MsgType = message;
              }
              else if (propertyName.Equals("JMS_IBM_Feedback"))
              {
                mqmd.Feedback = providerMessage.GetIntProperty("JMS_IBM_Feedback");
              }
              else if (isTopic && propertyName.Equals("JMS_IBM_Last_Msg_In_Group"))
              {
                // if true set MsgFlags to MQMF_LAST_MSG_IN_GROUP
                if (providerMessage.GetBooleanProperty("JMS_IBM_Last_Msg_In_Group"))
                {
                  mqmd.MsgFlags = mqmd.MsgFlags | MQC.MQMF_LAST_MSG_IN_GROUP;
                }

              }
              else if (propertyName.StartsWith("JMS_IBM_Report"))
              {
                // zap non-requested report bits
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_Exception", MQC.MQRO_EXCEPTION_WITH_FULL_DATA | MQC.MQRO_EXCEPTION_WITH_DATA | MQC.MQRO_EXCEPTION);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_Expiration", MQC.MQRO_EXPIRATION_WITH_FULL_DATA | MQC.MQRO_EXPIRATION_WITH_DATA | MQC.MQRO_EXPIRATION);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_COA", MQC.MQRO_COA_WITH_FULL_DATA | MQC.MQRO_COA_WITH_DATA | MQC.MQRO_COA);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_COD", MQC.MQRO_COD_WITH_FULL_DATA | MQC.MQRO_COD_WITH_DATA | MQC.MQRO_COD);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_PAN", MQC.MQRO_PAN);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_NAN", MQC.MQRO_NAN);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_Pass_Msg_ID", MQC.MQRO_PASS_MSG_ID);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_Pass_Correl_ID", MQC.MQRO_PASS_CORREL_ID);
                UpdateMQMDReport(propertyName, "JMS_IBM_Report_Discard_Msg", MQC.MQRO_DISCARD_MSG);
              }// else
            }//if
          }//if
        }//end while
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ConstructMQMD()");
      }
    }
    //-------------
    private void UpdateMQMD()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "UpdateMQMD()");
      //-----------------------
      // Set JMSPriority
      // not explicitly set by the user
      //-----------------------
      int jmsPriority = destination.GetIntProperty("priority");

      // A destination priority of -1 means "as queue default". The message records 4 while the
      // MQMD carries the queue-default value.
      if (jmsPriority == -1)
      {
        providerMessage.JMSPriority = 4;
        mqmd.Priority = MQC.MQPRI_PRIORITY_AS_Q_DEF;  // = -1
      }

      //-------------------------
      // Set Persistence
      // Not explicitly set by user
      //-------------------------
      int jmsPersistence = destination.GetIntProperty("deliveryMode");
      try
      {
        switch (jmsPersistence)
        {
          case -1: // persistence as application
            providerMessage.JMSDeliveryMode = DeliveryMode.APP;
            mqmd.Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
            if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 90017,7TD,000 - Added code to set persistence correctly");
            break;
          // Case 3 is non-persistent-high. The capability check runs once per destination and its
          // result is cached in NPHighSupported.
          case 3: // persistence as published
            if (!destination.IsNPHighCheckDone())
            {
              WmqConnection con = session.GetConnection();

              if (con == null)
              {
                throw XMSErrUtils.NewException(typeof(XMSException), "CONNECTION_NULL_OBJECT_CWSMQ0071", null, null, this, tc);
              }

              bool pubOther = con.GetPersistenceFromMD();

              bool localSub = (destination.GetIntProperty("targetClient") == 1);

              // NP high is used only when the connection does not take persistence from the MD,
              // the target client is not 1, and the queue's NPM class is high.
              if (!pubOther && !localSub && WmqXmsUtils.IsNPMClassHigh(session, destination))
              {
                destination.NPHighSupported = true;
              }
              else
              {
                destination.NPHighSupported = false;
              }
            }

            if (destination.NPHighSupported)
            {
              mqmd.Persistence = MQC.MQPER_NOT_PERSISTENT;
            }
            break;

          // These values keep the persistence already set from the message.
          case -2:
          case 1:
          case 2:
            break;

          default:
            throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new object[] { "persistence", jmsPersistence }, null);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "UpdateMQMD()");
      }
    }

    //------------------
    private void UpdateMQMDReport(string namedProperty, string reportProperty, int mask)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "UpdateMQMDReport(String,String,int)");

      // All of the report property's allowed bits are ORed in. Existing report bits are never
      // cleared here.
      if (namedProperty.Equals(reportProperty))
      {
        int currentReport = mqmd.Report;
        int toSetReport = providerMessage.GetIntProperty(reportProperty);
        int newReport = currentReport | (toSetReport & mask);
        mqmd.Report = newReport;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "UpdateMQMDReport(String,String,int)");
    }

    /// <summary>
    /// Return the memory streams for the buffers containig the complete message ready for send
    /// </summary>
    /// <returns>the buffers: MQRFH2 header, MQRFH2 folders and message body</returns>
    public MemoryStream[] ExportMessageBuffers()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExportMessageBuffers()");

      // Both exports return null until ImportProviderMessage has run.
      if(!imported)
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportMessageBuffers()");
        return null;
      }

      // the MQMD is only constructed here if it has not been already
      if (mqmd == null)
        ConstructMQMD();

      ConstructMessageBuffers();

      if (tc.EntryEnabled) Tr.Exit(tc, "ExportMessageBuffers()");
      return messageDataForSend;
    }

    /// <summary>
    /// Returns the MQ message descriptor associated with the given XMS message.
    /// </summary>
    /// <returns>
    /// MQMessageDescriptor A populated Message Descriptor.
    /// </returns>
    public MQMessageDescriptor ExportMQMD()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExportMQMD()");

      if(!imported)
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportMQMD()");
        return null;
      }

      // These two properties are defined by JMS and might need to be
      // updated during any send scenario, so we cant cache them

      providerMessage.JMSRedelivered = false;
      // Redelivered and delivery count are reset before every export because each send is a first
      // delivery.
      providerMessage.SetIntProperty("JMSXDeliveryCount", 0);

      // The descriptor is always rebuilt here, so ExportMessageBuffers, which builds it only when
      // mqmd is null, reuses this result when called afterwards.
      ConstructMQMD();
      UpdateMQMD();

      if (tc.EntryEnabled) Tr.Exit(tc, "ExportMQMD()");
      return mqmd;
    }

    /// <summary>
    /// Initialises planes in the marshaler with the given XMS message
    /// </summary>
    /// <param name="session">
    /// The session object that originates this call.
    /// </param>
    /// <param name="message">
    /// The Provider message created by the session
    /// </param>
    /// <param name="destination">
    /// The Provider destination that is the target of this send
    /// </param>
    public void ImportProviderMessage(WmqSession session,
                                      WmqMessage message,
                                      WmqDestination destination)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ImportProviderMessage()");

      try
      {

        if (session == null)
        {
          throw XMSErrUtils.NewException(typeof(XMSException), "SESSION_NULL_OBJECT_CWSMQ0285", new Object[] { "WmqSession = <NULL>", "ImportProviderMessage(WmqSession, WmqMessage, WmqDestination)" }, null, null, tc);
        }

        if (destination == null)
        {
          throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new Object[] { "WmqDestination = <> NULL", "ImportProviderMessage(WmqSession, WmqMessage, WmqDestination)" }, null, null, tc);
        }
        // Disposes buffers from the previous send before the new message is attached. The checks
        // above run first, so a failed import leaves the earlier state untouched.
        ResetSendState();


        imported = true;
        this.session = session;
        this.providerMessage = message;
        this.destination = destination;


        //--------------------------------------------
        // get the nmqi objects
        //--------------------------------------------
        env = session.NmqiEnvironment;

        //---------------------------------------------------------------
        // If MD writing is enabled, take persistence and correlation id
        // from the message's MQMD properties
        //--------------------------------------------------------------

        bool mdWriteAllowed = destination.GetBooleanProperty("mdWriteEnabled");

        // With MD writing enabled, the MQMD persistence and correlation id properties feed the JMS
        // fields that ConstructMQMD reads. Any persistence other than 1 means non-persistent.
        if (mdWriteAllowed)
        {
          if (message.PropertyExists("JMS_IBM_MQMD_Persistence"))
          {
            int persist = message.GetIntProperty("JMS_IBM_MQMD_Persistence");

            switch (persist)
            {
              case MQC.MQPER_NOT_PERSISTENT:
                providerMessage.JMSDeliveryMode = DeliveryMode.NON_PERSISTENT;
                break;

              case MQC.MQPER_PERSISTENT:
                providerMessage.JMSDeliveryMode = DeliveryMode.PERSISTENT;
                break;

              default:
                providerMessage.JMSDeliveryMode = DeliveryMode.NON_PERSISTENT;
                break;
            }
          }

          if (message.PropertyExists("JMS_IBM_MQMD_CorrelId"))
          {
            byte[] corrId = (byte[])message.GetObjectProperty("JMS_IBM_MQMD_CorrelId");
            providerMessage.JMSCorrelationID = WmqXmsUtils.IdToString(corrId);
          }
        }

        if (env == null)
        {
          throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "NmqiEnvironment = <> NULL", "ImportProviderMessage(WmqSession, WmqMessage, WmqDestination)" }, null, null, tc);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ImportProviderMessage()");
      }
    }


    /// <summary>
    /// Reset the state of the marshaler
    /// </summary>
    public void ResetSendState()
    {

      if (tc.EntryEnabled) Tr.Entry(tc, "ResetSendState()");
      writeCursor = 0;
      // messageDataForSend can hold null slots, because unused folders and a shorter array are
      // both possible. The array itself is never null here, since it is set at construction or
      // replaced by a new array.
      foreach (MemoryStream memoryStream in this.messageDataForSend)
      {
        if(memoryStream != null)
          memoryStream.Dispose();
      }

      ResetState();
      if (tc.EntryEnabled) Tr.Exit(tc, "ResetSendState()");
    }
    //-----------------------------------------------------
    //    UpdateProviderMessageFromMQMD()
    //
    //  - produce framework message from a mq message descriptor that has come
    //    from a receive
    //-----------------------------------------------------
    /// <summary>
    /// Update th Provider message from the given MQ Message Descriptor.
    /// </summary>
    /// <param name="newMQMD">
    /// An MQ Message Descriptor.
    /// </param>
    /// <returns name="WmqMessage">
    /// The updated Provider message. 
    /// </returns> 
    public WmqMessage UpdateProviderMessageFromMQMD(MQMessageDescriptor newMQMD)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "UpdateProviderMessageFromMQMD(MQMD)");

      if(newMQMD == null)
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "MQMD = <> NULL", "UpdateProviderMessageFromMQMD(MQMessageDescriptor)" }, null, null, tc);
      }

      // hard replace what we have with the new one
      mqmd = newMQMD;

      base.UpdateProviderMessageFromMQMD();

      if (tc.EntryEnabled) Tr.Exit(tc, "UpdateProviderMessageFromMQMD(MQMD)");

      return providerMessage;
    }

    //-----------------------------------------------------
    //  IsMQRFH2Required()
    //
    //-----------------------------------------------------
    private bool IsMQRFH2Required()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "IsMQRFH2Required()");

      bool needRFH2Hdr = true;

      int msgBodyType = destination.GetIntProperty("messageBody");

      try
      {
        switch (msgBodyType)
        {
            //---------------------
          case 2:

            // decided by the destination's target client
            int targetClient = destination.GetIntProperty("targetClient");
            // For body type 2 the header follows the target client: 0 needs the header, 1 does
            // not, and anything else is rejected.
            if (targetClient == 0)
            {
              needRFH2Hdr = true;
            }
            else if (targetClient == 1)
            {
              needRFH2Hdr = false;
            }
            else
            {
              throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new object[] { "targetClient", targetClient }, null);
            }

            // Call for xml payloaded ptp poison messages outgoing to JMS destination
            if (this.AttachedToPoisonMsgHandler && targetClient == 0)
            {
              // The format field is copied into an 8-byte array so it can be read as a single
              // 64-bit value.
              byte[] mqmdFormat = new byte[8];
              Buffer.BlockCopy(this.mqmd.Format, 0, mqmdFormat, 0, this.mqmd.Format.Length);
              ulong formatAsLong = WmqMarshalUtils.GetFormatAsLong(null, mqmdFormat);
              if ((formatAsLong & MQHEADER_MASK) == MQHEADER_ASCII
                || (formatAsLong & MQHEADER_MASK) == MQHEADER_EBCDIC)
              {
                needRFH2Hdr = true;
              }
              else
              {
                needRFH2Hdr = false;
              }
            }
            break;

          case 0:
            needRFH2Hdr = true;
            break;

          case 1:
            needRFH2Hdr = false;
            break;

          default:
            throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new object[] { "messageBody", msgBodyType }, null);
        }
      } 
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "IsMQRFH2Required()");
      }

      return needRFH2Hdr;
    }

    //-------------------------------------------------
    // Does all the work to calculate the mqrfh2 (folders) information
    //-------------------------------------------------
    private void WriteMQRFH2(int messageBodyEncoding, int messageBodyCcsid)
    {
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "WriteMQRFH2(int,int)");

      try
      {
        bool minimalSubscriberRFH2 = GetPersistenceFromMD();

        //------------------------------------
        // write the mqrfh2 header and content
        //------------------------------------
        string mqmdFormat = GetString(mqmd.Format);

        Encoding utfEncoding = WmqCcsid.GetDotnetEncoding(WmqMarshal.CCSID_UTF8);
        byte[] currentFolderBytes = null;

        int mcdFolderCount = 0;
        int jmsPropCount = 1; // always there for the RFH2 header
        int dataLength = 0;
        int paddingLength = 0;
        int paddedDataLength = 0;

        bool needUsrFolder = false;
        bool needMqExtFolder = false;

        // The slot layout is 0 header, 1 MCD, 2 JMS, 3 USR, 4 MQEXT, 5 body. Missing USR or MQEXT
        // folders shift the later slots down so the array has no gaps at those positions. MCD and
        // JMS keep fixed slots.
        usrFolderPos = 3;
        mqExtFolderPos = 4;
        msgDataPos = 5;

        // get the folders from the message
        String mcdfolder = providerMessage.GetMcdFolder();
        // The JMS folder content depends on whether persistence is taken from the MD, so that flag
        // is passed through as the minimal-subscriber switch.
        String jmsfolder = providerMessage.GetJmsFolder(minimalSubscriberRFH2);
        String usrfolder = providerMessage.GetUsrFolder();
        String mqextfolder = providerMessage.GetMQExtFolder();

        // count number of folders to write to the RFH2 header folders
        if (mcdfolder != null && mcdfolder.Length > 0)
        {
          ++jmsPropCount;
        }

        if (jmsfolder != null && jmsfolder.Length > 0)
        {
          ++jmsPropCount;
        }

        // A USR or MQEXT folder with no content inside its tags is left out instead of being
        // written as an empty element.
        if (usrfolder != null && usrfolder.Length > 0 && !usrfolder.Equals("<usr></usr>"))
        {
          ++jmsPropCount;
          needUsrFolder = true;
        }

        if (mqextfolder != null && mqextfolder.Length > 0 && !mqextfolder.Equals("<mqext></mqext>"))
        {
          ++jmsPropCount;
          needMqExtFolder = true;
        }

        // account for the message data buffer
        ++jmsPropCount; 

        // The array size is header + the fixed MCD and JMS slots + present USR and MQEXT folders
        // + body, so the fixed slot positions always fit.
        messageDataForSend = new MemoryStream[JMS_FOLDER_POS + 2 + (needUsrFolder ? 1 : 0) + (needMqExtFolder ? 1 : 0)];

        if (mcdfolder != null)
        {
          #region Write MCD folder

          currentFolderBytes = utfEncoding.GetBytes(mcdfolder);
          dataLength = currentFolderBytes.Length;
          // Padding rounds the folder up to a multiple of four: (dataLength - 1) % 4 gives 0..3,
          // so 10 bytes get 2 spaces (12) and 12 bytes get 0. An empty folder string gives 3 - (-1
          // % 4) = 4 spaces, because C# % keeps the sign of the dividend.
          paddingLength = 3 - ((dataLength - 1) % 4);
          paddedDataLength = dataLength + paddingLength;
          messageDataForSend[WmqSendMarshal.MCD_FOLDER_POS] = new MemoryStream(paddedDataLength);

          int mcdFolderLength = 0;

          // write length of char string bytes
          messageDataForSend[WmqSendMarshal.MCD_FOLDER_POS].Write(AppendInt(paddedDataLength,messageBodyEncoding), 0, 4);

          // write it
          messageDataForSend[WmqSendMarshal.MCD_FOLDER_POS].Write(currentFolderBytes, 0, currentFolderBytes.Length);

          // write padding SPACES alwaysutf-8
          messageDataForSend[WmqSendMarshal.MCD_FOLDER_POS].Write(SPACES, 0, paddingLength);

          // update the count for the whole header
          mcdFolderLength += paddedDataLength + 4; // len of padded walue + 4 byte length
          // mcdFolderCount sums every folder written (MCD, JMS, USR, MQEXT), each counted as
          // padded length plus its 4-byte prefix, and is the variable part of StrucLength.
          mcdFolderCount += mcdFolderLength;

          currentFolderBytes = null;

          #endregion
        }

        if (jmsfolder != null)
        {
          #region Write JMS folder

          currentFolderBytes = utfEncoding.GetBytes(jmsfolder);
          dataLength = currentFolderBytes.Length;
          paddingLength = 3 - ((dataLength - 1) % 4);
          paddedDataLength = dataLength + paddingLength;
          messageDataForSend[WmqSendMarshal.JMS_FOLDER_POS] = new MemoryStream(paddedDataLength);
          int jmsFolderLength = 0;

          // write length of char string bytes
          messageDataForSend[WmqSendMarshal.JMS_FOLDER_POS].Write(AppendInt(paddedDataLength, messageBodyEncoding), 0, 4);

          // write it
          messageDataForSend[WmqSendMarshal.JMS_FOLDER_POS].Write(currentFolderBytes, 0, currentFolderBytes.Length);

          // write padding SPACES always utf-8
          messageDataForSend[WmqSendMarshal.JMS_FOLDER_POS].Write(SPACES, 0, paddingLength);

          // update the count for the whole header
          jmsFolderLength += paddedDataLength + 4; // len of padded walue + 4 byte length
          mcdFolderCount += jmsFolderLength;

          currentFolderBytes = null;

          #endregion
        }

        if (needUsrFolder)
        {
          #region Write USR folder
          currentFolderBytes = utfEncoding.GetBytes(usrfolder);
          dataLength = currentFolderBytes.Length;
          paddingLength = 3 - ((dataLength - 1) % 4);
          paddedDataLength = dataLength + paddingLength;
          messageDataForSend[usrFolderPos] = new MemoryStream(paddedDataLength);
          int jmsFolderLength = 0;

          // write length of char string bytes
          messageDataForSend[usrFolderPos].Write(AppendInt(paddedDataLength, messageBodyEncoding), 0, 4);

          // write it
          messageDataForSend[usrFolderPos].Write(currentFolderBytes, 0, currentFolderBytes.Length);

          // write padding SPACES always utf-8
          messageDataForSend[usrFolderPos].Write(SPACES, 0, paddingLength);

          // update the count for the whole header
          jmsFolderLength += paddedDataLength + 4; // len of padded walue + 4 byte length
          mcdFolderCount += jmsFolderLength;

          currentFolderBytes = null;

          #endregion
        }
        else
        {
          // With no USR folder, MQEXT takes slot 3, and the body then moves down to follow
          // whatever was last written.
          mqExtFolderPos = usrFolderPos;
          msgDataPos = mqExtFolderPos + 1;
        }
        
        if (needMqExtFolder)
        {
          #region Write MQEXT folder

          currentFolderBytes = utfEncoding.GetBytes(mqextfolder);
          dataLength = currentFolderBytes.Length;
          paddingLength = 3 - ((dataLength - 1) % 4);
          paddedDataLength = dataLength + paddingLength;
          messageDataForSend[mqExtFolderPos] = new MemoryStream(paddedDataLength);
          int mqExtFolderLength = 0;

          // write length of char string bytes
          messageDataForSend[mqExtFolderPos].Write(AppendInt(paddedDataLength, messageBodyEncoding), 0, 4);

          // write it
          messageDataForSend[mqExtFolderPos].Write(currentFolderBytes, 0, currentFolderBytes.Length);

          // write padding SPACES always utf-8
          messageDataForSend[mqExtFolderPos].Write(SPACES, 0, paddingLength);

          // update the count for the whole header
          mqExtFolderLength += paddedDataLength + 4; // len of padded walue + 4 byte length
          mcdFolderCount += mqExtFolderLength;

          currentFolderBytes = null;

          #endregion
        }
        else
        {
          msgDataPos = mqExtFolderPos;
        }

        // StrucLength is the fixed 36-byte header plus all folders. For example, one folder of 12
        // padded bytes gives 36 + 16 = 52.
        int totalRFH2Length = mcdFolderCount + 36;
        int rfh2HeaderEncoding = messageBodyEncoding;
        int rfh2HeaderCcsid = messageBodyCcsid;

        mqmdFormat = GetString(mqmd.Format);

        ///---------------------------
        // Write RFH2
        ///---------------------------
        int rfh2Index = 0;
        byte[] rfh2Bytes = new byte[36];

        WmqSendMarshal.InsertStrIntoByteArray("RFH ", 4, rfh2Bytes, 0, WmqMarshal.CCSID_UTF8, rfh2HeaderEncoding);
        rfh2Index += "RFH ".Length; ;

        WmqSendMarshal.InsertIntIntoByteArray(2, rfh2Bytes, rfh2Index, rfh2HeaderEncoding);
        rfh2Index += 4;

        WmqSendMarshal.InsertIntIntoByteArray(totalRFH2Length, rfh2Bytes, rfh2Index, rfh2HeaderEncoding);
        rfh2Index += 4;

        WmqSendMarshal.InsertIntIntoByteArray(rfh2HeaderEncoding, rfh2Bytes, rfh2Index, rfh2HeaderEncoding);
        rfh2Index += 4;

        WmqSendMarshal.InsertIntIntoByteArray(rfh2HeaderCcsid, rfh2Bytes, rfh2Index, rfh2HeaderEncoding);
        rfh2Index += 4;

        // The format copied into the header is the one the message had before this method replaced
        // it with MQHRF2, so it describes the body that follows the header.
        Buffer.BlockCopy(mqmd.Format, 0, rfh2Bytes, rfh2Index, 8);
        rfh2Index += 8;

        // Fixed header layout: StrucId(4), Version(4), StrucLength(4), Encoding(4),
        // CodedCharSetId(4), Format(8), Flags(4), NameValueCCSID(4), which is 36 bytes. The
        // folders are always UTF-8, so NameValueCCSID is fixed to UTF-8.
        WmqSendMarshal.InsertIntIntoByteArray(0, rfh2Bytes, rfh2Index, rfh2HeaderEncoding);
        rfh2Index += 4;

        WmqSendMarshal.InsertIntIntoByteArray(CCSID_UTF8, rfh2Bytes, rfh2Index, rfh2HeaderEncoding);
        rfh2Index += 4;

        messageDataForSend[RFH2_HEADER_POS] = new MemoryStream(rfh2Bytes.Length);
        messageDataForSend[RFH2_HEADER_POS].Write(rfh2Bytes, 0, rfh2Bytes.Length);

        rfh2Bytes = null;

        // always need this to be in format RFH after we have written it. receiving
        // object will work out what to do with the message, not this class.
        byte[] rfh2Format = mqmd.Format;
        GetBytes("MQHRF2  ", ref rfh2Format);
        mqmd.Format = rfh2Format;
        // The MQMD now describes the header rather than the body. The body's own encoding and
        // CCSID are carried inside the header, which is written with the body encoding.
        mqmd.CodedCharacterSetId = WmqMarshal.CCSID_UTF8;
      }
      catch (Exception e)
      {
        Hashtable info = new Hashtable();
        info.Add("messageBodyEncoding", messageBodyEncoding);
        info.Add("messageBodyCcsid", messageBodyCcsid);
        info.Add("MQMD", mqmd != null ? mqmd.ToString() : "mqmd is null");
        info.Add("WmqMessage", providerMessage != null ? providerMessage.ToString() : "providerMessage is null");
        info.Add("WMQDestination", destination != null ? destination.ToURI() : "destination is null");

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "WriteRFH2() : Unexpected Exception.");
          Tr.Debug(tc, "EXCEPTION_RECEIVED_CWSMQ0006", new Object[1] { info });
          Tr.Exception(tc, e);
        }
        // Rethrowing with "throw e" resets the stack trace to this method. The trace context is
        // logged first, only when debug tracing is on.
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WriteMQRFH2(int,int,int)");
      }

      return;
    }//WriteMQRFH2

    /// <summary> 
    /// Retrieves the integer ccsid value from the queue manager
    /// using the hconn field.
    /// NOT CURRENTLY CALLED.
    /// </summary>
    ///<returns>
    /// QMgr ccsid
    /// </returns>
    private int GetQueueManagerCcsid()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueManagerCcsid()");

      int ccsidValue = 0;
      Hconn conn = null;

      try
      {
        // Get connection information
        conn = session.Hconn;

        // Get connection id
        if (conn != null)
        {
          ccsidValue = conn.Ccsid;
        }
        else
        {
          throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "HCONN = <> NULL", "GetQueueManagerCcsid()" }, null, null, tc);
        }
      }
      catch (NmqiException e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);

        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2] { "HCONN", conn }, e, null);
        MQException me = new MQException(e.CompCode, e.Reason, e);

        xmse.LinkedException = me;

        throw xmse;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueManagerCcsid()");
      }

      return ccsidValue;
    }

    //Setting the JMS_IBM_Character_Set property on message has no effect on the
    //actual CCSID if the user drives XMS for all other message types.
    private int CalculateMessageBodyCcsid()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CalculateMessageBodyCcsid()");

      int ccsidValue = 0;

      try
      {
        // is the jms ccsid userprop there
        if (providerMessage.PropertyExists("JMS_IBM_Character_Set"))
        {
          // get the value
          String charsetNameOrCcsid = providerMessage.GetStringProperty("JMS_IBM_Character_Set");

          try
          {
            // The property must be a numeric CCSID. A name or unparseable text leaves 0, which is
            // then rejected as an invalid value.
            int sendCcsid = WmqCcsid.GetMqCcsid(Int32.Parse(charsetNameOrCcsid.Trim()));
            ccsidValue = sendCcsid;
          }
          catch (System.Exception ae) when (ae is FormatException || ae is ArithmeticException)
          {
            if (tc.EntryEnabled)
              Tr.Exception(tc, ae);

            if (tc.DebugEnabled)
              Tr.Debug(tc, "calculateMessageBodyCcsid() - Character set name unrecognised - got a number format exception when attemtping to interpret as a ccsid,returning default", (object[])null);
          }
          // Negative or zero CCSIDs, including a failed parse, cause an error instead of falling
          // back to the destination CCSID.
          if (ccsidValue == 0 || ccsidValue<0)
          {
            throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[2] { "JMS_IBM_Character_Set", charsetNameOrCcsid }, null);
          }
        }
        else
        {
          ccsidValue = destination.GetIntProperty("CCSID");
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CalculateMessageBodyCcsid()");
      }


      return ccsidValue;
    }
    private int CalculateMessageBodyEncoding()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CalculateMessageBodyEncoding()");

      int encodingValue = 0;

      // is the encoding number szet as a message property?
      if (providerMessage.PropertyExists("JMS_IBM_Encoding"))
      {
        // A message-level encoding is used as given, even 0. Only the destination value falls back
        // to native when it is 0.
        encodingValue = providerMessage.GetIntProperty("JMS_IBM_Encoding");
      }
      else
      {
        // use the request value 
        encodingValue = destination.GetIntProperty("encoding");

        // if its 0 then use default
        if (encodingValue == 0)
          encodingValue = MQC.MQENC_NATIVE;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "CalculateMessageBodyEncoding()");

      return encodingValue;
    }//end CalculateMessageBodyEncoding
    private void AddInfo(NmqiException e, Hashtable info)
    {
      info.Add("COMPCODE", e.CompCode);
      info.Add("REASON", e.Reason);
      String m = e.Message;

      if (m != null)
        info.Add("MSGEXPLANATION", m);
    }
    //-----------------------------
    internal static void InsertStrIntoByteArray(string src, int dstLen, Byte[] dst, int offset, int ccsid, int enc)
    {
      try
      {
        Encoding utfString = WmqCcsid.GetDotnetEncoding(ccsid);

        if (utfString == null)
        {
          utfString = Encoding.UTF8;
        }

        int i = 0;

        if (src != null)
        {
          byte[] buffer = utfString.GetBytes(src);
          Buffer.BlockCopy(buffer, 0, dst, offset, buffer.Length);
          i = buffer.Length;
        }
        else
        {
          i = 0;
        }

        // Fills the rest of the fixed-width field with the first byte of a space in the given
        // CCSID. A source longer than dstLen is not truncated.
        if (dstLen > i)
        {  // dstLen - i > 0
          byte[] space = utfString.GetBytes(" ");

          for (int j = i; j < dstLen; j++)
          {
            dst[offset + j] = space[0];
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
    internal static void InsertIntIntoByteArray(int i, byte[] array, int off, int encoding)
    {
      byte[] rb;

      // Only the integer part of the encoding decides byte order. Undefined is treated like
      // reversed, meaning little-endian as BitConverter produces on the supported platforms.
      switch (encoding & MQC.MQENC_INTEGER_MASK)
      {
        case MQC.MQENC_INTEGER_UNDEFINED:
        case MQC.MQENC_INTEGER_REVERSED:

          rb = BitConverter.GetBytes(i);
          array[off++] = rb[0];
          array[off++] = rb[1];
          array[off++] = rb[2];
          array[off++] = rb[3];

          break;

        case MQC.MQENC_INTEGER_NORMAL:
          // byte order is in reverse order!

          rb = BitConverter.GetBytes(i);
          Array.Reverse(rb);

          array[off++] = rb[0];
          array[off++] = rb[1];
          array[off++] = rb[2];
          array[off++] = rb[3];
          break;
        default:
          // Any other integer encoding leaves these 4 bytes untouched, so they stay zero in a
          // newly allocated header.
          return;
      }

    }//end InsertIntIntoByteArray
    private byte[] AppendInt(int v, int enc)
    {
      byte[] result = null;

      switch (enc & MQC.MQENC_INTEGER_MASK)
      {
        case MQC.MQENC_INTEGER_UNDEFINED:
        case MQC.MQENC_INTEGER_REVERSED:
          {
            result = BitConverter.GetBytes(v);
            break;
          }
        case MQC.MQENC_INTEGER_NORMAL:
          {
            byte[] temp = BitConverter.GetBytes(v);
            Array.Reverse(temp);
            result = temp;
            break;
          }
        // Unlike the header writer, an unsupported integer encoding here fails the send, with MQ
        // reason 6106 linked to the error.
        default:
          {
            String str = "Unsupported encoding: " + (enc & MQC.MQENC_INTEGER_MASK);

            if (tc.DebugEnabled)
              Tr.Debug(tc, str);

            MQException mqe = null;

            if (env.LastException != null)
            {
              mqe = new MQException(MQException.MQCC_FAILED, 6106, env.LastException);
            }
            else
            {
              mqe = new MQException(MQException.MQCC_FAILED, 6106);
            }

            XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[2] { "encoding", enc }, null);
            xmse.LinkedException = mqe;

            throw xmse;
          }
      }//end switch

      return result;
    }//appendInt
    protected void BlankPad(byte[] value)
    {
      // Starting from the last zero byte, trailing zeros are replaced with spaces until a non-zero
      // byte is reached. An array with no zero byte is left unchanged.
      int end = Array.LastIndexOf(value, (byte)0);

      while(end > -1)
      {
        if(value[end] != 0)
          break;

        value[end--] = (byte)' ';
      }
    }
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqSendMarshal), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");
    private int writeCursor = 0;

    // option to attach to a poison message handler for backout of a message
    private bool attachedToPoisonHandler = false;
    /// <summary>
    /// Six slots match the largest header layout: header, four folders and body.
    /// </summary>
    private MemoryStream[] messageDataForSend = new MemoryStream[6];
    /// <summary>
    /// Sixteen spaces cover the most padding a folder needs, which is 4 bytes.
    /// </summary>
    private byte[] SPACES = { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };
    private int usrFolderPos = 3;
    private int mqExtFolderPos = 4;
    private int msgDataPos = 5;
  }//end class
}//end namespace
