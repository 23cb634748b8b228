/*
 * Works out the delivery mode, priority, time to live and reliability a producer actually sends
 * with, by combining destination overrides with the producer's own values. Inbound and outbound
 * values are kept as named entries in a private Hashtable through the inherited typed getters and
 * setters, while the overrides sit in fields. Each setter recomputes the outbound value it affects
 * only when its input changes. The constructor and Refresh copy the destination values first, then
 * the producer values, and finish by recomputing reliability from the resulting outbound delivery
 * mode.
 */
namespace IBM.XMS.Impl
{
  using System;
  using System.Collections;
  using IBM.XMS.Core;
  using IBM.XMS.Formats.MFP;
  using IBM.XMS.Util;

  internal class ProducerProperties : PropertyContext
  {
    public ProducerProperties(
      Destination destination,
      MsgProducer producer,
      IDictionary passThruProps,
      PersistenceType defaultPersistence)
    {
      // SetDefaults in properties blob
      AddDefaultProperties(defaultPersistence);

      // With no pass-through map, the reliabilities keep their field defaults:
      // ExpressNonPersistent for non-persistent and ReliablePersistent for persistent; each mapped
      // value must be a boxed int, since it is cast directly before LookupReliability.
      if (passThruProps != null)
      {
        // Get map settings from provider properties and set up
        if (passThruProps.Contains("XMSC_WPM_NON_PERSISTENT_MAP"))
        {
          this.nonPerReliability_ =
            LookupReliability((int)passThruProps["XMSC_WPM_NON_PERSISTENT_MAP"]);
        }
        if (passThruProps.Contains("XMSC_WPM_PERSISTENT_MAP"))
        {
          this.perReliability_ =
            LookupReliability((int)passThruProps["XMSC_WPM_PERSISTENT_MAP"]);
        }
      }

      // Do typical input initialization    
      this.InDeliveryModeOverride = destination.DeliveryMode;
      this.InPriorityOverride = destination.Priority;
      this.InTTLOverride = destination.TimeToLive;
      this.outboundForwardRoutingPath_
        = destination.ConvertedFRP;
      this.outboundReverseRoutingPath_Part_
        = destination.ConvertedRRP;
      this.outboundDiscrim_ = destination.DestDiscrim;

      // A null producer leaves the inbound defaults set by AddDefaultProperties: NonPersistent,
      // priority 4 and a time to live of 0.
      if (null != producer)
      {
        this.InDeliveryMode = producer.DeliveryMode;
        this.InPriority = producer.Priority;
        this.InTTL = producer.TimeToLive;
      }

      // Calc output values
      RecalcOutReliability();
    }

    /// <summary>
    /// The pass-through reliability maps are not read again, so the mapping chosen at construction
    /// stays in force across refreshes.
    /// </summary>
    internal void Refresh(Destination destination, MsgProducer producer)
    {
      // No need to refresh providerProps, since its suppposed
      // to be set only once
      // Do typical input initialization    
      this.InDeliveryModeOverride = destination.DeliveryMode;
      this.InPriorityOverride = destination.Priority;
      this.InTTLOverride = destination.TimeToLive;
      this.outboundForwardRoutingPath_
        = destination.ConvertedFRP;
      this.outboundReverseRoutingPath_Part_
        = destination.ConvertedRRP;
      this.outboundDiscrim_ = destination.DestDiscrim;

      if (null != producer)
      {
        this.InDeliveryMode = producer.DeliveryMode;
        this.InPriority = producer.Priority;
        this.InTTL = producer.TimeToLive;
      }
      RecalcOutReliability();
    }

    /// <summary>
    /// Must run before any In* setter, because those setters and the Recalc methods read these
    /// entries through GetIntProperty and GetLongProperty; outboundReliability stays 255 only until
    /// the first RecalcOutReliability call.
    /// </summary>
    private void AddDefaultProperties(PersistenceType defaultPersistence)
    {
      this.SetIntProperty("outboundReliability", 255);
      this.SetIntProperty("outboundDeliveryMode",
                          (int)defaultPersistence);
      this.SetIntProperty("outboundPriority", DEFAULT_PRIORITY);
      this.SetLongProperty("outboundTimeToLive", (long)0);

      this.SetIntProperty("inboundDeliveryMode",
                          (int)DeliveryMode.NonPersistent);
      this.SetIntProperty("inboundPriority", DEFAULT_PRIORITY);
      this.SetLongProperty("inboundTimeToLive", (long)0);
    }

    public override object GetObjectProperty(string name)
    {
      return properties_[name];
    }

    public override void SetObjectProperty(string name, object value)
    {
      properties_[name] = value;
    }

