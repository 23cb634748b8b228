/*
 * Opens and holds one messaging connection to a queue manager through the Nmqi layer and exposes
 * it to the XMS provider. The constructor reads connection properties and builds the Nmqi options
 * and MQ connect options with GetNmqiConnectOptions and GetConnectOptions. It then connects,
 * checks the command level, and records the resolved queue manager name, the connection id and a
 * clone of the channel definition used; sessions later call GetConnectOptions(true), which reuses
 * that cloned definition. Setting an exception listener registers this object as an event-handler
 * callback, so asynchronous errors arrive in Consumer and are forwarded to the listener. Temporary
 * queues are opened from a model queue and their handles are kept in temporaryQueues until
 * DeleteTemporaryDestination closes them with purge, while start, stop and async-consumer
 * bookkeeping go to a WmqConsumerOwnerShadow helper.
 */
namespace IBM.XMS.Client.WMQ
{
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Security;
  using System.Text;

  using IBM.WMQ.Nmqi;
  using IBM.XMS;
  using IBM.XMS.Client.Impl;
  using IBM.XMS.Admin.Objects;
  using IBM.XMS.Client.WMQ;
  using IBM.WMQ;
  using IBM.XMS.Provider;
  using IBM.XMS.Util;

  /// <summary>
  /// Property values come from the WmqPropertyContext base, which the constructor fills from the
  /// supplied property context. Every MQ call in this class goes through the phconn holder created
  /// in the constructor. The helper created after a successful connect supplies the close counter,
  /// the hconn lock and the async-consumer state.
  /// </summary>
  public class WmqConnection : WmqPropertyContext, WmqCommonConnection, ProviderConnection, WmqConsumerOwner, MQConsumer, IDisposable
  {
    /// <summary>
    /// Shared by all instances; each method checks EntryEnabled before tracing, so tracing costs
    /// only a flag test when it is off.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqConnection), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");
    /// <summary>
    /// Set once in the constructor from the factory-wide property store. It is true only when that
    /// setting equals the PERSISTENCEFROMMD on value, and false otherwise, including when the
    /// setting is absent.
    /// </summary>
    private bool persistenceFromMD;
    private static string persistenceFromMDProperty = "XMSC_WMQ_PERSISTENCEFROMMD";

    /// <summary>
    /// The model queue name and the dynamic-name prefix are read from properties the first time
    /// AccessTemporaryQueue runs and then reused, so later property changes do not affect new
    /// temporary queues.
    /// </summary>
    protected string temporaryModelQ;
    protected string tempQPrefix;
    /// <summary>
    /// Maps each temporary queue destination created here to the Phobj from its MQOPEN.
    /// DeleteTemporaryDestination looks the handle up by the same destination object and removes
    /// the entry only after a successful close.
    /// </summary>
    protected Hashtable temporaryQueues = new Hashtable();

    const String IBM_WMQ_XMS_PRODID_FOR_V7LEG = "MQXN";
    const String IBM_WMQ_XMS_PRODID_FOR_V6LEG = "MQXM";
    const int IBM_WMQ_PRODID_LENGTH = 12;
    /// <summary>
    /// Hex text of connectionIdBytes. Both are set in the constructor after the connect call and
    /// never change afterwards.
    /// </summary>
    private String connectionId;
    private byte[] connectionIdBytes;
    private MQConnectOptions connectOptions;
    private ProviderExceptionListener exceptionListener;
    private WmqConsumerOwnerShadow helper;
    private NmqiConnectOptions nmqiConnectOptions;
    private NmqiEnvironment nmqiEnvironment;
    private NmqiMQ nmqiMq;
    private WmqMetaData metaData;
    /// <summary>
    /// Created in the constructor before connecting. Every later MQ call and every handle-based
    /// getter reads phconn.HConn, so those getters reflect whatever handle it currently holds.
    /// </summary>
    private Phconn phconn;
    /// <summary>
    /// Starts as the configured name. After a successful connect it becomes the resolved name when
    /// the configured one was empty, null or the resolve-local marker; originalQmgrName keeps the
    /// first configured value so GetQueueManagerName can tell the two cases apart.
    /// </summary>
    private string queueManagerName;
    private string originalQmgrName;
    /// <summary>
    /// Copy of the channel definition from the connect options, taken in the constructor's finally
    /// block. It stays null when the options had no definition or cloning threw
    /// NullReferenceException.
    /// </summary>
    private MQChannelDefinition connectionCd;
    private Object tempDestLocker = new Object();
    /// <summary>
    /// Appended to temporary topic names. It starts at 1 and is post-incremented by each topic
    /// created.
    /// </summary>
    private long temporaryDestinationNumber = 1;

    /// <summary>
    /// Address of the unmanaged SSL configuration block marshalled by the most recent
    /// GetConnectOptions call; the constructor frees it right after the connect attempt.
    /// </summary>
    private IntPtr sslConfigPtr = IntPtr.Zero;
    /// <summary>
    /// Markers meaning that the sharing-conversations count or the FAP level is not set.
    /// </summary>
    public const int SHARING_CONVERSATION_UNDEFINED = -1;
    public const int FAP_LEVEL_UNDEFINED = -1;

    /// <summary>
    /// Connects at once. The queue manager name, Nmqi options and connect options are prepared
    /// first, in that order, because the options feed NmqiConnect and the first GetQueueManagerName
    /// call fixes originalQmgrName. Any failure throws, and a handle left open by a warning or a
    /// command-level failure is disconnected before the throw, so a constructed object holds a
    /// connected handle.
    /// </summary>
    public WmqConnection(NmqiEnvironment nmqiEnv, NmqiMQ nmqiMQ, XmsPropertyContext connectProps)
      : base(connectProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WmqConnection_ctor()");
      nmqiEnvironment = nmqiEnv;
      nmqiMq = nmqiMQ;
      // A fresh holder per connection; NmqiConnect fills it and Dispose passes it to MQDISC.
      phconn = nmqiEnvironment.NewPhconn();

      // The cast requires the supplied NmqiMQ to also implement NmqiSP, which provides NmqiConnect
      // and CheckCmdLevel; any other implementation throws InvalidCastException before a connect
      // is attempted.
      NmqiSP nmsp = (NmqiSP)nmqiMq;
      // Called only for its side effect. On this first call it sets queueManagerName and
      // originalQmgrName from the XMSC_WMQ_QUEUE_MANAGER property, while connectionCd is still
      // null.
      GetQueueManagerName();
      GetNmqiConnectOptions();
      // false selects the first-connection form: when no explicit channel definition is built, an
      // empty definition marked MQCNO_CD_FOR_OUTPUT_ONLY is passed. This call also allocates the
      // SSL block that is freed after the connect.
      connectOptions = GetConnectOptions(false);

      try
      {
        int cc;
        int reason;

        // The name may be empty or the resolve-local marker; the real name is read back from the
        // handle once the connect succeeds.
        nmsp.NmqiConnect(queueManagerName, nmqiConnectOptions, connectOptions, null, phconn, out cc, out reason);

        // The SSL configuration block is no longer needed once the
        // connect has been attempted, so free it here.
        if (SSLConfigPtr != System.IntPtr.Zero)
        {
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(SSLConfigPtr);
        }

        int ccDisc;
        int reasonDisc;

        // A warning completion still leaves a handle open, so it is disconnected here. cc stays
        // WARNING, and the check below then throws, so a warning is treated as a failure.
        if (cc == MQC.MQCC_WARNING)
        {
          nmqiMq.MQDISC(phconn, out ccDisc, out reasonDisc);
        }
        else if (cc == MQC.MQCC_OK)
        {
          // The command-level check runs only after a clean connect. Its NmqiException is rethrown
          // after the handle is disconnected, so the failure does not leave the connection open.
          try
          {
            Hconn mqconn = GetHconn();
            nmsp.CheckCmdLevel(mqconn);
          }
          catch (NmqiException mqse)
          {
            if (tc.DebugEnabled) Tr.Exception(tc, mqse);
            cc = mqse.CompCode;
            reason = mqse.Reason;
            // Disconnect from the queue manager
            nmqiMq.MQDISC(phconn, out ccDisc, out reasonDisc);
            // Throw exception back we dont support this queue manager
            throw mqse;
          }
        }



        if (cc != MQC.MQCC_OK)
        {
          // An FFST record is written only for code pairs that WmqReason classes as impossible;
          // ordinary failures just throw.
          if (WmqReason.IsImpossibleReason(cc, reason)) 
          {
            Hashtable data = new Hashtable();
            data.Add("rc", reason);
            data.Add("cc", cc);
            data.Add("queuemanager", queueManagerName);
            data.Add("nmqiConnOpts",nmqiConnectOptions);
            data.Add("connOpts", connectOptions);
            FFDCFilter.WriteFFST("WmqConnection(NmqiEnvironment,NmqiMQ,XmsPropertyContext)_ctor", "XN001001", null, new Object[] { data });
          }

          //first see if we have a error in the NmqiEnvironment
          //let that take precedence as we cannot see it in the cc and rc for a client connect
          if (nmqiEnv.LastException != null)
            throw nmqiEnv.LastException;

          // Reached when the environment recorded no exception; the completion and reason codes
          // from the connect become the thrown MQException.
          MQException mqe = new MQException(cc, reason);
          throw mqe;
        }

        //We successfully connected so let's verify and set the
        //resolved queue manager name
        try
        {
          // An NmqiException anywhere in this block is written to an FFST and swallowed, so
          // failing to read the resolved name does not fail the connect.
          string resolvedQueueMgrName = GetHconn().Name;

          if (resolvedQueueMgrName != null)
          {
            // Trimmed so trailing blanks are not stored in the property; a null name is stored as
            // null.
            resolvedQueueMgrName = resolvedQueueMgrName.Trim();
          }

          SetStringProperty(WmqConstants.XMSC_WMQ_RESOLVED_QUEUE_MANAGER,resolvedQueueMgrName);

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "XMSQSG28122011");
          }

          /* If app gave "" then we want to set the behaviour
           * to be equal to what the resolvedQueueMgrName was.
           * If MQ was to disallow certain names then we would
           * want to set it's behaviour to the same as the QM name we
           * resolved to.
           *
           * This means that the rest of the WMQ XMS code only needs to
           * look at the XMSC_WMQ_RESOLVED_QUEUE_MANAGER to see what
           * MQ behaviour we came across.
           */
          queueManagerName = GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
          // Example: the configured name is "" and the handle reports "QM1 ". Then "QM1" is stored
          // as the resolved name and queueManagerName becomes "QM1", while originalQmgrName keeps
          // "".
          if (queueManagerName == "" || queueManagerName == XMSC.WMQ_RESOLVE_LOCAL_Q_MGR || queueManagerName == null)
          {
            queueManagerName = resolvedQueueMgrName;
          }

          //We can't do any validation for a client connection. There would be
          //no point as we need to open the queue manager and can deal with errors
          //then

        }
        catch (NmqiException ne)
        {
          if (tc.DebugEnabled) Tr.Exception(tc, ne);
          Hashtable data = new Hashtable();
          data.Add("reason", ne.Reason);
          data.Add("compcode", ne.CompCode);
          data.Add("hconn", phconn.HConn);
          FFDCFilter.WriteFFST("WmqConnection_ctor()", "XN00100C", null, new Object[] { data });
        }
        // Get the connectionId from connectOptions and store it in classID
        connectionIdBytes = connectOptions.StructMQCNO.connectionId;
        StringBuilder connectionIdhexBuffer = new StringBuilder();
        BinToHex.Convert(connectionIdBytes, 0, connectionIdBytes.Length, connectionIdhexBuffer);
        connectionId = connectionIdhexBuffer.ToString();

