/*
 * Builds and reads the header fields of a WMQI message, which are stored by numeric index in a
 * WmqiMsgObject assigned through Jmo. The flag constructor makes an outbound message with fixed
 * choice fields and default values; the other constructor wraps a decoded inbound object as it is.
 * Several getters return their field only when choice fields 146 and 148 are both 1, and return a
 * default otherwise, while their setters always write. The length is guessed lazily and replaced
 * by the exact size once EncodedLength is read.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  class WmqiHdrsImpl : WmqiJsStubsImpl
  {
    /// <summary>
    /// -1 means no length is known yet; ApproximateLength fills it with a guess and EncodedLength
    /// fills it with the exact size.
    /// </summary>
    private int approxLength_ = -1;

    static TraceComponent tc = Tr.Register(typeof(WmqiHdrsImpl),
                                           "XmsFormats",
                                           "IBM.XMS.NLS.CWSIFMessages");

    /// <summary>
    /// Runs once before the first instance, so SchemaManager.Init has already run before any
    /// constructor builds or wraps a message object.
    /// </summary>
    static WmqiHdrsImpl()
    {
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Wmqi/Impl/WmqiHdrsImpl.cs, netClient, nn200, nn200-L140304 1.7.1.1");
      }

      SchemaManager.Init();

    }

    internal WmqiHdrsImpl()
    {
    }

    internal WmqiHdrsImpl(int flag)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WmqiHdrsImpl", flag);
      }

      // The new object is built on the envelope schema and assigned before anything else. Choice
      // fields 146 and 148 set to 1 make the guarded getters below return what the setters store.
      Jmo = new WmqiMsgObject(WmqiEnvelopAccess.schema);
      jmo_.SetChoiceField(145, 0);
      jmo_.SetChoiceField(146, 1);
      jmo_.SetChoiceField(147, 1);
      jmo_.SetChoiceField(148, 1);
      jmo_.SetChoiceField(149, 0);
      // Property setters are virtual, so these calls reach the most-derived override; those still
      // inherited from WmqiJsStubsImpl, such as MessageWaitTime, Bus and SecurityUserId, discard
      // the value.
      MessageDataTag = new byte[0];
      QopQuery = false;
      Discriminator = "";
      Priority = 4;
      NonStop = false;
      PubendId = 0L;
      Timestamp = 0L;
      CuriousD = false;
      CuriousOnly = false;
      Force = false;
      Persistent = false;
      Reliability = 0;
      TimeToLive = 0;
      MessageWaitTime = 0;
      RedeliveredCount = 0;
      SystemMessageSourceUuid = null;
      SystemMessageValue = 0;
      Bus = null;
      SecurityUserId = null;
      SecurityUserIdSentBySystem = false;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "WmqiHdrsImpl");
      }
    }

    internal WmqiHdrsImpl(WmqiMsgObject inJmo)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WmqiHdrsImpl", "Inbound JMO");
      }

      Jmo = inJmo;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "WmqiHdrsImpl");
      }
    }

    public virtual long Timestamp
    {
      get
      {
        long timestamp = 0;
        // Field 6 is read only when choice fields 146 and 148 are both 1, otherwise 0 is returned,
        // although the setter writes field 6 either way.
        if (jmo_.GetChoiceField(146) == 1
        && jmo_.GetChoiceField(148) == 1)
        {
          timestamp = jmo_.GetLongField(6);
        }
        return timestamp;
      }
      set
      {
        jmo_.SetLongField(6, value);
      }
    }

    //From JSMessageImpl
    public override MessageType JsMessageType
    {
      get
      {
        // Returns a fixed WMQIUnknown in place of the runtime type tests in WmqiJsStubsImpl;
        // WmqiAdminMessageImpl overrides it again.
        return MessageType.WMQIUnknown;
      }

      set
      {
        // Ignore
      }
    }

    public virtual IList Encode(Object connection)
    {
      return jmo_.Encode(connection);
    }

    public virtual int EncodedLength
    {
      get
      {
        // Stores the exact encoded size, so later ApproximateLength reads return it instead of a
        // guess.
        approxLength_ = jmo_.EncodedLength;
        return approxLength_;
      }
    }

    public virtual byte[] Flatten()
    {
      // Throws on every call; encoded output comes from Encode instead.
      throw new System.InvalidOperationException();
    }

    public virtual int ApproximateLength
    {
      get
      {
        // The first read computes GuessApproxLength and caches it. The setter discards its value,
        // so only EncodedLength replaces the cached number.
        if (approxLength_ == -1)
        {
          approxLength_ = GuessApproxLength;
        }

        return approxLength_;
      }
      set
      {
      }
    }

    /// <summary>
    /// Update the fields which track the contents of the data fields.
    /// </summary>
    override protected internal void UpdateDataFields()
    {
      base.UpdateDataFields();
    }

    /// <summary>
    /// Clear part caches for components that are loaded on demand. Note since this is
    /// called from Exec of the outbound p-of-v, the fact that what is cached is dependent
    /// on what components we have received, does not belong here conceptually. It should be called
    /// by the framework when something changes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    override protected internal void ClearPartCaches()
    {
      base.ClearPartCaches();
    }

    public virtual string Discriminator
    {
      get
      {
        String discrim = (String)jmo_.GetField(4);
        // In the prefixed format the first seven characters, the length of TOPIC_PREFIX, are
        // removed: a stored "$TOPIC/a/b" reads as "a/b". The setter stores its value unchanged.
        if (discrim != null && PrefixedTopicFormat)
        {
          discrim = discrim.Remove(0, WmqiHdrsImpl.TOPIC_PREFIX.Length);
        }
        return discrim;
      }
      set
      {
        jmo_.SetField(4, value);
      }
    }

    public virtual int Priority
    {
      get
      {
        // The getter casts field 2 to byte. The setter narrows the int to byte unchecked, so 260
        // is stored as 4.
        return ((byte)jmo_.GetField(2));
      }
      set
      {
        jmo_.SetIntField(2, (byte)value);
      }
    }

    public virtual byte[] MessageDataTag
    {
      get
      {
        return (byte[])jmo_.GetField(0);
      }
      set
      {
        jmo_.SetField(0, value);
      }
    }

    public virtual bool QopQuery
    {
      get
      {
        return jmo_.GetBooleanField(1);
      }
      set
      {
        jmo_.SetBooleanField(1, value);
      }
    }

    public virtual bool NonStop
    {
      get
      {
        return jmo_.GetBooleanField(3);
      }
      set
      {
        jmo_.SetBooleanField(3, value);
      }
    }

    public virtual long PubendId
    {
      get
      {
        long pubendId = 0;
        // Uses the same guard as Timestamp: field 5 is read only when choices 146 and 148 are both
        // 1, otherwise 0 is returned.
        if (jmo_.GetChoiceField(146) == 1
        && jmo_.GetChoiceField(148) == 1)
        {
          pubendId = jmo_.GetLongField(5);
        }
        return pubendId;
      }
      set
      {
        jmo_.SetLongField(5, value);
      }
    }

    public virtual bool Force
    {
      get
      {
        // Fields 7, 8, 9 and 10 back Force, CuriousOnly, CuriousD and Persistent; each getter
        // applies the same 146/148 guard and returns false outside it.
        bool force = false;
        if (jmo_.GetChoiceField(146)
          == 1
          && jmo_.GetChoiceField(148)
               == 1)
        {
          force = jmo_.GetBooleanField(7);
        }
        return force;
      }
      set
      {
        jmo_.SetBooleanField(7, value);
      }
    }

    public virtual bool CuriousOnly
    {
      get
      {
        bool curious = false;
        if (jmo_.GetChoiceField(146) == 1 && jmo_.GetChoiceField(148) == 1)
        {
          curious = jmo_.GetBooleanField(8);
        }

        return curious;
      }
      set
      {
        jmo_.SetBooleanField(8, value);
      }
    }

    public virtual bool CuriousD
    {
      get
      {
        bool curiousD = false;
        if (jmo_.GetChoiceField(146) == 1
        && jmo_.GetChoiceField(148) == 1)
        {
          curiousD = jmo_.GetBooleanField(9);
        }
        return curiousD;
      }
      set
      {
        jmo_.SetBooleanField(9, value);
      }
    }

    public virtual bool Persistent
    {
      get
      {
        bool isPersistent = false;
        if (jmo_.GetChoiceField(146) == 1 && jmo_.GetChoiceField(148) == 1)
        {
          isPersistent = jmo_.GetBooleanField(10);
        }
        return isPersistent;
      }
      set
      {
        jmo_.SetBooleanField(10, value);
      }
    }

    public virtual bool PrefixedTopicFormat
    {
      get
      {
        bool prefixedTopicFormat = false;
        // True only when choice 146 is 1 and choice 147 is 0. The setter writes 147 alone, 0 for
        // true and 1 for false, and leaves 146 as it is. The flag constructor sets 147 to 1, so
        // new messages start unprefixed.
        if (jmo_.GetChoiceField(146) == 1
        && jmo_.GetChoiceField(147) == 0)
        {
          prefixedTopicFormat = true;
        }
        return prefixedTopicFormat;
      }
      set
      {
        jmo_.SetChoiceField(147, value ? 0 : 1);
      }
    }

    public static readonly string TOPIC_PREFIX = "$TOPIC/";
  }
}