    /// <summary>
    /// Only the outbound delivery mode is recomputed here; the constructor and Refresh recompute
    /// reliability afterwards.
    /// </summary>
    public int InDeliveryModeOverride
    {
      set
      {
        if (inDmOverride_ != value)
        {
          inDmOverride_ = value;
          RecalcOutDeliveryMode();
        }
      }
    }

    public DeliveryMode InDeliveryMode
    {
      set
      {
        DeliveryMode oldVal =
          (DeliveryMode)GetIntProperty("inboundDeliveryMode");
        if (oldVal != value)
        {
          SetIntProperty("inboundDeliveryMode", (int)value);
          RecalcOutDeliveryMode();
          RecalcOutReliability();
        }
      }
    }

    public int InPriorityOverride
    {
      set
      {
        // True exactly when the new value differs from the stored override: for example 7 after
        // NO_OVERRIDE changes it, and NO_OVERRIDE after 7 clears it so the producer's priority
        // applies again.
        if ((NO_OVERRIDE == inPriOverride_
             && NO_OVERRIDE != value)
          || (NO_OVERRIDE != inPriOverride_
              && inPriOverride_ != value))
        {
          inPriOverride_ = value;
          RecalcOutPriority();
        }
      }
    }

    public int InPriority
    {
      set
      {
        int oldVal = GetIntProperty("inboundPriority");
        if (oldVal != value)
        {
          SetIntProperty("inboundPriority", value);
          RecalcOutPriority();
        }
      }
    }

    public long InTTLOverride
    {
      set
      {
        // The same change test as for priority, with NO_TTL_OVERRIDE as the sentinel.
        if ((NO_TTL_OVERRIDE == inTTLOverride_ && NO_TTL_OVERRIDE != value)
          || (NO_TTL_OVERRIDE != inTTLOverride_ && inTTLOverride_ != value))
        {
          inTTLOverride_ = value;
          RecalcOutTTL();
        }
      }
    }

    public long InTTL
    {
      set
      {
        long oldVal = GetLongProperty("inboundTimeToLive");
        if (oldVal != value)
        {
          // The range check runs only when the value differs from the stored one; a rejected value
          // leaves both the inbound and outbound time to live unchanged.
          if (value < 0L
            || value > MAX_TTL)
          {
            throw XMSErrUtil.NewException(typeof(XMSException),
                                             "INVALID_VALUE_CWSIA0301",
                                             new object[] { "timeToLieve", "" + value },
                                             null, this, tc, null);
          }
          else
          {
            SetLongProperty("inboundTimeToLive", value);
            RecalcOutTTL();
          }
        }
      }
    }

    public PersistenceType EffectiveDeliveryMode
    {
      get
      {
        return (PersistenceType)GetIntProperty("outboundDeliveryMode");
      }
    }

    public int EffectivePriority
    {
      get
      {
        return GetIntProperty("outboundPriority");
      }
    }
    public long EffectiveTTL
    {
      get
      {
        return GetLongProperty("outboundTimeToLive");
      }
    }

    public IList ConvertedFRP
    {
      get { return outboundForwardRoutingPath_; }
    }

    public IList ConvertedRRP_Part
    {
      get { return outboundReverseRoutingPath_Part_; }
    }

    public string Discriminator
    {
      get { return outboundDiscrim_; }
    }

    public Reliability EffectiveReliability
    {
      get
      {
        // The stored int is narrowed to a byte before the cast to Reliability, so the reliability
        // codes are expected to fit in a byte.
        return (Reliability)(byte)GetIntProperty("outboundReliability");
      }
    }

    /**
    * Recalculate the output delivery mode
    */

    private void RecalcOutDeliveryMode()
    {
      // An override equal to neither constant, including NO_OVERRIDE, falls through to the inbound
      // delivery mode; for example an override of NO_OVERRIDE with an inbound Persistent mode
      // gives DELIVERY_PERSISTENT.
      if (inDmOverride_ == XMSC.DELIVERY_PERSISTENT)
      {
        SetIntProperty("outboundDeliveryMode", XMSC.DELIVERY_PERSISTENT);
        return;
      }

      if (inDmOverride_ == XMSC.DELIVERY_NOT_PERSISTENT)
      {
        SetIntProperty("outboundDeliveryMode", XMSC.DELIVERY_NOT_PERSISTENT);
        return;
      }

      // have no override - do native-type lookup
      DeliveryMode v = (DeliveryMode)GetIntProperty("inboundDeliveryMode");

      if (v == DeliveryMode.Persistent)
      {
        SetIntProperty("outboundDeliveryMode", XMSC.DELIVERY_PERSISTENT);
      }
      else
      {
        SetIntProperty("outboundDeliveryMode", XMSC.DELIVERY_NOT_PERSISTENT);
      }
    }

    /**
    * Recalculate the output priority
    */