        // Created only after a successful connect. Members that forward to the helper, such as
        // Start, Stop, CloseCounter and HconnLock, therefore rely on a fully constructed
        // connection.
        helper = new WmqConsumerOwnerShadow(this, queueManagerName);

        // Read from the factory's static property store rather than from this connection's
        // properties, so the setting applies to every connection the same way.
        string setting = WmqConnectionFactory.propertyStore.GetStringProperty(persistenceFromMDProperty);
        if (setting != null && setting.Equals(XMSC.WMQ_XMS_OPTION_PERSISTENCEFROMMD_ON))
        {
          persistenceFromMD = true;
        }
        else
        {
          persistenceFromMD = false;
        }
      }
      finally
      {
        try
        {
          // Runs whether or not the connect succeeded. The definition is cloned, then detached
          // from connectOptions. A NullReferenceException from missing options, a null definition
          // or a null compression list is ignored and leaves connectionCd null.
          connectionCd = Clone(connectOptions.ClientConn);
          connectOptions.ClientConn = null;
          if (tc.DebugEnabled) { Tr.Info(tc,"Channel name - "+ connectionCd.ChannelName); }
        }
        catch (System.NullReferenceException) {}

        if (tc.EntryEnabled) Tr.Exit(tc, "WmqConnection_ctor()");
      }
    }

    /// <summary>
    /// Builds a new channel definition field by field. Byte-array fields get new arrays through
    /// CloneByteArray, and the two compression lists are shallow-cloned ArrayLists, so editing
    /// those in the copy leaves the source intact. Strings, numbers, exit pointers and the
    /// user-data arrays are assigned directly, so the arrays are shared. A null HdrCompList or
    /// MsgCompList throws NullReferenceException.
    /// </summary>
    private MQChannelDefinition Clone(MQChannelDefinition cd)
    {
      MQChannelDefinition temp = new MQChannelDefinition();

      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Clone(MQChannelDefinition cd)");

        temp.QMgrName = CloneByteArray(cd.QMgrName);
        temp.ChannelName = cd.ChannelName;
        temp.Version = cd.Version;
        temp.ChannelType = cd.ChannelType;
        temp.TransportType = cd.TransportType;
        temp.ConnectionName = cd.ConnectionName;
        temp.SecurityExit = cd.SecurityExit;
        temp.SecurityUserData = cd.SecurityUserData;
        temp.MaxMessageLength = cd.MaxMessageLength;
        temp.HeartBeatInterval = cd.HeartBeatInterval;
        temp.ExitNameLength = cd.ExitNameLength;
        temp.ExitDataLength = cd.ExitDataLength;
        temp.SendExitsDefined = cd.SendExitsDefined;
        temp.ReceiveExitsDefined = cd.ReceiveExitsDefined;

        temp.SendExitPtr = cd.SendExitPtr;
        temp.SendUserDataPtr = cd.SendUserDataPtr;
        temp.ReceiveExitPtr = cd.ReceiveExitPtr;
        temp.ReceiveUserDataPtr = cd.ReceiveUserDataPtr;
        temp.SSLCipherSpec = cd.SSLCipherSpec;
        temp.SSLPeerName = cd.SSLPeerName;
        temp.LocalAddress = cd.LocalAddress;

        temp.HdrCompList = (ArrayList)cd.HdrCompList.Clone();
        temp.MsgCompList = (ArrayList)cd.MsgCompList.Clone();

        temp.XmitQName = CloneByteArray(cd.XmitQName);
        temp.MCAName = CloneByteArray(cd.MCAName);
        temp.ModeName = CloneByteArray(cd.ModeName);
        temp.TPName = CloneByteArray(cd.TPName);

        temp.BatchSize = cd.BatchSize;
        temp.DiscInterval = cd.DiscInterval;
        temp.ShortRetryCount = cd.ShortRetryCount;
        temp.ShortRetryInterval = cd.ShortRetryInterval;
        temp.LongRetryCount = cd.LongRetryCount;
        temp.LongRetryInterval = cd.LongRetryInterval;
        temp.SendExit = cd.SendExit;
        temp.ReceiveExit = cd.ReceiveExit;
        temp.SeqNumberWrap = cd.SeqNumberWrap;
        temp.PutAuthority = cd.PutAuthority;
        temp.DataConversion = cd.DataConversion;

        temp.SendUserDatas = cd.SendUserDatas;
        temp.ReceiveUserDatas = cd.ReceiveUserDatas;

        temp.MCAUserIdentifier = CloneByteArray(cd.MCAUserIdentifier);

        temp.MCAType = cd.MCAType;

        temp.RemoteUserIdentifier = CloneByteArray(cd.RemoteUserIdentifier);
        temp.RemotePassword = CloneByteArray(cd.RemotePassword);
        temp.MsgRetryExit = CloneByteArray(cd.MsgRetryExit);
        temp.MsgRetryUserData = CloneByteArray(cd.MsgRetryUserData);

        temp.MsgRetryCount = cd.MsgRetryCount;
        temp.MsgRetryInterval = cd.MsgRetryInterval;
        temp.BatchInterval = cd.BatchInterval;
        temp.NonPersistentMsgSpeed = cd.NonPersistentMsgSpeed;
        temp.StrucLength = cd.StrucLength;
        temp.NetworkPriority = cd.NetworkPriority;
        temp.MCASecurityID = CloneByteArray(cd.MCASecurityID);
        temp.RemoteSecurityID = CloneByteArray(cd.RemoteSecurityID);
        temp.SSLClientAuth = cd.SSLClientAuth;
        temp.BatchHeartbeat = cd.BatchHeartbeat;
        temp.CLWLChannelRank = cd.CLWLChannelRank;
        temp.CLWLChannelPriority = cd.CLWLChannelPriority;
        temp.CLWLChannelWeight = cd.CLWLChannelWeight;
        temp.ChannelMonitoring = cd.ChannelMonitoring;

        temp.ChannelStatistics = cd.ChannelStatistics;
        temp.SharingConversations = cd.SharingConversations;
        temp.PropertyControl = cd.PropertyControl;
        temp.MaxInstances = cd.MaxInstances;
        temp.MaxInstancesPerClient = cd.MaxInstancesPerClient;
        temp.ClientChannelWeight = cd.ClientChannelWeight;
        temp.ConnectionAffinity = cd.ConnectionAffinity;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Clone(MQChannelDefinition cd)");
      }
      return temp;
    }

    /// <summary>
    /// Returns a new array holding the same bytes, or null for null input; an empty array yields a
    /// new empty array.
    /// </summary>
    private byte[] CloneByteArray(byte[] toClone)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Clone(MQChannelDefinition cd)");

      try
      {
        if (toClone != null)
        {
          byte[] cArray = new byte[toClone.Length];
          System.Buffer.BlockCopy(toClone, 0, cArray, 0, toClone.Length);
          return cArray;
        }
        else
        {
          return null;
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Clone(MQChannelDefinition cd)");

      }
    }

    /// <summary>
    /// Fixed at AutoAcknowledge; each session gets its own mode through CreateSession.
    /// </summary>
    public AcknowledgeMode AcknowledgeMode
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "AcknowledgeMode.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "AcknowledgeMode.get()");

        return AcknowledgeMode.AutoAcknowledge;
      }
    }

    /// <summary>
    /// Read from the current handle on every call, not cached; CMDLevel, SharingConversations,
    /// FAPLevel and Platform below work the same way.
    /// </summary>
    public string Uid
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Uid.get()");

        Hconn hconn = phconn.HConn;
        string hconnUid = hconn.Uid;

        if (tc.EntryEnabled) Tr.Exit(tc, "Uid.get()");

        return hconnUid;
      }
    }

    public int CMDLevel
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CMDLevel.get()");

        Hconn hconn = phconn.HConn;

        if (tc.EntryEnabled) Tr.Exit(tc, "CMDLevel.get()");

        return hconn.CmdLevel;
      }
    }

    public int SharingConversations
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SharingConversations.get()");

        Hconn hconn = phconn.HConn;

        if (tc.EntryEnabled) Tr.Exit(tc, "SharingConversations.get()");

        return hconn.SharingConversations;
      }
    }

    public int FAPLevel
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "FAPLevel.get()");

        Hconn hconn = phconn.HConn;

        if (tc.EntryEnabled) Tr.Exit(tc, "FAPLevel.get()");

        return hconn.FapLevel;
      }
    }

    /// <summary>
    /// Registration with the queue manager changes only when the listener goes from null to
    /// non-null or back. Replacing one listener with another just swaps the field, and setting null
    /// when none is set does nothing. The field is updated only after MQCB succeeds, so a failed
    /// register or deregister keeps the old listener and throws XMSException with the MQException
    /// linked.
    /// </summary>
    public ProviderExceptionListener ExceptionListener
    {
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.get()");
        ProviderExceptionListener el = value;
        try
        {
          if (exceptionListener != null && el != null)
          {
            //no change
            exceptionListener = el;
          }
          else if (exceptionListener != null || el != null)
          {
            if (el != null)
            {
              //Tell the queue manager we want notification - start
              MQCBD cbd = nmqiEnvironment.NewMQCBD();
              // Passing this connection as the consumer routes event callbacks to Consumer.
              cbd.mqConsumer = this;
              cbd.CallbackType = NmqiConstants.MQCBT_EVENT_HANDLER;
              cbd.Options = MQC.MQCBDO_REGISTER_CALL | MQC.MQCBDO_FAIL_IF_QUIESCING;

              // Async delivery is suspended before the MQCB call and resumed only after it
              // succeeds.
              SuspendAsyncService();

              // Create a Phobj Object.
              Phobj pHobj = nmqiEnvironment.NewPhobj();

              // Create the message descriptor and get message options.
              MQMessageDescriptor mqmd = nmqiEnvironment.NewMQMD();
              MQGetMessageOptions mqgmo = nmqiEnvironment.NewMQGMO();

              int cc, reason;

              nmqiMq.MQCB(phconn.HConn, NmqiConstants.MQOP_REGISTER, cbd, pHobj.HOBJ, mqmd, mqgmo, out cc, out reason);
              if (reason != MQC.MQRC_NONE || cc != MQC.MQCC_OK)
              {
                Hashtable data = new Hashtable();
                data.Add("messageid", "XMSWMQ2016");
                data.Add("connection", this);
                data.Add("reason", reason);
                data.Add("compcode", cc);
                data.Add("hconn", phconn.HConn);
                if (WmqReason.IsImpossibleReason(cc,reason))
                {
                  FFDCFilter.WriteFFST("WmqConnection_SetExceptionListener", "XN00100A", null, new Object[] { data});
                }

                MQException mqe = new MQException(cc, reason);

                // The MQ codes travel as the linked exception; the XMSException itself carries
                // only the registration-failed message.
                XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.REGISTER_EXCEPTION_LISTENER_FAILED, null, null, null);
                xmse.LinkedException = mqe;

                throw xmse;
              }

              ResumeAsyncService();
            }
            else
            {
              // There is no exception listener so cancel all notifications - stop

              SuspendAsyncService();
              // Deregistration sets only the callback type; the other arguments are fresh
              // defaults.
              MQCBD cbd = nmqiEnvironment.NewMQCBD();
              cbd.CallbackType = NmqiConstants.MQCBT_EVENT_HANDLER;

              MQMessageDescriptor mqmd = new MQMessageDescriptor();
              
              MQGetMessageOptions mqgmo = new MQGetMessageOptions();
              Phobj pHobj = nmqiEnvironment.NewPhobj();
              int cc, reason;

              nmqiMq.MQCB(phconn.HConn, NmqiConstants.MQOP_DEREGISTER, cbd, pHobj.HOBJ, mqmd, mqgmo, out cc, out reason);

              if (reason != MQC.MQRC_NONE || cc != MQC.MQCC_OK)
              {
                Hashtable data = new Hashtable();
                data.Add("messageid", "XMSWMQ2017");
                data.Add("connection", this);
                data.Add("reason", reason);
                data.Add("compcode", cc);
                data.Add("hconn", phconn.HConn);
                if (WmqReason.IsImpossibleReason(cc,reason))
                {
                  FFDCFilter.WriteFFST("WmqConnection_SetExceptionListener", "XN00100B", null, new Object[] { data });
                }

                // When the environment holds a last exception, it is linked as the cause, so the
                // listener can see the lower-level error.
                MQException mqe = null;
                if (nmqiEnvironment.LastException != null)
                {
                  mqe = new MQException(cc, reason, nmqiEnvironment.LastException);
                }
                else
                { 
                  mqe = new MQException(cc, reason);
                }

                XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.DEREGISTER_EXCEPTION_LISTENER_FAILED, null, null, null);
                xmse.LinkedException = mqe;

                throw xmse;
              }

              ResumeAsyncService();
            }
            exceptionListener = el;
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.get()");
        }
      }
    }

    public string ConnectionId
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionId.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionId.get()");

        return connectionId;
      }
    }
    /// <summary>
    /// Raw bytes behind ConnectionId, returned as the same array instance rather than a copy.
    /// </summary>
    public byte[] ConnectionIdBytes
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionIdAsBytes.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionIdAsBytes.get()");

        return connectionIdBytes;
      }
    }

    /// <summary>
    /// Returns the same environment as the NmqiEnvironment property below; GetNmqiMq and NmqiMQ
    /// likewise return one shared field.
    /// </summary>
    public NmqiEnvironment GetNmqiEnvironment
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "GetNmqiEnvironment.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "GetNmqiEnvironment.get()");

        return nmqiEnvironment;
      }
    }

    public NmqiMQ GetNmqiMq
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "GetNmqiMq.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "GetNmqiMq.get()");

        return nmqiMq;
      }
    }

    public int Platform
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Platform.get()");

        Hconn hconn = phconn.HConn;
        int platform = hconn.Platform;

        if (tc.EntryEnabled) Tr.Exit(tc, "Platform.get()");

        return platform;
      }
    }

    /// <summary>
    /// Built on first request from the XMSC_WMQ_PROVIDER_VERSION property and reused afterwards, so
    /// later changes to that property are not reflected.
    /// </summary>
    public ProviderMetaData MetaData
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "MetaData.get()");

        if (metaData == null)
        {
          string productIdentifier =
            GetStringProperty(WmqConstants.XMSC_WMQ_PROVIDER_VERSION);

          metaData = new WmqMetaData(productIdentifier);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "MetaData.get()");

        return metaData;
      }
    }

    /// <summary>
    /// Counter held by the helper; IncrementCloseCounter and DecrementCloseCounter change it.
    /// </summary>
    public int CloseCounter
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CloseCounter.get()");

        int count = helper.CloseCounter;

        if (tc.EntryEnabled) Tr.Exit(tc, "CloseCounter.get()");

        return count;
      }
    }

    /// <summary>
    /// Returns the address recorded by the most recent GetConnectOptions call.
    /// </summary>
    public IntPtr SSLConfigPtr
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SSLConfigPtr.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "SSLConfigPtr.get()");

        return sslConfigPtr;
      }
    }

    /// <summary>
    /// Returns the helper's lock object rather than one owned here, so every holder locks the same
    /// instance.
    /// </summary>
    public object HconnLock
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "HconnLock.get()");

        object locker = helper.HconnLock;

        if (tc.EntryEnabled) Tr.Exit(tc, "HconnLock.get()");

        return locker;
      }
    }

    /// <summary>
    /// Opens the configured model queue for output so the queue manager creates a dynamic queue
    /// named from tempQPrefix. On success phobj holds the open handle and the generated name is
    /// read back from the object descriptor. An empty or null model, queue manager or prefix
    /// property leaves that descriptor field at its default.
    /// </summary>
    private String AccessTemporaryQueue(Phobj phobj)
    {
      if (tc.EntryEnabled) Tr.Entry( tc,"AccessTemporaryQueue(Phobj)");

      if (tempQPrefix == null)
      {
        tempQPrefix = GetStringProperty(WmqConstants.XMSC_WMQ_TEMP_Q_PREFIX);
      }

      if (temporaryModelQ == null)
      {
        temporaryModelQ = GetStringProperty(WmqConstants.XMSC_WMQ_TEMPORARY_MODEL);
      }

      String tempQname = null;

      MQObjectDescriptor openOd = nmqiEnvironment.NewMQOD();

      // Output only. Fail-if-quiescing is added when the failIfQuiesce property equals WMQ_FIQ_YES
      // and cleared for any other value.
      int openOptions = MQC.MQOO_OUTPUT;

      if ((temporaryModelQ != null) && (temporaryModelQ.Length > 0))
      {
        openOd.ObjectName = temporaryModelQ;
      }

      String qMgrName = GetStringProperty(WmqConstants.XMSC_WMQ_RESOLVED_QUEUE_MANAGER);

      if ((qMgrName != null) && (qMgrName.Length > 0))
      {
        openOd.ObjectQMgrName = qMgrName;
      }

      if ((tempQPrefix != null) && (tempQPrefix.Length > 0))
      {
        openOd.DynamicQName = tempQPrefix;
      }

      int failIfQuiesce = GetIntProperty("failIfQuiesce");
      if (failIfQuiesce == XMSC.WMQ_FIQ_YES)
      {
        openOptions |= MQC.MQOO_FAIL_IF_QUIESCING;
      }
      else
      {
        openOptions &= ~MQC.MQOO_FAIL_IF_QUIESCING;
      }

      if (tc.DebugEnabled)
      {
        Tr.Info(tc, "AccessTemporaryQueue(PHobj) - ",
          "queue = " + openOd.ObjectName + "\nqueue manager = "
          + openOd.ObjectQMgrName + "\ndynamic queue name = "
          + openOd.DynamicQName + "\nalternate user id = "
          + openOd.AlternateUserId + "\noptions = "
          + openOptions);
      }

      int cc;
      int reason;
      nmqiMq.MQOPEN(phconn.HConn, ref openOd, openOptions, phobj, out cc, out reason);
      // Counted as failed only when the completion code is not OK and the reason is also not NONE.
      if ((cc != MQC.MQCC_OK) && (reason != MQC.MQRC_NONE))
      {
        if (WmqReason.IsImpossibleReason(cc, reason))
        {
          Hashtable data = new Hashtable();
          data.Add("pHConn", phconn);
          data.Add("MQOD", openOd);
          data.Add("openOptions", openOptions);
          data.Add("reason", reason);
          data.Add("compcode", cc);
          data.Add("hconn", phconn.HConn);
          FFDCFilter.WriteFFST("WmqConnection_AccessTemporaryQueue", "XN001003", null, new Object[] { data});
        }
        MQException mqe = null;
        if (nmqiEnvironment.LastException != null)
        {
          mqe = new MQException(cc, reason, nmqiEnvironment.LastException);
        }
        else
        {
          mqe = new MQException(cc, reason);
        }

        // A broken connection is first reported to the exception listener, flagged as broken, and
        // the open failure is still thrown to the caller afterwards.
        if (WmqReason.IsConnectionBroken(reason))
        {
          XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.EXCEPTION_LISTENER, null, null, null);
          xmse.LinkedException = mqe;
          DriveExceptionListener(xmse, true);
        }

        XMSException xmse2 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.MQ_Q_OPEN_FAILED, new object[] { temporaryModelQ }, null, null);
        xmse2.LinkedException = mqe;
        if (tc.DebugEnabled) Tr.Exception(tc, xmse2);
        throw xmse2;
      }
      else
      {
        // The queue manager returns the created queue's name in ObjectName; trimming drops
        // trailing blanks.
        tempQname = openOd.ObjectName.Trim();
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "AccessTemporaryQueue(Phobj)");
      return tempQname;
    }

    /// <summary>
    /// Same path as IDisposable.Dispose: disconnects, and throws XMSException if the disconnect
    /// reports a reason.
    /// </summary>
    public void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

      Dispose(true);
      if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
    }

    /// <summary>
    /// Each session receives this connection plus its own properties and acknowledge mode.
    /// </summary>
    public ProviderSession CreateSession(XmsPropertyContext properties, AcknowledgeMode ackMode)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateSession(XmsPropertyContext)");

      ThrowIfClosed();

      WmqSession session = new WmqSession(this, ackMode, properties);

      if (tc.EntryEnabled) Tr.Exit(tc, "CreateSession(XmsPropertyContext)");

      return session;
    }

    /// <summary>
    /// A queue is created on the queue manager now, and its handle is tracked for later deletion. A
    /// topic is only named locally. Any other destType returns null.
    /// </summary>
    public WmqDestination CreateTemporaryDestination(int destType,
                                                     XmsPropertyContext propContext)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryDestination(int,XmsPropertyContext)");

      WmqDestination temporaryDest = null;
      if (destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE)
      {
        Phobj pHobj = nmqiEnvironment.NewPhobj();
        String tempQName = AccessTemporaryQueue(pHobj);

        temporaryDest = new
          WmqTemporaryQueue(tempQName, this, propContext);

        // record the temporary queue handle so as to
        // make sure it is closed when this connection
        // closes
        temporaryQueues.Add(temporaryDest, pHobj);
      }
      else if (destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC)
      {
        bool bNoPrefix = true;
        String sTempPrefix =
          GetStringProperty(WmqConstants.XMSC_WMQ_TEMP_TOPIC_PREFIX);
        if (sTempPrefix == null || sTempPrefix.Equals(""))
        {
          bNoPrefix = false;
          if (sTempPrefix == null)
          {
            sTempPrefix = "";
          }
        }

        // The name is TEMP/, then the prefix and a slash when a prefix is set, then this object's
        // hash code, then the counter. Example: prefix APP, hash code 4711 and counter 3 give
        // TEMP/APP/47113; with no prefix the result is TEMP/47113.
        StringBuilder sbTemp = new StringBuilder("TEMP/");
        sbTemp.Append(sTempPrefix);
        if (bNoPrefix)
        {
          sbTemp.Append('/');
        }
        sbTemp.Append(GetHashCode());
        sbTemp.Append(temporaryDestinationNumber++);

        temporaryDest = new
          WmqTemporaryTopic(sbTemp.ToString(), this, propContext);
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryDestination(int,XmsPropertyContext)");

      return temporaryDest;
    }

    /// <summary>
    /// Only queues recorded by CreateTemporaryDestination are closed; any other destination,
    /// including every temporary topic, is traced and ignored. MQCO_DELETE_PURGE closes the handle
    /// and deletes the dynamic queue together with any messages on it.
    /// </summary>
    public void DeleteTemporaryDestination(WmqDestination dest)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DeleteTemporaryDestination(WmqDestination)");

      Phobj pHobj = (Phobj)temporaryQueues[dest];
      if (pHobj == null)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "DeleteTemporaryDestination(WmqDestination dest),Failed to find temporary queue in Hashtable", dest);
        if (tc.EntryEnabled) Tr.Exit(tc, "DeleteTemporaryDestination(WmqDestination)", dest);
        return;
      }

      int closeOptions = MQC.MQCO_DELETE_PURGE;
      int cc;
      int reason;

      nmqiMq.MQCLOSE(phconn.HConn, pHobj,
                           closeOptions,
                           out cc,
                           out reason);

      if ((reason != MQC.MQRC_NONE) || (cc != MQC.MQCC_OK))
      {
        Hashtable data = new Hashtable();
        data.Add("pHConn", phconn);
        data.Add("pHobj", pHobj);
        data.Add("closeOptions", closeOptions);
        data.Add("reason", reason);
        data.Add("compcode", cc);
        if (WmqReason.IsImpossibleReason(cc,reason))
        {
          FFDCFilter.WriteFFST("WmqConnection_DeleteTemporaryDestination", "XN001008", null, new Object[] { data});
        }
        MQException mqe = null;
        if (nmqiEnvironment.LastException != null)
        {
          mqe = new MQException(cc, reason, NmqiEnvironment.LastException);
        }
        else
        {
          mqe = new MQException(cc, reason);
        }

        // As in AccessTemporaryQueue, a broken connection is reported to the listener before the
        // close failure is thrown.
        if (WmqReason.IsConnectionBroken(reason))
        {
          XMSException xmse1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.EXCEPTION_LISTENER, null, null, null);
          xmse1.LinkedException = mqe;
          DriveExceptionListener(xmse1, true);
        }

        XMSException xmse2 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.MQ_Q_CLOSE_FAILED, new object[] { dest.Name }, null, null);
        xmse2.LinkedException = mqe;
        if (tc.DebugEnabled) Tr.Exception(tc, xmse2);
        throw xmse2;
      }

      // Removed only after a successful close, so after a failed close the handle stays recorded.
      temporaryQueues.Remove(dest);
      if (tc.EntryEnabled) Tr.Exit(tc, "DeleteTemporaryDestination(WmqDestination)");
    }

    /// <summary>
    /// Calls the listener on the calling thread, and anything it throws reaches the caller; with no
    /// listener, the exception is traced and dropped.
    /// </summary>
    public void DriveExceptionListener(XMSException e, bool isConnectionBroken)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DriveExceptionListener(XMSException,bool)");
      if (exceptionListener != null)
      {
        exceptionListener.OnException(e, isConnectionBroken);
      }
      else
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "DriveExceptionListener(XMSException, Boolean) - No listener, Exception ignored", e);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "DriveExceptionListener(XMSException,bool)");
    }

    /// <summary>
    /// Live read of the handle; the Hconn property below returns the same value.
    /// </summary>
    public Hconn GetHconn()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetHconn()");

      Hconn hconn = phconn.HConn;

      if (tc.EntryEnabled) Tr.Exit(tc, "GetHconn()");

      return hconn;
    }

    public WmqConnection GetConnection()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetConnection.get()");

      if (tc.EntryEnabled) Tr.Exit(tc, "GetConnection.get()");

      return this;
    }

    /// <summary>
    /// Fixed in the constructor and never changed afterwards.
    /// </summary>
    public bool GetPersistenceFromMD()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetPersistenceFromMD()");

      if (tc.EntryEnabled) Tr.Exit(tc, "GetPersistenceFromMD()");

      return this.persistenceFromMD;
    }

    /// <summary>
    /// The first call records the configured name as originalQmgrName and returns it. Later calls
    /// return that original only when it was empty or the resolve-local marker and a channel
    /// definition has been captured; otherwise they return queueManagerName, which may by then be
    /// the resolved name. Example: "" resolved to QM1 returns "", so a session connect keeps the
    /// cloned definition's queue manager name.
    /// </summary>
    public String GetQueueManagerName()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueManagerName()");

      string qmgr = null;
      if (queueManagerName == null)
      {
        queueManagerName = GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
      }
      if (originalQmgrName == null)
      {
        originalQmgrName = queueManagerName;
        qmgr = queueManagerName;
      }
      else if (originalQmgrName == "" || originalQmgrName == XMSC.WMQ_RESOLVE_LOCAL_Q_MGR || originalQmgrName == null)
      {
        if (connectionCd == null)
        {
          qmgr = queueManagerName;
        }
        else
        {
          qmgr = originalQmgrName;
        }
      }
      else
      {
        qmgr = queueManagerName;
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueManagerName(), returning queue manager name " +qmgr);

      return qmgr;
    }

    /// <summary>
    /// Built once and cached, so later calls return the same object even if properties change. It
    /// carries the user id and password, the sharing-conversations value, the CCDT URL, the CCSID
    /// and, for client modes, the product identifier.
    /// </summary>
    public NmqiConnectOptions GetNmqiConnectOptions()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetNmqiConnectOptions()");

      if (nmqiConnectOptions == null)
      {
        nmqiConnectOptions = (NmqiConnectOptions)nmqiEnvironment.NewNmqiConnectOptions();

        string userId = GetStringProperty(WmqConstants.XMSC_USERID);
        nmqiConnectOptions.UserIdentifier = userId;

        string password = GetStringProperty(WmqConstants.XMSC_PASSWORD);
        nmqiConnectOptions.Password = password;

        nmqiConnectOptions.SharingConversations = 999999999;

        string ccdtUrl = GetStringProperty(WmqConstants.XMSC_WMQ_CCDTURL);

        // The Nmqi layer doesn't like null on .net (it will try
        // to set fields to null which are immutable
        if (ccdtUrl != null && ccdtUrl.Equals(String.Empty))
        {
          ccdtUrl=null;
        }
        nmqiConnectOptions.CCDTUrl = ccdtUrl;


        // Check for certificate store info from either a full 
        // collection object or an ordered 
        // String that can be split into a stores collection

        ICollection certStores = (ICollection)GetObjectProperty(WmqConstants.XMSC_WMQ_SSL_CERT_STORES_COL);

        if (null == certStores)
        {
          string certStoresString =
              GetStringProperty(
                  WmqConstants.XMSC_WMQ_SSL_CERT_STORES_STR);
          if (null != certStoresString && !certStoresString.Trim().Equals(""))
          {
            try
            {
              certStores = null;

            }
            catch (Exception ce)
            {
              if (tc.DebugEnabled) Tr.Exception(tc, ce);
              XMSException xmse = (XMSException)XMSErrUtils.NewException(
                 typeof(XMSException),
                  "INVALID_VALUE_CWSMQ0003",
                  new object[] { WmqConstants.XMSC_WMQ_SSL_CERT_STORES_STR, certStoresString},
                  null, null);
              throw xmse;


            }
          }
        }

        // Passed through unchanged from XMSC_WMQ_QMGR_CCSID.
        int ccsid = GetIntProperty(WmqConstants.XMSC_WMQ_QMGR_CCSID);
        nmqiConnectOptions.QueueManagerCCSID = ccsid;

        String productID = GetProductIdentifier();

        // Set only when GetProductIdentifier returned a value, that is in client and
        // unmanaged-client modes.
        if(productID != null)
        {
          nmqiConnectOptions.ExternalProductIdentifier = productID;
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "GetNmqiConnectOptions()");

      return nmqiConnectOptions;
    }

    /// <summary>
    /// Builds fresh connect options on every call; the only state it changes is sslConfigPtr, which
    /// is overwritten with the new block's address. fromSession matters only when no explicit
    /// channel definition is built. true reuses the definition captured at construction with
    /// MQCNO_USE_CD_SELECTION; false passes an empty definition with MQCNO_CD_FOR_OUTPUT_ONLY.
    /// </summary>
    public MQConnectOptions GetConnectOptions(bool fromSession)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetConnectOptions()");

      MQConnectOptions connOptions = nmqiEnvironment.NewMQCNO();
      MQSSLConfigOptions sslOptions = nmqiEnvironment.NewMQSCO();
      MQChannelDefinition channelDef = null;

      bool ibmJsseFips = GetBooleanProperty(WmqConstants.XMSC_WMQ_SSL_FIPS_REQUIRED);
      sslOptions.FipsRequired = ibmJsseFips ? NmqiConstants.TRUE : NmqiConstants.FALSE;

      string tmpHw = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CRYPTO_HW);
      if (null != tmpHw) { sslOptions.CryptoHardware = tmpHw; }

      string tmpKr = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_KEY_REPOSITORY);
      if (null != tmpKr) { sslOptions.KeyRepository = tmpKr; }

      sslOptions.KeyResetCount = GetIntProperty(WmqConstants.XMSC_WMQ_SSL_KEY_RESETCOUNT);

      //Need to keep the sslConfigPtr here so we can tidy up upon exception

      int sslSize = Marshal.SizeOf(sslOptions.StructMQSCO);
      // The managed MQSCO structure is copied into unmanaged memory sized by Marshal.SizeOf, and
      // its address is placed in the connect options.
      connOptions.SSLConfigPtr = Marshal.AllocCoTaskMem(sslSize);
      Marshal.StructureToPtr(sslOptions.StructMQSCO, connOptions.SSLConfigPtr, true);
      //Need to grab this here so we can statically dealloc in case of problems.
      sslConfigPtr = connOptions.SSLConfigPtr;

      int availableConversions = 0;

      // A value of 0 adds MQCNO_NO_CONV_SHARING; 1, or any other value, adds nothing here.
      switch (GetIntProperty(WmqConstants.XMSC_WMQ_SHARE_CONV_ALLOWED))
      {
        case 0:
          availableConversions |= MQC.MQCNO_NO_CONV_SHARING;
          break;
        case 1:
          break;
      }

      // The mask strips every conversation-sharing and handle-sharing bit from the user's connect
      // options. If nothing is left, MQCNO_HANDLE_SHARE_BLOCK is used. Example: a user value of
      // MQCNO_HANDLE_SHARE_NO_BLOCK alone masks to MQCNO_NONE and so becomes
      // MQCNO_HANDLE_SHARE_BLOCK, while any remaining unrelated bit suppresses that default.
      int connectOptionsMask =
        ~(MQC.MQCNO_ALL_CONVS_SHARE | MQC.MQCNO_NO_CONV_SHARING |
          MQC.MQCNO_HANDLE_SHARE_NONE | MQC.MQCNO_HANDLE_SHARE_BLOCK |
          MQC.MQCNO_HANDLE_SHARE_NO_BLOCK);

      int connectOptions = GetIntProperty(WmqConstants.XMSC_WMQ_CONNECT_OPTIONS) &
         connectOptionsMask;
      if (connectOptions == MQC.MQCNO_NONE)
      {
        connectOptions |= MQC.MQCNO_HANDLE_SHARE_BLOCK;
      }

      availableConversions |= connectOptions;

      connOptions.Options = availableConversions;

      int cm = GetIntProperty(WmqConstants.XMSC_WMQ_CONNECTION_MODE);

      bool nonDefaults = false;

      if (cm != WmqConstants.WMQ_CM_BINDINGS)
      {
        string tmpHn = GetStringProperty(WmqConstants.XMSC_WMQ_HOST_NAME);
        string tmpCh = GetStringProperty(WmqConstants.XMSC_WMQ_CHANNEL);
        int tmpPr = GetIntProperty(WmqConstants.XMSC_WMQ_PORT);


        // Outside bindings mode, a host, channel or port that differs from these values, including
        // a null host or channel, means an explicit channel definition is built below.
        if (tmpHn != "localhost" ||
            tmpCh != "SYSTEM.DEF.SVRCONN" ||
            tmpPr != 1414)
        {
          nonDefaults = true;
        }
      }

      string ccdtUrl = GetStringProperty(WmqConstants.XMSC_WMQ_CCDTURL);

      // The Nmqi layer doesn't like null on .net (it will try
      // to set fields to null which are immutable
      if (ccdtUrl != null && ccdtUrl.Length == 0)
      {
        ccdtUrl=null;
      }

      // With default values and no CCDT URL, client modes look for MQSERVER and then MQCHLLIB in
      // the client configuration. If neither is set, an explicit definition is built from the
      // default host, channel and port. Bindings mode never builds one.
      if (ccdtUrl == null && cm != WmqConstants.WMQ_CM_BINDINGS && !nonDefaults)
      {
        ccdtUrl = nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQSERVER);
        if (ccdtUrl == null)
        {
          ccdtUrl = nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQCHLLIB);
          if (ccdtUrl == null)
          {
            nonDefaults = true;
          }
        }
      }


      if (nonDefaults)
      {
        // JMS 1.1 spec section 3.21.1 says client may not change the connection spec
        // if using a pooled or shared connection factory.

        ccdtUrl = null;

        // Build a client channel definition
        channelDef = nmqiEnvironment.NewMQCD();

        // ASCII-encoded into the fixed field: shorter names are NUL-padded and longer ones are cut
        // to the field length. The user id and password below are handled the same way.
        string tempAsString = GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
        if (tempAsString != null && tempAsString != "")
        {
          Encoding.ASCII.GetBytes(tempAsString.PadRight(channelDef.QMgrName.Length, '\0'),
                                           0,
                                           channelDef.QMgrName.Length,
                                           channelDef.QMgrName,
                                           0);
        }

        // Process local address
        String strLocalAddress = GetStringProperty(WmqConstants.XMSC_WMQ_LOCAL_ADDRESS);
        // A local address is only accepted by version 7 of the channel definition, so the version
        // is raised only when an address is given.
        if ((strLocalAddress != null) && (!(strLocalAddress.Equals("")))) {
          channelDef.LocalAddress = strLocalAddress;
          channelDef.Version = NmqiConstants.MQCD_VERSION_7;
        }

        // USERID and PASSWORD
        string userId = GetStringProperty(WmqConstants.XMSC_USERID);
        string password = GetStringProperty(WmqConstants.XMSC_PASSWORD);

        if (userId != null && userId != "")
        {
          Encoding.ASCII.GetBytes(userId.PadRight(channelDef.RemoteUserIdentifier.Length, '\0'),
                                            0,
                                            channelDef.RemoteUserIdentifier.Length,
                                            channelDef.RemoteUserIdentifier,
                                            0);
        }
        if (password != null && password != "")
        {
          Encoding.ASCII.GetBytes(password.PadRight(channelDef.RemotePassword.Length, '\0'),
                                            0,
                                            channelDef.RemotePassword.Length,
                                            channelDef.RemotePassword,
                                            0);
        }

        // The connection name takes the form host(port); for example host mqhost and port 1415
        // give mqhost(1415). The port is read here as a string.
        StringBuilder temp = new StringBuilder();
        temp.Append(GetStringProperty(WmqConstants.XMSC_WMQ_HOST_NAME));
        temp.Append('(');
        temp.Append(GetStringProperty(WmqConstants.XMSC_WMQ_PORT));
        temp.Append(')');

        channelDef.ConnectionName = temp.ToString();
        channelDef.ChannelName = GetStringProperty(WmqConstants.XMSC_WMQ_CHANNEL);
        channelDef.MaxMessageLength = NmqiConstants.MQ_MAX_MESSAGE_LENGTH;
        channelDef.SharingConversations = 999999999;

        SetExits(channelDef);

        // A cipher spec is used whenever one is set. A non-empty cipher suite with no spec throws
        // CONNECT_FAILED, whose message names the queue manager, the mode text from
        // connectionModeMapppings and the host; an empty suite counts as unset.
        string cipherSpec = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CIPHER_SPEC);
        string cipherSuite = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_CIPHER_SUITE);
        if (cipherSuite != null && cipherSuite.Length == 0)
        {
          cipherSuite = null;
        }

        if (cipherSpec == null)
        {
          if (cipherSuite != null)
          {
            if (cipherSpec != null)
            {
              channelDef.SSLCipherSpec = cipherSpec;
            }
            else
            {
              XMSException xmse = (XMSException)XMSErrUtils.NewException(
                typeof(XMSException),
                XMSWMQ_Messages.CONNECT_FAILED,
                new object[] {    queueManagerName,
                                     connectionModeMapppings[GetIntProperty(WmqConstants.XMSC_WMQ_CONNECTION_MODE)],
                                     GetStringProperty(WmqConstants.XMSC_WMQ_HOST_NAME)},
                null, null);
              if (tc.DebugEnabled) Tr.Exception(tc, xmse);
              throw xmse;
            }
          }
        }
        else
        {
          channelDef.SSLCipherSpec = cipherSpec;
        }

        string peerName = GetStringProperty(WmqConstants.XMSC_WMQ_SSL_PEER_NAME);
        if (peerName != null)
        {
          channelDef.SSLPeerName = peerName;
        }

        connOptions.ClientConn = channelDef;

        // The connection tag bytes pass through as given, including null.
        byte[] tag = GetBytesProperty(WmqConstants.XMSC_WMQ_CONNECTION_TAG);
        connOptions.ConnTag = tag;

        //For authenticated connections we can set a security parameter
        if (userId != null && userId.Trim().Length > 0)
        {

          // The user id and password are trimmed, and a missing password becomes the empty string.
          MQConnectionSecurityParameters securityParms =
            nmqiEnvironment.NewMQCSP();
          securityParms.UserId = userId.Trim();
          if (password == null)
          {
            password = string.Empty;
          }
          else
          {
            password = password.Trim();
          }

          securityParms.Password= password;
          securityParms.AuthenticationType = NmqiConstants.MQCSP_AUTH_USER_ID_AND_PWD;
          connOptions.SecurityParms = securityParms;
        }
        else
        {
          // Without a non-blank user id, no security parameters are sent.
          connOptions.SecurityParms = null;
        }
      }

      if (!nonDefaults)
      {
        if (fromSession)
        {
          MQChannelDefinition cd = new MQChannelDefinition();
          // A blank definition is used when nothing was captured at construction.
          if (connectionCd != null)
          {
            cd = Clone(connectionCd);
          }
          String qMgr = GetQueueManagerName();
          if ((qMgr != null) && (qMgr != ""))
          {
            // A 48-byte buffer, ASCII-encoded and NUL-padded; longer names are cut to 48
            // characters. It is replaced only when GetQueueManagerName returns a non-empty name.
            Byte[] qmgrArray = new Byte[48];
            Encoding.ASCII.GetBytes(qMgr.PadRight(qmgrArray.Length, '\0'), 0, qmgrArray.Length, qmgrArray, 0);
            cd.QMgrName = qmgrArray;
          }

          connOptions.ClientConn = cd;
          connOptions.Options |= MQC.MQCNO_USE_CD_SELECTION;
        }
        else
        {
          MQChannelDefinition cd = new MQChannelDefinition();
          connOptions.ClientConn = cd;
          // The empty definition is attached to the connect options, and the constructor's finally
          // block clones it into connectionCd after the connect.
          connOptions.Options |= MQC.MQCNO_CD_FOR_OUTPUT_ONLY;
        }
      }

      // Set to version 5 on every path, whatever fields were filled above.
      connOptions.Version = NmqiConstants.MQCNO_VERSION_5;

      if (tc.EntryEnabled) Tr.Exit(tc, "GetConnectOptions()");

      return connOptions;
    }

    private String MakeFixedLengthStrings(String input, int length)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "MakeFixedLengthStrings(String,int)");

      string output = input;

      if (tc.EntryEnabled) Tr.Exit(tc, "MakeFixedLengthStrings(String,int)");

      return output;
    }

    /// <summary>
    /// Paired with AddAsyncConsumer; both only forward to the helper.
    /// </summary>
    public void RemoveAsyncConsumer()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncConsumer()");

      helper.RemoveAsyncConsumer();

      if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncConsumer()");
    }

    /// <summary>
    /// Forwards to the helper; the ExceptionListener setter relies on this pairing with
    /// SuspendAsyncService around its MQCB calls.
    /// </summary>
    public void ResumeAsyncService()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncService()");

      helper.ResumeAsyncService();

      if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncService()");
    }

    /// <summary>
    /// Callback entry registered by the ExceptionListener setter. Message call types only write
    /// FFST records. An event call becomes an XMSException carrying the completion and reason codes
    /// and goes to the exception listener, flagged as broken when WmqReason classes the reason as a
    /// broken connection. Other call types are ignored.
    /// </summary>
    public void Consumer(Phconn hconn, MQMessageDescriptor mqmd, MQGetMessageOptions mqgmo, Byte[] pBuffer, MQCBC mqcbc)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, Byte[], MQCBC)");

      //Message call types should never arrive here
      try
      {
        int type = mqcbc.CallType;
        if (type == NmqiConstants.MQCBCT_MSG_REMOVED)
        {
          FFDCFilter.WriteFFST("WmqConnection_Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)" ,"XN001004",this,new object[]{type});
        }
        else if (type == NmqiConstants.MQCBCT_MSG_NOT_REMOVED)
        {
          
          FFDCFilter.WriteFFST("WmqConnection_Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)","XN001005",this,new object[]{type});
        }
        else if (type == NmqiConstants.MQCBCT_EVENT_CALL)
        {
          // Other call type for event.
          int rc = mqcbc.Reason;
          int cc = mqcbc.CompCode;
          
          //Notify associated Connection with error rc and cc otherwise.
          
          Hashtable data = new Hashtable();
          data.Add("Connection", this);
          data.Add("Reason", rc);
          data.Add("Compcode", cc);
          data.Add("Hconn", hconn);
          if (WmqReason.IsImpossibleReason(cc,rc))
          {
            FFDCFilter.WriteFFST("WMQConnection_Consumer()", "XN001006", this,new Object[]{data});
          }
          
          MQException mqe = null;
          if (nmqiEnvironment.LastException != null)
          {
            mqe = new MQException(cc, rc, NmqiEnvironment.LastException);
          }
          else
          {
            mqe = new MQException(cc, rc);
          }
          
          XMSException se = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.MQASYNC_EVENT, new object[] { cc, rc } , null, null);
          se.LinkedException = mqe;
          
          // An XMSException thrown by the listener is written to an FFST together with the
          // original exception and is not rethrown, so it never propagates back into the
          // callback's caller.
          try
          {
            DriveExceptionListener(se, WmqReason.IsConnectionBroken(rc));
          }
          catch (XMSException jmse)
          {
            if (tc.DebugEnabled) Tr.Exception(tc, jmse);
            data = new Hashtable();
            data.Add("Exception1", se);
            data.Add("Exception2", jmse);
            FFDCFilter.WriteFFST("WmqConnection_Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)","XN001007",this,new Object[]{data});
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, Byte[], MQCBC)");

      }
    }

    /// <summary>
    /// Start and Stop only forward to the helper; this class keeps no started flag of its own.
    /// </summary>
    public void Start()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Start()");

      helper.Start();

      if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
    }

    public void Stop()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

      helper.Stop();

      if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
    }

    public void SuspendAsyncService()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SuspendAsyncService()");

      helper.SuspendAsyncService();

      if (tc.EntryEnabled) Tr.Exit(tc, "SuspendAsyncService()");
    }

    public void ThrowIfClosed()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ThrowIfClosed()");

      if (tc.EntryEnabled) Tr.Exit(tc, "ThrowIfClosed()");
    }

    public void ValidateProperty(String name, Object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");

      bool valid = true;

      if (!valid)
      {
        ThrowValidationException(name, value, null);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
    }

    public override String ToString()
    {
      StringBuilder buff = new StringBuilder();
      buff.Append("Instance = " + base.ToString());
      buff.Append("connectionId = " + connectionId);
      buff.Append("connectOptions = " + connectOptions);
      buff.Append("exceptionListener = " + exceptionListener);
      buff.Append("helper = " + helper);
      buff.Append("queueManagerName = " + queueManagerName);
      buff.Append("temporaryDestinationNumber = " + temporaryDestinationNumber);
      buff.Append("temporaryModelQ = " + temporaryModelQ);
      buff.Append("tempQPrefix = " + tempQPrefix);
      return buff.ToString();
    }

    /// <summary>
    /// Returns the unmanaged-client prefix or the client prefix joined to
    /// XMSClasses.GetVersionInfo(), and null for every other connection mode, which leaves the Nmqi
    /// option unset.
    /// </summary>
    private string GetProductIdentifier()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetProductIdentifier()");

      string thisID = null;

	    int cm = GetIntProperty(WmqConstants.XMSC_WMQ_CONNECTION_MODE);
      if (cm == WmqConstants.WMQ_CM_CLIENT_UNMANAGED)
      {
        thisID = "MQXU" + XMSClasses.GetVersionInfo();
      }
      else if(cm == WmqConstants.WMQ_CM_CLIENT)
      {
        thisID = IBM_WMQ_XMS_PRODID_FOR_V6LEG + XMSClasses.GetVersionInfo();
      }

	    if (tc.EntryEnabled) Tr.Exit(tc, "GetProductIdentifier()");

	    return thisID;
    }

    public void AddAsyncConsumer()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddAsyncConsumer()");

      helper.AddAsyncConsumer();

      if (tc.EntryEnabled) Tr.Exit(tc, "AddAsyncConsumer()");
    }

    public void AddQueueToCache(Phobj phobj, string qmgrName, string queueName, string selector, int options)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddQueueToCache(Phobj, string, string, string, int)");

      if (tc.EntryEnabled) Tr.Exit(tc, "AddQueueToCache(Phobj, string, string, string, int)");
    }

    public Phobj GetQueueFromCache(string qmgrName, string queueName, string selector, int options)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueFromCache(string, string , string , int)");

      if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueFromCache(string, string , string , int)");
      return null;
    }

    public bool RemoveQueueFromCache(Phobj phobj)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveQueueFromCache(Phobj phobj)");

      if (tc.EntryEnabled) Tr.Exit(tc, "RemoveQueueFromCache(Phobj phobj)");

      return true;
    }

    /// <summary>
    /// Answer comes from the helper's async state.
    /// </summary>
    public bool IsAsyncRunning()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "IsAsyncRunning()");

      bool isRunning =  helper.IsAsyncRunning();

      if (tc.EntryEnabled) Tr.Exit(tc, "IsAsyncRunning()");

      return isRunning;
    }

    public bool IsSubscriptionInUse(string subscriptionName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "IsSubscriptionInUse(string)");
      if (tc.EntryEnabled) Tr.Exit(tc, "IsSubscriptionInUse(string)");
      return false;
    }

    public void RemoveSubscription(string subscriptionName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveSubscription(string)");

      if (tc.EntryEnabled) Tr.Exit(tc, "RemoveSubscription(string)");
    }

    public void OperationPerformed(Operation operation, bool syncpoint)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "OperationPerformed(Operation, bool )");

      if (tc.EntryEnabled) Tr.Exit(tc, "OperationPerformed(Operation, bool )");
    }

    public void DecrementCloseCounter()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DecrementCloseCounter()");

      helper.DecrementCloseCounter();

      if (tc.EntryEnabled) Tr.Exit(tc, "DecrementCloseCounter()");
    }

    public void IncrementCloseCounter()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "IncrementCloseCounter()");

      helper.IncrementCloseCounter();

      if (tc.EntryEnabled) Tr.Exit(tc, "IncrementCloseCounter()");
    }

    public Hconn Hconn
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Hconn.get()");

        Hconn hconn = phconn.HConn;

        if (tc.EntryEnabled) Tr.Exit(tc, "Hconn.get()");

        return hconn;
      }
    }

    public NmqiEnvironment NmqiEnvironment
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "NmqiEnvironment.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "NmqiEnvironment.get()");

        return nmqiEnvironment;
      }
    }

    public NmqiMQ NmqiMQ
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "NmqiMQ.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "NmqiMQ.get()");

        return nmqiMq;
      }
    }

    /// <summary>
    /// Always false for the connection itself.
    /// </summary>
    public bool Transacted
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Transacted_get");

        if (tc.EntryEnabled) Tr.Exit(tc, "Transacted_get");

        return false;
      }
    }

    /// <summary>
    /// Explicit interface implementation; a using block reaches the same disconnect as Close.
    /// </summary>
    void System.IDisposable.Dispose()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
      Dispose(true);
      if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
    }

    /// <summary>
    /// Disconnects the handle. An error is raised only when fromDispose is true and the reason is
    /// not NONE, so a call with false ignores any disconnect failure. The thrown XMSException names
    /// the queue manager, connection mode and host and links the MQException.
    /// </summary>
    public void Dispose(bool fromDispose)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");

      int cc;
      int reason;

      nmqiMq.MQDISC(phconn, out cc, out reason);

      if (fromDispose && (reason != NmqiConstants.MQRC_NONE))
      {
        if (WmqReason.IsImpossibleReason(cc, reason))
        {
          Hashtable data = new Hashtable();
          data.Add("Reason", reason);
          data.Add("CompCode", cc);
          data.Add("Queuemanager", queueManagerName);
          data.Add("hconn", phconn.HConn);
          FFDCFilter.WriteFFST("WmqConnection_Close()", "XN001002", null, new Object[] { data});
        }

        MQException mqe = null;
        if (NmqiEnvironment.LastException != null)
        {
          mqe = new MQException(cc, reason, NmqiEnvironment.LastException);

        }
        else
        {
          mqe = new MQException(cc, reason);
        }
        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), XMSWMQ_Messages.DISCONNECT_FAILED, new object[] { queueManagerName, GetStringProperty(WmqConstants.XMSC_WMQ_CONNECTION_MODE), GetStringProperty(WmqConstants.XMSC_WMQ_HOST_NAME)}, null, null);
        xmse.LinkedException = mqe;

        throw xmse;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
    }

    /// <summary>
    /// Fills the security, receive and send exit names from properties, trimmed; a null or blank
    /// name leaves that exit unset. Each exit's initialisation string is read only when that exit
    /// is set. Receive and send init data are stored as one-element arrays, and the security init
    /// data as a plain string.
    /// </summary>
    internal void SetExits(MQChannelDefinition clientConn)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetExits");

      String prop = "<unset>";

      try
      {
        prop =
          GetStringProperty(WmqConstants.XMSC_WMQ_SECURITY_EXIT);

        // if non null and not "" use it
        if (prop != null && prop.Trim().Length > 0)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "setting up security exits");

          clientConn.SecurityExit = prop.Trim();

          // check for initialisation string
          prop =
            GetStringProperty(WmqConstants.XMSC_WMQ_SECURITY_EXIT_INIT);
          if (prop != null && prop.Trim().Length > 0)
          {
            clientConn.SecurityUserData = prop.Trim();
          }
        }

        // receive exit
        prop = null;
        prop =
          GetStringProperty(WmqConstants.XMSC_WMQ_RECEIVE_EXIT);

        // if non null and not "" use it
        if (prop != null && prop.Trim().Length > 0)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "setting up receive exit");

          clientConn.ReceiveExit = prop.Trim();

          // check for initialisation string
          prop =
            GetStringProperty(WmqConstants.XMSC_WMQ_RECEIVE_EXIT_INIT);
          if (prop != null && prop.Trim().Length > 0)
          {
            clientConn.ReceiveUserDatas = new string[1];
            clientConn.ReceiveUserDatas[0] = prop.Trim();
          }
        }

        // send exit
        prop = null;
        prop =
          GetStringProperty(WmqConstants.XMSC_WMQ_SEND_EXIT);

        // if non null and not "" use it
        if (prop != null && prop.Trim().Length > 0)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "setting up send exit");

          clientConn.SendExit = prop.Trim();

          // check for initialisation string
          prop =
              GetStringProperty(WmqConstants.XMSC_WMQ_SEND_EXIT_INIT);
          if (prop != null && prop.Trim().Length > 0)
          {
            clientConn.SendUserDatas = new string[1];
            clientConn.SendUserDatas[0] = prop.Trim();
          }
        }
      }
      finally
      {
        if (tc.DebugEnabled) Tr.Exit(tc, "SetExits");
      }
    }

    /// <summary>
    /// Indexed by the connection-mode property value, so the empty entries keep each later name at
    /// its mode's position; for example index 5 reads ClientUnmanged. A mode value outside 0 to 9
    /// makes the lookup in GetConnectOptions throw IndexOutOfRangeException.
    /// </summary>
    private static readonly string[] connectionModeMapppings =
      {   "Bindings",
    "Client",
    "DirectTCPIP",
    "", // to make later ones correct values - nothing for 3 as it's not implemented in JMS
    "DirectHTTP",
    "ClientUnmanged",
    "", // to make later ones correct values - nothing for 7 as it's not implemented in JMS
    "", // to make later ones correct values - nothing for 8 as it's not implemented in JMS
    "ClientThenBindings",
    "Managed"
      };
  }

}
