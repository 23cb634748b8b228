using System;
using System.IO;
using System.Collections;
using System.Text;

using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS;
using IBM.XMS.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
  class DestinationAttrs
  {
    private static readonly TraceComponent tc =
        Tr.Register(typeof(WmqConnectionFactory),
                                 "WMQClient",
                                 "IBM.XMS.NLS.CWSMQMessages");


 
   internal WmqPoison enclosingInstance;
   internal int compCode;
   internal int reason;
    public DestinationAttrs(WmqPoison wmqPoisonInstance)
	{
      if (tc.EntryEnabled)
        Tr.Entry(tc, "DestinationAttrs()_ctor");
      enclosingInstance = wmqPoisonInstance;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "DestinationAttrs()_ctor");
	}

    internal int BOThresh;
    internal string BORQName;
    internal string baseQName;

    /// <summary>
    /// Reads the backout threshold, backout queue name and base queue name for destname. When hObj
    /// is null and isQueue is true the queue is opened here just to inquire; otherwise the
    /// consumer's handle is used.
    /// </summary>
    public DestinationAttrs(WmqPoison handle, Hobj hObj, string destname, bool isQueue, int depth) 
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "DestinationAttrs(String,Boolean,int)_ctor");

      Hobj localhObj = hObj;
      Phobj poHobj = null;
      enclosingInstance = handle;
      int ccsid = 0;
      int ioType = 0; 
      if ((isQueue == true) && (localhObj == null))
      {
        poHobj = enclosingInstance.env.NewPhobj();
        MQObjectDescriptor od = enclosingInstance.ComputeOD(destname, null);
        int openOptions = WmqConstants.MQOO_INQUIRE + WmqConstants.MQOO_FAIL_IF_QUIESCING;
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQOPEN in DestinationAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((poHobj != null) && (poHobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQOPEN in DestinationAttrs = " + poHobj.HOBJ.Handle);
          }
        }
        enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                      ref od,
                      openOptions,
                      poHobj,
                      out compCode,
                      out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0030", destname, compCode, reason, "XN00S008");

        // Reference the newly opened handle
        localhObj = poHobj.HOBJ;
      }
      else
      {
        localhObj = enclosingInstance.consumersHobj;
      }
     

      try
      {
        // find out about the queue's attributes
        int[] inqAttrs = { WmqConstants.MQIA_BACKOUT_THRESHOLD, WmqConstants.MQIA_Q_TYPE, WmqConstants.MQCA_BACKOUT_REQ_Q_NAME, WmqConstants.MQCA_BASE_Q_NAME };
        // Two integer slots match the two integer selectors (backout threshold, queue type); the
        // character buffer holds two queue names back to back, backout queue first and then base
        // queue.
        int[] ints = new int[2];
        byte[] chars = new byte[WmqConstants.MQ_Q_NAME_LENGTH * 2];

        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQINQ in DestinationAttrs = " + enclosingInstance.hconn.Value);
          }
          if (localhObj != null)
          {
            Tr.Debug(tc, "Hobj value before MQINQ in DestinationAttrs = " + localhObj.Handle);
          }
        }     
        enclosingInstance.mq.MQINQ(enclosingInstance.hconn,
                     localhObj,
                     inqAttrs.Length, inqAttrs,
                     ints.Length, ints,
                     chars.Length, chars,
                     out compCode,
                     out reason);

        // MQRC_SELECTOR_NOT_FOR_TYPE is accepted because not every queue type has every requested
        // attribute, for example a base queue name; any other non-zero reason is turned into an
        // exception.
        if (reason != MQException.MQRC_NONE && reason != MQException.MQRC_SELECTOR_NOT_FOR_TYPE)
        { 
          enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0030", destname, compCode, reason, "XN00S009");
        }

        ioType = ints[1];

        // if we got a model from the queue get it's attributes instead
        if (ioType == WmqConstants.MQQT_MODEL)
        {
          if (tc.DebugEnabled)
          {
            if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
            {
              Tr.Debug(tc, "Hconn value before MQCLOSE in DestinationAttrs = " + enclosingInstance.hconn.Value);
            }
            if ((poHobj != null) && (poHobj.HOBJ != null))
            {
              Tr.Debug(tc, "Hobj value before MQCLOSE in DestinationAttrs = " + poHobj.HOBJ.Handle);
            }
          }
          // poHobj is null here when the handle came from the consumer, so this close relies on it
          // having been opened above.
          enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, poHobj, 0, out compCode, out reason);
          localhObj = null;
          poHobj = null;
          poHobj = enclosingInstance.env.NewPhobj();
          MQObjectDescriptor od = enclosingInstance.ComputeOD(destname, null);
          int openOptions = MQC.MQOO_INPUT_AS_Q_DEF + WmqConstants.MQOO_INQUIRE + WmqConstants.MQOO_FAIL_IF_QUIESCING;
          if (tc.DebugEnabled)
          {
            if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
            {
              Tr.Debug(tc, "Hconn value before MQOPEN in DestinationAttrs = " + enclosingInstance.hconn.Value);
            }
            if ((poHobj != null) && (poHobj.HOBJ != null))
            {
              Tr.Debug(tc, "Hobj value before MQOPEN in DestinationAttrs = " + poHobj.HOBJ.Handle);
            }
          }
          enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                        ref od,
                        openOptions,
                        poHobj,
                        out compCode,
                        out reason);

          enclosingInstance.CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0030", destname, compCode, reason, "XN00S008");

          // Reference the newly opened handle
          localhObj = poHobj.HOBJ;

          // find out about the model's backout queue and threshold
          if (tc.DebugEnabled)
          {
            if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
            {
              Tr.Debug(tc, "Hconn value before MQINQ in DestinationAttrs = " + enclosingInstance.hconn.Value);
            }
            if (localhObj != null)
            {
              Tr.Debug(tc, "Hobj value before MQINQ in DestinationAttrs = " + localhObj.Handle);
            }
          }
          enclosingInstance.mq.MQINQ(enclosingInstance.hconn,
                       localhObj,
                       inqAttrs.Length, inqAttrs,
                       ints.Length, ints,
                       chars.Length, chars,
                       out compCode,
                       out reason);

          if (reason != MQException.MQRC_NONE && reason != MQException.MQRC_SELECTOR_NOT_FOR_TYPE)
          { 
            enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0030", destname, compCode, reason, "XN00S009");
          }

          ioType = ints[1];

        }

        BOThresh = ints[0];
        ccsid = enclosingInstance.hconn.Ccsid;

        BORQName = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, chars, 0, WmqConstants.MQ_Q_NAME_LENGTH);
        // Blank names are stored as null so callers can test for a missing backout queue or base
        // queue with a null check.
        if (BORQName != null)
        {
          BORQName = BORQName.Trim();
          if (BORQName.Length == 0)
            BORQName = null;
        }

        baseQName = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, chars, WmqConstants.MQ_Q_NAME_LENGTH, WmqConstants.MQ_Q_NAME_LENGTH);
        if (baseQName != null)
        {
          baseQName = baseQName.Trim();
          if (baseQName.Length == 0)
            baseQName = null;
        }
      }
      catch (System.Exception nmqiE)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, nmqiE);

        Hashtable ht = new Hashtable();
        ht.Add("XMSC_DESTINATION_NAME", destname);
        ht.Add("CCSID", ccsid);

        // Make an XMSException and link in the nmqiException
        XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0033");
        e.LinkedException = nmqiE;
        if (tc.EntryEnabled) Tr.Exit(tc, "DestinationAttrs(String,Boolean,int)_ctor via Exception");
        throw e;
      }

      // Close the queue we opened (if we opened it)
      if ((isQueue == true) && (poHobj != null) && (poHobj.HOBJ != null) && (poHobj.HOBJ.Handle != -1))
      {
        // The close is skipped when the handle was the consumer's own (localhObj came from
        // consumersHobj, poHobj stays null), so only a handle opened here is ever closed here.
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQCLOSE in DestinationAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((poHobj != null) && (poHobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQCLOSE in DestinationAttrs = " + poHobj.HOBJ.Handle);
          }
        }
        enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, poHobj, 0, out compCode, out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQCLOSE", "XMSWMQ0030", destname, compCode, reason, "XN00S00A");

      }


      // For an alias the backout settings come from its base queue. Only one level is followed
      // (depth must be 1), which also stops alias chains from recursing without end.
      if (ioType == MQC.MQQT_ALIAS && baseQName != null && depth == 1)
      {
        try
        {
          DestinationAttrs targetAttrs = new DestinationAttrs(enclosingInstance, null, baseQName, isQueue, depth + 1);
          BORQName = targetAttrs.BORQName;
          BOThresh = targetAttrs.BOThresh;
        }
        catch (XMSException e)
        {
          // Filter those MQException(s) that fall in a certain category (such that the JMS application can observe).
          MQException mqe = (MQException)e.LinkedException;
          // A permission failure on the base queue is tolerated and gives a threshold of 0; any
          // other failure goes on to the caller.
          if (mqe != null && mqe.Reason == MQC.MQRC_NOT_AUTHORIZED)
          {
            // Ignore this MQException - act as though nothing is wrong.
            // This is the only MQException condition that we will currently
            // recognize.
            BOThresh = 0;
          }
          else
          {
            // Any other unexpected exception should be allowed to surface, to
            // be handled by the callers of the ADMIN classes.
            throw;
          }
        }
      }
      if (tc.EntryEnabled)
          Tr.Exit(tc, "DestinationAttrs(String,Boolean,int)_ctor");
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder(base.ToString());
      sb.Append(" BOThresh:" + BOThresh);
      sb.Append(" BORQName:" + (BORQName==null ? "<null>" : BORQName));
      sb.Append(" baseQName:" + (baseQName==null ? "<null>" : baseQName));
      return sb.ToString();
    }
  }

  class QmAttrs
  {
    private static readonly TraceComponent tc =
        Tr.Register(typeof(QmAttrs),
                                 "WMQClient",
                                 "IBM.XMS.NLS.CWSMQMessages");


    
    internal WmqPoison enclosingInstance;
    internal int compCode;
    internal int reason;
    /// <summary>
    /// Opens the queue manager object just long enough to read its dead-letter queue name; the
    /// finally block closes it whether or not the inquiry succeeded.
    /// </summary>
    public QmAttrs(WmqPoison wmqPoisonInstance)
	{
      if (tc.EntryEnabled)
        Tr.Entry(tc, "QmAttrs()");
      enclosingInstance = wmqPoisonInstance;
      Phobj hobj = enclosingInstance.env.NewPhobj();
      MQObjectDescriptor od = enclosingInstance.env.NewMQOD();
      od.ObjectType = WmqConstants.MQOT_Q_MGR;
      int openOptions = WmqConstants.MQOO_INQUIRE + WmqConstants.MQOO_FAIL_IF_QUIESCING;
      if (tc.DebugEnabled)
      {
        if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
        {
          Tr.Debug(tc, "Hconn value before MQOPEN in QmAttrs = " + enclosingInstance.hconn.Value);
        }
        if ((hobj != null) && (hobj.HOBJ != null))
        {
          Tr.Debug(tc, "Hobj value before MQOPEN in QmAttrs = " + hobj.HOBJ.Handle);
        }
      }
      enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                    ref od,
               openOptions,
               hobj,
               out compCode,
               out reason);
      
      enclosingInstance.CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0031", null, compCode, reason, "XN00S00B");
          
      int ccsid = 0;
      try 
      {
        int[] inqAttrs = { WmqConstants.MQCA_DEAD_LETTER_Q_NAME };
        byte[] chars = new byte[WmqConstants.MQ_Q_NAME_LENGTH];
        
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQINQ in QmAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((hobj != null) && (hobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQINQ in QmAttrs = " + hobj.HOBJ.Handle);
          }
        }
        enclosingInstance.mq.MQINQ(enclosingInstance.hconn, hobj.HOBJ,
               inqAttrs.Length, inqAttrs,
               0, null,
               chars.Length, chars,
               out compCode,
               out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0031", null, compCode, reason, "XN00S00C");

        ccsid = enclosingInstance.hconn.Ccsid;
          
        deadLetterQ = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, chars, 0, WmqConstants.MQ_Q_NAME_LENGTH);
        // The name is trimmed but, unlike the backout queue, a blank result is kept as an empty
        // string rather than null.
        deadLetterQ = deadLetterQ.Trim();
      }
      catch (System.Exception nmqiE)
      { 
        if (tc.DebugEnabled) Tr.Exception(tc, nmqiE);

        Hashtable ht = new Hashtable();
        ht.Add("CCSID", ccsid);

        // Make an XMSException and link in the nmqiException
        XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0034");
        e.LinkedException = nmqiE;      
        throw e;
      }
      finally
      {
        // close the queue manager object
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQCLOSE in QmAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((hobj != null) && (hobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQCLOSE in QmAttrs = " + hobj.HOBJ.Handle);
          }
        }
        enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, hobj, 0, out compCode, out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQCLOSE", "XMSWMQ0031", null, compCode, reason, "XN00S00D");

        if (tc.EntryEnabled)
            Tr.Exit(tc, "QmAttrs()");
      }
	}

    internal string deadLetterQ;

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder(base.ToString());
      sb.Append(" deadLetterQ:" + (deadLetterQ==null ? "<null>" : deadLetterQ));
      return sb.ToString();
    }
  }

  class PoisonMessage : WmqPoison, System.ICloneable
  {
    private static readonly TraceComponent tc =
        Tr.Register(typeof(WmqConnectionFactory),
                                 "WMQClient",
                                 "IBM.XMS.NLS.CWSMQMessages");

    
    #region Cluster source
    /// <summary>
    /// Wraps a message already in object form; the MQMD and buffers are built from it on demand.
    /// </summary>
    public PoisonMessage(WmqMessage msg)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PoisonMessage(WmqMessage)");
      wmqMsg = msg;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "PoisonMessage(WmqMessage)");
    }

    #endregion
    #region Local source
    private WmqMessage wmqMsg;
    private MQMessageDescriptor mqmd;
    private MemoryStream[] buffers;
    #endregion

    #region outgoing poison message
    public PoisonMessage(WmqMessage msg, WmqPoison wmqPoisonInstance)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PoisonMessage(WmqMessage)");
      wmqMsg = msg;
      enclosingInstance = wmqPoisonInstance;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "PoisonMessage(WmqMessage)");
    }
    #endregion

    #region common between types
    private string targetDestination;
    private WmqPoison enclosingInstance;
    #endregion

    #region incoming poison message
    /// <summary>
    /// Wraps a message received in raw form; the object form is built from the descriptor and
    /// buffers by GetWmqMessage.
    /// </summary>
    public PoisonMessage(MQMessageDescriptor mqmd,
                         MemoryStream[] msgBuffers,
                         WmqPoison wmqPoisonInstance)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PoisonMessage(MQMessageDescriptor,byte[])");
      wmqMsg = new WmqNullMessage();
      this.mqmd = mqmd;
      this.buffers = msgBuffers;
      enclosingInstance = wmqPoisonInstance;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "PoisonMessage(MQMessageDescriptor,byte[])");
    }
    #endregion

    public WmqMessage GetWmqMessage()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "GetWMQMessage()");

      if (wmqMsg == null)
      {
        WmqReceiveMarshal mar = new WmqReceiveMarshal();

        // calculate message length - 'should' only be one buffer...
        int length = 0;
        // This loop reads buffers before the null check further down, so a null buffers array
        // throws here rather than being skipped.
        foreach (MemoryStream b in buffers)
          if (b != null) length += (int)b.Length;

        // create target data array
        byte[] databytes = new byte[length];
        int offset = 0;

        // copy source bytes
        if (buffers != null)
        {
          foreach (MemoryStream b in buffers)
          {
            // Null entries are skipped when summing but not here, so a null entry in buffers would
            // throw at this copy.
            System.Buffer.BlockCopy(b.GetBuffer(), 0, databytes, offset, (int)b.Length);
            offset += (int)b.Length;
          }

          // set up the source message
          mar.ImportMQMDMesageBuffer(enclosingInstance.session, enclosingInstance.destination,
                                     mqmd, databytes, 0, databytes.Length);

          // export the target message
          wmqMsg = mar.ExportProviderMessage();
        }
      }
      // The raw form is dropped whichever branch ran, so the next CalculateMqmdAndBuffers will
      // marshal again from wmqMsg, picking up any change made to it in between.
      mqmd = null;
      buffers = null;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "GetWMQMessage()");
      return wmqMsg;
    }

    public void SetDestination(string dest)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "SetDestination(String)");
      targetDestination = dest;
    }

    public void CalculateMqmdAndBuffers()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "CalculateMqmdAndBuffers()");

      if ((buffers == null) || (mqmd == null))
      {
        WmqSendMarshal mar = new WmqSendMarshal();
        mar.AttachedToPoisonMsgHandler = true;
        mar.ImportProviderMessage(enclosingInstance.session,
                                  wmqMsg, enclosingInstance.destination);
        // A placeholder destination is set when none was given, so the exported message always
        // carries a destination string.
        if (targetDestination == null)
          targetDestination = "x";
        wmqMsg.JMSDestinationAsString = targetDestination;
        // When jmsMsgId is set, the text after its first three characters is read as hex pairs
        // into the message id; for example an id ending "0A1B" gives bytes 0x0A, 0x1B. The rest of
        // the id's fixed length stays zero, and the field is cleared so the override is applied
        // once only.
        mqmd = mar.ExportMQMD();
     
        if ( enclosingInstance.jmsMsgId != null ) 
        {
          byte[] msgIdBytes = new byte[mqmd.MsgId.Length];
          int jmsMsgIdLength = enclosingInstance.jmsMsgId.Length;
          char[] sbNoPrefix = enclosingInstance.jmsMsgId.ToCharArray(3, jmsMsgIdLength-3);
          int idx = 0;
          int msgIdBytesIdx = 0;
          while (idx < sbNoPrefix.Length) 
          { 
            String str = new String(sbNoPrefix,idx,2);
            msgIdBytes[msgIdBytesIdx] = Convert.ToByte(str,16);
            idx = idx + 2;
            msgIdBytesIdx ++; 
          }
          mqmd.MsgId = msgIdBytes;
          enclosingInstance.jmsMsgId = null;
        }   
  
        // Same hex-pair decoding as for the message id, applied to the correlation id; the field
        // is cleared after use so a later recalculation does not reapply it.
        if ( enclosingInstance.jmsCorrelId != null ) 
        {
          byte[] correlIdBytes = new byte[mqmd.CorrelId.Length];
          int jmsCorrelIdLength = enclosingInstance.jmsCorrelId.Length;
          char[] sbNoPrefix = enclosingInstance.jmsCorrelId.ToCharArray(3, jmsCorrelIdLength-3);
          int idx = 0;
          int correlIdBytesIdx = 0;
          while (idx < sbNoPrefix.Length) 
          { 
            String str = new String(sbNoPrefix,idx,2);
            correlIdBytes[correlIdBytesIdx] = Convert.ToByte(str,16);            
            idx = idx + 2;
            correlIdBytesIdx ++; 
          }
          mqmd.CorrelId = correlIdBytes;      
          enclosingInstance.jmsCorrelId = null;
        }
      
        buffers = mar.ExportMessageBuffers();        
      }
      // After this point the MQMD and buffers are the only form held; GetWmqMessage rebuilds the
      // message from them, and in turn drops them, so the two forms are never kept in step at
      // once.
      wmqMsg = null;

      if (tc.EntryEnabled)
          Tr.Exit(tc, "CalculateMqmdAndBuffers()");
    }

    public MQMessageDescriptor MQMD
    {
      get
      {
        CalculateMqmdAndBuffers();
        if (tc.DebugEnabled) Tr.Debug(tc, "get_MQMD", mqmd);
        return mqmd;
      }
      set
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "set_MQMD", mqmd); 
        mqmd = value;
      }
    }

    internal MemoryStream[] GetByteBuffers()
    {
      CalculateMqmdAndBuffers();
      if (tc.DebugEnabled) Tr.Debug(tc, "GetByteBuffers()", buffers);
      return buffers;
    }

    /// <summary>
    /// Conversion method for poison messages onto the DMQ.
    /// The JOMS facility has concluded that these messages need to be converted into
    /// type wmqBytesMessage and deposited in this form.
    /// This method resets the MQMD and Byte Buffers such that they will re-calculate
    /// when the target PoisonMessage object invokes CalculateMqmdAndBuffers().
    /// </summary>
    internal void ConvertToBytesMessage()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "ConvertToBytesMessage()");
      GetWmqMessage();
      // A message that is already a bytes message is left unchanged; any other type has its
      // properties, headers and body copied into a new bytes message.
      if (wmqMsg is WmqBytesMessage)
      {
        if (tc.EntryEnabled)
            Tr.Exit(tc, "ConvertToBytesMessage()");
        return;
      }

      WmqBytesMessage msg = new WmqBytesMessage();
      Duplicate(wmqMsg, msg);
      wmqMsg = msg;

      if (tc.EntryEnabled)
          Tr.Exit(tc, "ConvertToBytesMessage()");
    }

    internal void Duplicate(WmqMessage src, WmqMessage tgt)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "Duplicate(WmqMessage,WmqMessage)");

      // copy the properties across
      IEnumerator names = src.PropertyNames;
      string key;
      object value;
      while (names.MoveNext())
      {
        key = (string)names.Current;
        value = src.GetObjectProperty(key);
        tgt.SetObjectProperty(key, value);
      }

      // copy the JMS headers across
      tgt.JMSCorrelationID = src.JMSCorrelationID;
      tgt.JMSDeliveryMode = src.JMSDeliveryMode;
      tgt.JMSDestinationAsString = src.JMSDestinationAsString;
      tgt.JMSExpiration = src.JMSExpiration;
      tgt.JMSMessageID = src.JMSMessageID;
      tgt.JMSPriority = src.JMSPriority;
      tgt.JMSRedelivered = src.JMSRedelivered;
      tgt.JMSReplyToAsString = src.JMSReplyToAsString;
      tgt.JMSTimestamp = src.JMSTimestamp;
      tgt.JMSType = src.JMSType;

      // copy the body across....
      int encoding = src.GetIntProperty("JMS_IBM_Encoding");
      int ccsid = src.GetIntProperty("JMS_IBM_Character_Set");
      byte[] body = src.ExportBody(encoding, ccsid);
      tgt.ImportBody(body, 0, -1, encoding, ccsid);

      if (tc.EntryEnabled)
          Tr.Exit(tc, "Duplicate(WmqMessage,WmqMessage)");
    }

    internal void ChainInDLH(MQDLH dlh)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "ChainInDLH(MQDLH)");
      CalculateMqmdAndBuffers();
      // The format is switched to the dead-letter header format because the header bytes are
      // placed in front of the existing body buffers; encoding and ccsid are read after this, and
      // the original MQMD format is not carried into the header here.
      mqmd.Format = System.Text.Encoding.ASCII.GetBytes(WmqConstants.MQFMT_DEAD_LETTER_HEADER);
      int encoding = mqmd.Encoding;
      int ccsid = mqmd.Ccsid;

      byte[] dlhBytes = new byte[dlh.GetLength()];
      dlh.WriteStruct(dlhBytes, 0);

      int lengthOfBufferChain = 0;
      foreach (MemoryStream b in buffers)
        lengthOfBufferChain = lengthOfBufferChain + 1;
      // One extra slot is made for the header. Null entries in the old chain are not copied, so
      // trailing slots can stay null; each later reader must skip nulls.
      MemoryStream[] newbuffers = new MemoryStream[lengthOfBufferChain+1];
      int count = 0;
      newbuffers[count]=new MemoryStream(dlhBytes.Length);
      newbuffers[count].Write(dlhBytes,0,dlhBytes.Length);
      count++;
      foreach (MemoryStream b in buffers)
      {
        if (b!=null)
        {
          newbuffers[count]=b;
          count++;
        }
      }
      buffers=newbuffers;
			
      if (tc.EntryEnabled)
          Tr.Exit(tc, "ChainInDLH(MQDLH)", dlh);
    }

    internal int GetReport()
    {
      CalculateMqmdAndBuffers();
      int report = mqmd.Report;
      if (tc.DebugEnabled) Tr.Debug(tc, "GetReport()", report);
      return report;
    }

    internal void TruncateBody(int length)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "TruncateBody(int)");

      GetWmqMessage();
      // A length of zero empties the body and drops the cached MQMD and buffers so they are
      // rebuilt from the empty message. For any other length the body is cut only when it is
      // longer; for example a 100-byte body with length 40 keeps its first 40 bytes.
      if (length == 0)
      {
        wmqMsg.ClearBody();
        mqmd = null;
        buffers = null;
      }
      else
      {
        int encoding = wmqMsg.GetIntProperty("JMS_IBM_Encoding");
        int ccsid = wmqMsg.GetIntProperty("JMS_IBM_Character_Set");
        byte[] body = wmqMsg.ExportBody(encoding, ccsid);
        // Bodies already at or under the limit are left as they are.
        if (body.Length > length)
        {
          byte[] newbody = new byte[length];
          System.Array.Copy(body, 0, newbody, 0, length);
          wmqMsg.ClearBody();
          wmqMsg.ImportBody(newbody, 0, -1, encoding, ccsid);
        }
      }
      if (tc.EntryEnabled)
          Tr.Exit(tc, "TruncateBody(int)");
    }

    public object Clone()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "Clone()");

      PoisonMessage result = null;

      try
      {
        CalculateMqmdAndBuffers();
        MQMessageDescriptor mqmd1 = enclosingInstance.env.NewMQMD();
        mqmd1.AccountingToken = mqmd.AccountingToken;
        mqmd1.ApplIdentityData = mqmd.ApplIdentityData;
        mqmd1.ApplOriginData = mqmd.ApplOriginData;
        mqmd1.BackoutCount = mqmd.BackoutCount;
        mqmd1.CodedCharacterSetId = mqmd.CodedCharacterSetId;
        mqmd1.CorrelId = mqmd.CorrelId;
        mqmd1.Encoding = mqmd.Encoding;
        mqmd1.Expiry = mqmd.Expiry;
        mqmd1.Feedback = mqmd.Feedback;
        mqmd1.Format = mqmd.Format;
        mqmd1.GroupID = mqmd.GroupID;
        mqmd1.MsgFlags = mqmd.MsgFlags;
        mqmd1.MsgId = mqmd.MsgId;
        mqmd1.MsgSequenceNumber = mqmd.MsgSequenceNumber;
        mqmd1.MsgType = mqmd.MsgType;
        mqmd1.Offset = mqmd.Offset;
        mqmd1.OriginalLength = mqmd.OriginalLength;
        mqmd1.Persistence = mqmd.Persistence;
        mqmd1.Priority = mqmd.Priority;
        mqmd1.PutApplName = mqmd.PutApplName;
        mqmd1.PutApplType = mqmd.PutApplType;
        mqmd1.PutDate = mqmd.PutDate;
        mqmd1.PutTime = mqmd.PutTime;
        mqmd1.ReplyToQueue = mqmd.ReplyToQueue;
        mqmd1.ReplyToQueueMgr = mqmd.ReplyToQueueMgr;
        mqmd1.Report = mqmd.Report;
        mqmd1.UserID = mqmd.UserID;
        mqmd1.Version = mqmd.Version;
        // The new message takes over the current buffer array and this instance keeps a shallow
        // copy of it, so the two no longer share the array but still share the MemoryStream
        // objects inside it.
        object databufferarray = this.buffers.Clone();
        // The MQMD fields are copied one by one into a fresh descriptor; byte array fields such as
        // MsgId and CorrelId are assigned by reference, not copied.
        result = new PoisonMessage(mqmd1, this.buffers, enclosingInstance);
        databufferarray = buffers.Clone();
        this.buffers = (MemoryStream[])databufferarray;
      }
      catch (XMSException e)
      {
        if (tc.EntryEnabled)
          Tr.Exception(tc, e);
        Hashtable ht = FfstInfo();
        ht.Add("exception", e);
        FFDCFilter.WriteFFST("Clone()", "DUMMY_PROBEID", null, null);
      }
      
      if (tc.EntryEnabled)
          Tr.Exit(tc, "Clone()", result);
      return result;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      try
      {
        sb.Append(base.ToString());
        sb.Append(" mqmd=" + ((mqmd == null) ? "<null>" : mqmd.ToString()));
        if (buffers == null)
        {
          sb.Append("<null>");
        }
        else
          BinToHex.Convert(buffers[0].GetBuffer(), 0, (int)buffers[0].Length, sb);
        sb.Append(" wmqMsg=" + ((wmqMsg == null) ? "<null>" : wmqMsg.ToString()));
        sb.Append(" targetDestination=" + ((targetDestination == null) ? "<null>" : targetDestination));
      }
      catch (System.Exception e)
      {
        sb.Append("Unknown");
        if (tc.DebugEnabled) Tr.Exception(tc, e);
      }
      return sb.ToString();
    }
  }
}