    private void RecalcOutPriority()
    {
      // An override replaces the producer's priority entirely: an override of 9 with an inbound
      // priority of 4 gives 9, while NO_OVERRIDE gives 4.
      if (NO_OVERRIDE == inPriOverride_)
      {
        int v = GetIntProperty("inboundPriority");
        SetIntProperty("outboundPriority", v);
      }
      else
      {
        SetIntProperty("outboundPriority", inPriOverride_);
      }
    }

    /**
    * Recalculate the output TTL
    */

    private void RecalcOutTTL()
    {
      // Same rule as priority: with no override, a producer time to live of 5000 gives 5000, while
      // an override of 0 gives 0.
      if (NO_TTL_OVERRIDE == inTTLOverride_)
      {
        long v = GetLongProperty("inboundTimeToLive");
        SetLongProperty("outboundTimeToLive", v);
      }
      else
      {
        SetLongProperty("outboundTimeToLive", inTTLOverride_);
      }
    }

    /**
    * Recalculate the output reliability
    * Note - this is based on delivery mode, but any properties capable of
    * affecting delivery mode need to call this as a result.
    */ private void RecalcOutReliability()
    {
      // Any outbound mode other than NonPersistent takes the persistent mapping.
      PersistenceType mcDeliveryMode =
        (PersistenceType)GetIntProperty("outboundDeliveryMode");
      if (PersistenceType.NonPersistent == mcDeliveryMode)
      {
        SetIntProperty("outboundReliability",
                       (int)nonPerReliability_);
      }
      else
      {
        SetIntProperty("outboundReliability",
                       (int)perReliability_);
      }
    }

    /// <summary>
    /// Maps the pass-through numeric codes 0, 5, 15, 25, 35 and 45 to reliabilities; any other
    /// code, such as 10, throws an XMSException, and the exit trace is then skipped.
    /// </summary>
    internal static Reliability LookupReliability(int xmsReliability)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "LookupReliability()");

      Reliability outRel;

      switch (xmsReliability)
      {
        case 0:
          outRel = Reliability.None;
          break;

        case 45:
          outRel = Reliability.AssuredPersistent;
          break;

        case 5:
          outRel = Reliability.BestEffortNonPersistent;
          break;

        case 25:
          outRel = Reliability.ReliableNonPersistent;
          break;

        case 35:
          outRel = Reliability.ReliablePersistent;
          break;

        case 15:
          outRel = Reliability.ExpressNonPersistent;
          break;

        default:
          throw XMSErrUtil.NewException(typeof(XMSException),
            "INVALID_VALUE_CWSIA0301",
            new object[] { "quality of service", xmsReliability },
            null, typeof(ProducerProperties), tc, null);
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "LookupReliability()");
      return outRel;
    }

    private static readonly TraceComponent tc =
      Tr.Register(typeof(ProducerProperties),
                  "XmsExternal",
                  "IBM.XMS.NLS.CWSIAXMSMessages");

    /// <summary>
    /// The value -2 serves as the no-override sentinel, so an override field holding it means the
    /// producer's own value is used.
    /// </summary>
    private const int NO_OVERRIDE = -2;
    private const long NO_TTL_OVERRIDE = -2L;
    private const int DEFAULT_PRIORITY = 4;
    /// <summary>
    /// Upper bound for InTTL; a negative value is also rejected.
    /// </summary>
    private const long MAX_TTL = 9191815209357175807L;

    private IList outboundForwardRoutingPath_;
    private IList outboundReverseRoutingPath_Part_;
    private string outboundDiscrim_;

    /// <summary>
    /// Initialized to special value to indicate no override
    /// </summary>
    private int inDmOverride_ = NO_OVERRIDE;
    /// <summary>
    /// The priority and time-to-live overrides start at their sentinels, so until the constructor
    /// runs the outbound values come from the inbound defaults.
    /// </summary>
    private int inPriOverride_ = NO_OVERRIDE;
    private long inTTLOverride_ = NO_TTL_OVERRIDE;

    /// <summary>
    /// Reliability used when the outbound delivery mode is NonPersistent; it can be replaced only
    /// in the constructor, from XMSC_WPM_NON_PERSISTENT_MAP.
    /// </summary>
    private Reliability nonPerReliability_
      = Reliability.ExpressNonPersistent;
    /// <summary>
    /// Reliability used for every other outbound delivery mode; it can be replaced only in the
    /// constructor, from XMSC_WPM_PERSISTENT_MAP.
    /// </summary>
    private Reliability perReliability_
      = Reliability.ReliablePersistent;
    /// <summary>
    /// Backing store for GetObjectProperty and SetObjectProperty; an absent name reads as null.
    /// </summary>
    private IDictionary properties_ = new Hashtable();
  }
}
