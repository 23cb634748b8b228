/*
 * Supplies WMQI defaults for message-interface members that this format does not carry: most
 * getters return a fixed null, 0, false, -1 or UNSET, and most setters discard their value. Only a
 * few members do real work. JsMessageType picks a type by testing the runtime class.
 * RemainingTimeToLive is derived from TimeToLive and MessageWaitTime, and assigning it raises the
 * timeToLiveChanged flag. The system-context calls trace and then throw NotSupportedException.
 * Subclasses replace members through virtual overrides.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  class WmqiJsStubsImpl : MessageImpl
  {
    static TraceComponent tc = Tr.Register(typeof(WmqiJsStubsImpl),
                                           "XmsFormats",
                                           "IBM.XMS.NLS.CWSIFMessages");

    /// <summary>
    /// Set by the RemainingTimeToLive setter and cleared by ClearRemainingTimeToLiveChanged;
    /// NonSerialized keeps it out of serialized state.
    /// </summary>
    [NonSerialized]
    protected internal bool timeToLiveChanged = false;
    /// <summary>
    /// Read by wasRemainingTimeToLiveChanged and reset by clearWasRemainingTimeToLiveChanged.
    /// </summary>
    [NonSerialized]
    protected bool wasTimeToLiveChanged = false;

    /// <summary>
    /// Only writes a fixed source-info trace line, and only when debug tracing is on.
    /// </summary>
    static WmqiJsStubsImpl()
    {
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Wmqi/Impl/WmqiJsStubsImpl.cs, netClient, nn200, nn200-L140304 1.8.1.1");
      }
    }

    internal WmqiJsStubsImpl() : base()
    {
    }

    //From JSMessageImpl
    public virtual bool GuaranteedDelivery
    {
      // This format has no guaranteed-delivery state, so this getter and the three that follow
      // read false.
      get
      {
        return false;
      }
    }

    public virtual bool GuaranteedValue
    {
      get
      {
        return false;
      }
    }

    public virtual bool GuaranteedRemoteBrowse
    {
      get
      {
        return false;
      }
    }

    public virtual bool GuaranteedRemoteGet
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Reads 0 here, which makes RemainingTimeToLive equal to TimeToLive unless a subclass
    /// overrides one of them.
    /// </summary>
    public virtual long MessageWaitTime
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long CurrentMEArrivalTimestamp
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual int RedeliveredCount
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    /// <summary>
    /// SystemMessageSourceUuid and SystemMessageValue read null and 0; the values that the
    /// WmqiHdrsImpl flag constructor assigns to them are dropped by these setters.
    /// </summary>
    public virtual SIBUuid8 SystemMessageSourceUuid
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual long SystemMessageValue
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual SIMessageHandle MessageHandle
    {
      get
      {
        return null;
      }
    }

    public virtual string Bus
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual string SecurityUserId
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual bool SecurityUserIdSentBySystem
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual bool Mediated
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    /// <summary>
    /// This property is ignored.
    /// </summary>
    public virtual ProducerType ProducerType
    {
      get
      {
        return ProducerType.WMQI;
      }
      set
      {
      }
    }

    // This property is ignored
    public virtual MessageType JsMessageType
    {
      get
      {
        // All classes must implement JsMessageType
        // by overriding this
        MessageType type = MessageType.WMQIUnknown;

        // The types are tested in this order and the first match wins; a class that matches none
        // reads WMQIUnknown. Overrides such as those in WmqiHdrsImpl and WmqiAdminMessageImpl
        // bypass these tests.
        if (this is WmqiAdminMessageImpl)
        {
          type = MessageType.WMQIAdmin;
        }
        else if (this is WmqiControlMessageImpl)
        {
          type = MessageType.WMQIControl;
        }
        else if (this is WmqiJmsMessageImpl)
        {
          type = MessageType.JMS;
        }
        return type;
      }

      set
      {
        // ignore
      }
    }

    public virtual SIBUuid8 GuaranteedTargetMessagingEngineUUID
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual byte GuaranteedProtocolVersion
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual string RMCorrelator
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual string ARMCorrelator
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual IJsDestinationAddress RoutingDestination
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual byte ReportExpiry
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    /// <summary>
    /// The Unset calls do nothing and every Is…Present getter reads false, for expiry, COD, COA,
    /// exception and feedback alike, so no report option ever shows as present.
    /// </summary>
    public virtual void UnsetReportExpiry()
    {
    }

    public virtual bool IsReportExpiryPresent
    {
      get
      {
        return false;
      }
    }


    public virtual byte ReportCOD
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual void UnsetReportCOD()
    {
    }

    public virtual bool IsReportCODPresent
    {
      get
      {
        return false;
      }
    }


    public virtual byte ReportCOA
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual void UnsetReportCOA()
    {

    }

    public virtual bool IsReportCOAPresent
    {
      get
      {
        return false;
      }
    }

    // MessageImpl.cs
    public virtual SIBUuid8 GuaranteedSourceMessagingEngineUUID
    {
      // From here through GuaranteedRemoteGetValueTick, every guaranteed-delivery value reads
      // null, 0, false or ProtocolType.Unknown, and every setter discards its value.
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual SIBUuid12 GuaranteedTargetDestinationDefinitionUUID
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual SIBUuid12 GuaranteedStreamUUID
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual ProtocolType GuaranteedProtocolType
    {
      get
      {
        return ProtocolType.Unknown;
      }
      set
      {
      }
    }

    public virtual string GuaranteedCrossBusLinkName
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual SIBUuid8 GuaranteedCrossBusSourceBusUUID
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual long GuaranteedValueStartTick
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedValueEndTick
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedValueValueTick
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedValueCompletedPrefix
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual bool GuaranteedValueRequestedOnly
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual long GuaranteedRemoteBrowseId
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedRemoteBrowseSequenceNumber
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedRemoteGetWaitTime
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedRemoteGetPrevTick
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedRemoteGetStartTick
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual long GuaranteedRemoteGetValueTick
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    /// <summary>
    /// Exception reason, inserts and timestamp read 0 or null; with ExceptionMessage and
    /// ExceptionProblemDestination also null, these members carry no exception details.
    /// </summary>
    public virtual int ExceptionReason
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual String[] ExceptionInserts
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual long ExceptionTimestamp
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual void ClearGuaranteedRemoteBrowse()
    {
    }

    public virtual void ClearGuaranteedRemoteGet()
    {
    }

    public virtual String SystemMessageId
    {
      get
      {
        return null;
      }
    }

    public virtual string ApiUserId
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    /// <summary>
    /// Message and correlation ids as bytes read null rather than an empty array, and writes to
    /// them are ignored.
    /// </summary>
    public virtual byte[] ApiMessageIdAsBytes
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual byte[] CorrelationIdAsBytes
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual SIBUuid12 ConnectionUuid
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual void ClearMessageProperties()
    {
    }

    public virtual void ClearMessagePayload()
    {
    }

    //_api - come from APIMessage.cs
    public virtual byte ReportException
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual bool IsReportExceptionPresent
    {
      get
      {
        return false;
      }
    }

    public virtual void UnsetReportException()
    {
    }

    /// <summary>
    /// The report flags read false and discard writes.
    /// </summary>
    public virtual bool ReportNAN
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual bool ReportPAN
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual bool ReportPassMsgId
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual bool ReportPassCorrelId
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual bool ReportDiscardMsg
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    public virtual int ReportFeedback
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual bool IsReportFeedbackPresent
    {
      get
      {
        return false;
      }
    }

    public virtual void UnsetReportFeedback()
    {
    }

    public virtual void ClearReplyFields()
    {
    }

    public virtual String ReplyDiscriminator
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual int ReplyPriority
    {
      get
      {
        // Reads -1, as ReplyTimeToLive does, where most other numeric stubs read 0.
        return -1;
      }
      set
      {
      }
    }

    public virtual Reliability ReplyReliability
    {
      get
      {
        return Reliability.UNSET;
      }
      set
      {
      }
    }

    public virtual long ReplyTimeToLive
    {
      get
      {
        return -1;
      }
      set
      {
      }
    }
    // End APIMessage.cs

    private void SetFlagValue(byte flagBit, bool val)
    {
    }

    /// <summary>
    /// Flags and SetFlagValue are empty: Flags reads 0 and nothing is stored.
    /// </summary>
    private byte Flags
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public bool ForwardRoutingPathEmpty
    {
      get
      {
        // Both routing paths report empty, which matches the null lists from ForwardRoutingPath
        // and ReverseRoutingPath.
        return true;
      }
    }

    /// <summary>
    /// Test for empty Path
    /// </summary>
    public bool ReverseRoutingPathEmpty
    {
      get
      {
        return true;
      }
    }

    public virtual IList ForwardRoutingPath
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public virtual IList ReverseRoutingPath
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    /// <summary>
    /// Reads UNSET whatever is assigned; the 0 assigned by the WmqiHdrsImpl flag constructor is
    /// discarded here.
    /// </summary>
    public virtual Reliability Reliability
    {
      get
      {
        return Reliability.UNSET;
      }
      set
      {
      }
    }

    public virtual long TimeToLive
    {
      get
      {
        // Reads 0, which RemainingTimeToLive treats as never expiring. The setter discards its
        // value, so writes through UncheckedTimeToLive or RemainingTimeToLive leave nothing stored
        // unless a subclass overrides this property.
        return 0;
      }
      set
      {
      }
    }

    public virtual long RemainingTimeToLive
    {
      get
      {
        long remaining;
        long ttl = TimeToLive;
        // A positive TimeToLive gives the time left after waiting: TimeToLive 5000 with
        // MessageWaitTime 1200 gives 3800. Zero or a negative value means the message never
        // expires and reads as -1.
        if (ttl > 0)
        {
          remaining = ttl - MessageWaitTime;
        }
        else
        {
          // never expires
          remaining = -1;
        }
        return remaining;
      }
      set
      {
        // The inverse of the getter: with MessageWaitTime 1200, assigning 3800 sets TimeToLive to
        // 5000. The changed flag is raised whether or not TimeToLive keeps the value.
        long ttl = MessageWaitTime + value;
        TimeToLive = ttl;
        timeToLiveChanged = true;
      }
    }

#region Exception Properties

    public virtual string ExceptionMessage
    {
      get
      {
        return null;
      }
    }

    public virtual string ExceptionProblemDestination
    {
      get
      {
        return null;
      }
    }
#endregion

    /// <summary>
    /// Resets the flag that the RemainingTimeToLive setter raises and that
    /// RemainingTimeToLiveChanged reports.
    /// </summary>
    public virtual void ClearRemainingTimeToLiveChanged()
    {
      timeToLiveChanged = false;
    }


    public virtual bool RemainingTimeToLiveChanged
    {
      get
      {
        return timeToLiveChanged;
      }
    }


    /// <summary>
    /// Resets only wasTimeToLiveChanged, separate from timeToLiveChanged.
    /// </summary>
    public void clearWasRemainingTimeToLiveChanged()
    {
      wasTimeToLiveChanged = false;
    }


    public bool wasRemainingTimeToLiveChanged()
    {
      return wasTimeToLiveChanged;
    }


    public object GetSystemContextItem(String name)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetSystemContextItem", name);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetSystemContextItem");
      }

      // Traces entry and exit, then throws NotSupportedException on every call;
      // PutSystemContextItem behaves the same way.
      throw new NotSupportedException();
    }

    public virtual void PutSystemContextItem(String name, Object item)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "PutSystemContextItem", new Object[] { name, item });
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "PutSystemContextItem");
      }

      throw new NotSupportedException();
    }

    public String JmsXAppId
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public int JmsXDeliveryCount
    {
      get
      {
        return 0;
      }
    }

    public String UserId
    {
      // from WmqiJmsMessageImpl
      get
      {
        return null;
      }
      set
      {
      }
    }

    /// <summary>
    /// The unchecked routing-path and reply setters discard their values.
    /// </summary>
    public IList UncheckedForwardRoutingPath
    {
      set
      {
      }
    }

    public IList UncheckedReverseRoutingPath
    {
      set
      {
      }
    }

    public long UncheckedTimeToLive
    {
      set
      {
        // The one unchecked setter that does anything: it forwards to the virtual TimeToLive
        // setter.
        TimeToLive = value;
      }
    }

    public int UncheckedReplyPriority
    {
      set
      {
      }
    }

    public Reliability UncheckedReplyReliability
    {

      set
      {
      }
    }

    public long UncheckedReplyTimeToLive
    {
      set
      {
      }
    }

    /// <summary>
    /// Accepts and discards the value; JmsXAppId also reads null.
    /// </summary>
    public void SetJmsXAppId(byte value)
    {
    }

  }
}
