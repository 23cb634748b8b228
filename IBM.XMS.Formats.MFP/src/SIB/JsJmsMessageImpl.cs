using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.MFP.SIB
{
  /**
   * This is an implementation of an ESB JMS Message.
   */
  internal class JsJmsMessageImpl : JsApiMessageImpl, IJsJmsMessage
  {
    // CMVC 182536
    private const long serialVersionUID = 1L;

    /// <summary>
    /// Tracing is gated on the enabled flags before any trace string is built, so a disabled trace
    /// costs no string concatenation.
    /// </summary>
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsJmsMessageImpl), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    /// <summary>
    /// Default constructor.
    /// </summary>
    internal JsJmsMessageImpl() : base()
    {
    } // Constructor

    /// <summary>
    /// Construct a new message by creating a new JsMsgObject (jmo).
    /// </summary>
    internal JsJmsMessageImpl(int flag): base(flag)
    {

      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(EnvelopeType) ");
      if (tc.DebugEnabled) Tr.Debug(tc, "ctor(flag) : " + flag);

      // Subtype starts at 0 for a plain message; the body-typed subclasses overwrite it through
      // BodyType after this constructor returns.
      JsMessageType = MessageType.JMS;
      Subtype = 0;
      // Any flag other than 1 pre-fills the derived header fields so a newly built message reads
      // like a received one. Persistent delivery and a zero expiration become the starting values.
      if (flag != MfpConstants.CONSTRUCTOR_NO_JMS_FIELDS)
      {
        // Update 'derived' JMS header fields so that they
        // contain values equivalent to 'received' JMS message.

        JmsDeliveryMode = PersistenceType.Persistent;       // CMVC 141590
        JmsExpiration = 0L;
        JmsDestination = null;
        JmsReplyTo = null;
        JmsType = null;
      }

      // Update abstract class fields in 'created' message.
      Format = "JMS:";

      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(EnvelopeType) ");
    } // Constructor

    // -------------------------------------------------
    // New constructor used by AbstractJMessage.
    // -------------------------------------------------

    /// <summary>
    /// Construct a new message message from a received JmsMsgObject.
    /// </summary>
    internal JsJmsMessageImpl(JsMsgObject inJmo) : base(inJmo)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(JsMsgObject) ");
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(JsMsgObject) ");
    } // Constructor


    // --------------------------------------------------------
    // Implementation of any abstract methods in superclasses.
    // --------------------------------------------------------

    /// <summary>
    /// Calculate very approximate length. This is used to avoid a call to
    /// GetBytes() in performance critical situations.
    /// </summary>
    public override int ApproximateLength
    {
      // The total is the header estimate from the base class plus the body guess supplied by the
      // subclass.
      get
      {
        int retVal = base.ApproximateLength;
        retVal += GuessPayloadLength;
        return retVal;
      } // get
    } // ApproximateLength

    /// <summary>
    /// A plain message has no body, so its guess is 0. Each body type overrides this with its own
    /// estimate.
    /// </summary>
    protected virtual int GuessPayloadLength
    {
      get { return 0; } // get
    } // GuessPayloadLength

    /// <summary>
    /// Called when the application calls ClearMessagePayload()
    /// </summary>
    public override void ClearMessagePayload()
    {
      // By default just clear the body. e.g. not applicable to map message
      ClearBody();
    } // ClearMessagePayload()

    // --------------------------------------------------
    // Other convenience methods for accessing Jms fields
    // in the message. Not exposed to applications.
    // --------------------------------------------------
    public JmsBodyType BodyType
    {
      get
      {
        // Subtype holds the body type as a byte; the setter below narrows the enum value to a
        // byte, so body type values must fit in 0 to 255.
        return (JmsBodyType)Subtype;
      }

      set
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "SetBodyType() : value = " + value );
        Subtype = (byte)value;
      }
    } // BodyType

    // -----------------------------------------------------------------
    // Used by the server to update header fields that can be derived
    // from other fields in the message when it receives a message
    // sent earlier using a previous version of the JMS API and where
    // the corresponding JMS Header field was not set (because it was not
    // supported in this verion of the JMS API!)
    //
    // Must have implementation here as other abstract classes rely on it.
    // -----------------------------------------------------------------
    internal void SetDerivedJmsFields()
    {
      // Check to see if JMS deliveryMode was set in the message before
      // updating it with an 'equivalent' value based on router
      // deliveryMode.
      if (Hdr2.GetChoiceField(69) == 0)
      {
        // A choice value of 0 means the field was never set. Only unset fields are filled, so a
        // value sent explicitly is never overwritten.
        JmsDeliveryMode = DerivedJmsDeliveryMode;
      }

      // Check to see if JMS expiration was set in the message before
      // updating it with an 'equivalent' value.
      if (Hdr2.GetChoiceField(70) == 0)
      {
        JmsExpiration =  DerivedJmsExpiration;
      }

      // Check to see if JMS Destination was set in the message before
      // updating it with an 'equivalent' value based on router
      // destination.
      if (Hdr2.GetChoiceField(71) == 0)
      {
        // No equivalent destination is derived here. The field is set to null so that it counts as
        // present rather than unset.
        JmsDestination = null;
      }

      // Check to see if JMS ReplyTo destination was set in the message
      // before updating it with an 'equivalent' value based on router
      // reply to destination.
      if (Hdr2.GetChoiceField(72) == 0)
      {
        // As with the destination, the reply-to field is filled with null rather than a derived
        // value.
        JmsReplyTo = null;
      }

      // Check to see if JMS Type was set in the message before
      // updating it with an 'equivalent' value based on router
      // message type.
      if (Hdr2.GetChoiceField(73) == 0)
      {
        JmsType = DerivedJmsType;
      }
    } // SetDerivedJmsFields()

    /// <summary>
    /// Passes the list straight to SetFRP; this setter adds no checks of its own.
    /// </summary>
    public System.Collections.IList UncheckedForwardRoutingPath // d255163
    {
      set
      {
        SetFRP(value);
      } // set
    } // UncheckedForwardRoutingPath

    public System.Collections.IList UncheckedReverseRoutingPath // d255163
    {
      set
      {
        SetRRP(value);
      } // set
    } // UncheckedReverseRoutingPath

    public string UncheckedDiscriminator
    {
      set
      {
        // Writes field 0 of the message object directly, with no validation.
        jmo_.SetField(0, value);
      }
    } // UncheckedDiscriminator

    public long UncheckedTimeToLive
    {
      set
      {
        // Writes the header long field directly, with no range check.
        Hdr2.SetLongField(MfpConstants.MESG2_Lifetime, value);
      }
    } // UncheckedTimeToLive

    // Jetstream only attributes

    public string UncheckedReplyDiscriminator
    {
      set
      {
        // A null value clears the choice rather than storing null, so the field reads as absent
        // afterwards.
        if (value != null)
        {
          Api.SetField(5, value);
        }
        else
        {
          Api.SetChoiceField(47, 0);
        }
      } // set
    } // UncheckedReplyDiscriminator

    public int UncheckedReplyPriority
    {
      set
      {
        // -1 is the "not set" sentinel; it clears the choice instead of storing -1.
        if (value != -1)
        {
          Api.SetField(6, value);
        }
        else
        {
          Api.SetChoiceField(48, 0);
        }
      } // set
    } // UncheckedReplyPriority

    public Reliability UncheckedReplyReliability
    {
      set
      {
        // Reliability.DEFAULT is treated as "not set" and clears the choice, so DEFAULT is never
        // stored explicitly.
        if (value != Reliability.DEFAULT)
        {
          Api.SetIntField(7, (int)value); // d262019
        }
        else
        {
          Api.SetChoiceField(49, 0); // d262019
        }
      }
    } // UncheckedReplyReliability

    public long UncheckedReplyTimeToLive
    {
      set
      {
        // -1 means "not set" here as well, matching the reply priority setter.
        if (value != -1)
        {
          Api.SetField(8, value);
        }
        else
        {
          Api.SetChoiceField(50, 0);
        }
      }
    } // UncheckedReplyTimeToLive

    // ----------------------------------------------------------
    // JMS 1.0.2 JMS Headers
    // Used to by the JMS Message Producer to send Headers
    // to queues and topics.
    // ----------------------------------------------------------

    public override PersistenceType JmsDeliveryMode // d251986
    {
      get
      {
        // The stored header value is cast straight to PersistenceType, so it must always hold a
        // PersistenceType.
        return (PersistenceType)Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader1_JmsDeliveryMode);
      }

      set
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "JmsDeliverMode.set: JmsDeliverMode to " + value);
        Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader1_JmsDeliveryMode, value);
      }
    } // JmsDeliveryMode

    public bool IsJmsExpirationSet
    {
      get
      {
        // Null means expiration was never stored. A stored value of 0 still counts as set.
        return (Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader2_JmsExpiration) != null);
      }
    } // IsJmsExpirationSet

    public override long JmsExpiration
    {
      get
      {
        return base.JmsExpiration;
      }

      set // d251954
      {
        Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader2_JmsExpiration, value);
      }
    } // JmsExpiration

    public override byte[] JmsDestination
    {
      get
      {
        return base.JmsDestination;
      } // get

      set
      {
        Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader2_JmsDestination, value); // d256125
      }
    } // JmsDestination

    public override byte[] JmsReplyTo
    {
      get
      {
        // Unlike JmsDestination, this reads the header directly rather than going through the base
        // implementation.
        return (byte[])Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader2_JmsReplyTo); // d253808, d256125
      }

      set
      {
        Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader2_JmsReplyTo, value);
      }
    } // JmsReplyTo

    public ISet PropertyNameSet
    {
      get
      {
        // The base set is a newly created HashSet, so the names added below never reach the
        // property maps.
        ISet propertyNames = NonSmokeAndMirrorsPropertyNameSet;

        if (IsTransportVersionSet)
        {
          propertyNames.Add("transportVersion");
        } // if

        // The synthetic names below come from header choice fields and message state, not from the
        // property maps.
        if (Hdr2.GetChoiceField(56) != 0)
        {
          propertyNames.Add("JMSXAppID");
        } // if

        if (UserId != null)
        {
          propertyNames.Add("JMSXUserID");
        } // if

        // The delivery count name is listed only when an arrival timestamp is present, that is,
        // when it is non-zero.
        if (CurrentMEArrivalTimestamp != 0)
        {
          propertyNames.Add("JMSXDeliveryCount");
        } // if

        // -----------------------------------------------------
        // Update JMS exception options
        // -----------------------------------------------------
        if (Hdr2.GetChoiceField(67) != 0)
        {
          // A single exception choice field controls all three names, so they are always listed
          // together.
          propertyNames.Add("JMS_IBM_ExceptionReason");
          propertyNames.Add("JMS_IBM_ExceptionTimestamp");
          propertyNames.Add("JMS_IBM_ExceptionMessage");

          // The problem destination is optional even when the exception fields are present.
          if (ExceptionProblemDestination != null)
          {
            propertyNames.Add("JMS_IBM_ExceptionProblemDestination");
          }
        }

        // Extended JMSMessageID
        if (SystemMessageId != null)
        {
          propertyNames.Add("JMS_IBM_System_MessageID");
        } // if

        if (Api.GetChoiceField(57) != 0)
        {
          propertyNames.Add("JMS_IBM_Feedback");
        }

        if (Hdr2.GetChoiceField(59) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_Expiration");    // d263074
        } // if
        if (Api.GetChoiceField(51) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_Exception");
        } // if

        if (Hdr2.GetChoiceField(60) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_COD");
        } // if

        if (Hdr2.GetChoiceField(61) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_COA");
        } // if

        if (Api.GetChoiceField(52) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_PAN");
        } // if
        if (Api.GetChoiceField(53) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_NAN");
        } // if
        if (Api.GetChoiceField(54) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_Pass_Msg_ID");
        } // if
        if (Api.GetChoiceField(55) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_Pass_Correl_ID");
        }
        if (Api.GetChoiceField(56) != 0)
        {
          propertyNames.Add("JMS_IBM_Report_Discard_Msg");
        } // if

        return propertyNames;
      } // get
    } // PropertyNameSet

    public override string JmsType // d252101
    {
      get
      {
        // d256310
        return (string)Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader2_JmsType);
      } // get

      set // d252101
      {
        // d256310
        Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader2_JmsType, value);
      } // set
    } // JmsType

    // -----------------------------------------------------
    // Methods to read, write, clear, the body of the message.
    // Applications use these methods to manipulate the payload
    // in the message.
    // -----------------------------------------------------

    /// <summary>
    /// Clear the body of the JMS Message.
    /// </summary>
    public virtual void ClearBody()
    {
      //d287353
      jmo_.PayloadPart.SetChoiceField(2, 0);
    } // ClearBody()

    public void SetJmsXAppId(byte value)
    {
      Hdr2.SetField(17, value);
    } // SetJmsXAppId

    public void SetJmsXAppId(string value)
    {
      Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader3_JmsXAppID, value); // d256125
    } // SetJmsXAppId

    /// <summary>
    /// Get the value of a named property.
    /// </summary>
    public object GetObjectProperty(string name) // d302766
    {
      // The name must be non-null, because StartsWith is called on it. "transportVersion" is
      // recognised only as an unprefixed name.
      if (!name.StartsWith(JMS_PREFIX))
      {
        if (name.Equals("transportVersion"))
        {
          return TransportVersion;
        } // if

        // If not JMS_ prefixed then it must be a user property
        return JmsUserPropertyMap[name];
      }
      else
      {
        // Must be an externally settable JMS provider property
        return JmsSystemPropertyMap[name];
      }
    } // GetObjectProperty

    public void SetObjectProperty(string name, object value) // d252070, d253984
    {
      // A null value removes the property instead of storing null, so a property set to null no
      // longer exists afterwards.
      if (value != null)
      {
        SetNonNullProperty(name, value);
      }
      else
      {
        if (!name.StartsWith(JMS_PREFIX))
        {
          if (name.Equals("transportVersion"))
          {
            ClearTransportVersion();  // d297323
          } // if
          else
          {
            // If not JMS_ prefixed then it must be a user property
            JmsUserPropertyMap.Remove(name);
          } // if
        }
        else
        {
          // Must be an externally settable JMS provider property
          JmsSystemPropertyMap.Remove(name);
        } // if
      } // if
    } // SetObjectProperty

    public void SetNonNullProperty(string name, object value)
    {
      // This applies the same name routing as GetObjectProperty, so any name stored here is found
      // again there.
      if (!name.StartsWith(JMS_PREFIX))
      {
        if (name.Equals("transportVersion"))
        {
          // This removal also runs for transportVersion. Once written here, a user name exists
          // only in the JMS user map.
          TransportVersion = value;
        } // if
        else
        {
          // If not JMS_ prefixed then it must be a user property
          JmsUserPropertyMap[name] = value;
        } // if
        // Ensure property does not appear in the non-shadow map
        OtherUserPropertyMap.Remove(name);
      }
      else
      {
        // Must be an externally settable JMS provider property
        JmsSystemPropertyMap[name] = value;
      } // if
    } // SetNonNullProperty

    /// <summary>
    /// Clears both property maps plus the separately held smoke-and-mirrors properties.
    /// </summary>
    public void ClearProperties()
    {
      JmsUserPropertyMap.Clear();
      JmsSystemPropertyMap.Clear();
      ClearSmokeAndMirrorsProperties();
    } // ClearProperties

    // Get a Set of the names of all properties held in the JMS user and
    // system property maps.
    internal ISet NonSmokeAndMirrorsPropertyNameSet
    {
      get
      {
        // This builds a new set on every call. If both maps hold the same key, the set lists it
        // only once.
        HashSet propertyNames = new HashSet(JmsUserPropertyMap.Keys);
        propertyNames.AddAll(JmsSystemPropertyMap.Keys);
        return propertyNames;
      } // get
    } // NonSmokeAndMirrorsPropertyNameSet

    public bool PropertyExists(string name) // d252070
    {
      bool exists = false;

      // The transportVersion check does not return early. The user map lookup below can still
      // report the name as present.
      if (name.Equals("transportVersion") && IsTransportVersionSet)
      {
        exists = true;
      } // if

      // First check the JMSUserProperties - they cannot have a JMS prefix
      if (JmsUserPropertyMap.Contains(name))
      {
        exists = true;
      }
      else if (name.StartsWith(JMS_PREFIX)) // d252070
      {
        // Index 3 is read without a length check, so a prefixed name must be at least four
        // characters long.
        if (name[3] == 'X')
        {
          // d263503
          if (name == "JMSXDeliveryCount")
          {
            if (CurrentMEArrivalTimestamp != 0)
            {
              exists = true;
            } // if
          }
          else if (name == "JMSXAppID")
          {
            if (Hdr2.GetChoiceField(56) != 0)
            {
              exists = true;
            } // if
          }
          else if (name == "JMSXUserID")
          {
            if (UserId != null)
            {
              exists = true;
            } // if
          }
          else
          {
            // Any other X name is looked up only in the system property map.
            exists = JmsSystemPropertyMap.Contains(name);
          } // if
        }
        else if (name.IndexOf(JMS_IBM_EXTRA_PREFIX) == 3)
        {
          // -----------------------------------------------------
          // Checking for JMS exception options
          // -----------------------------------------------------
          if (name.IndexOf(REPORT) == 8)
          {
            // Each report option is recorded as a choice field, not as a map entry. Non-zero means
            // the option is present.
            if (name == "JMS_IBM_Report_Expiration")
            {
              if (Hdr2.GetChoiceField(59) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_Exception")
            {
              if (Api.GetChoiceField(51) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_COA")
            {
              if (Hdr2.GetChoiceField(61) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_COD")
            {
              if (Hdr2.GetChoiceField(60) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_PAN")
            {
              if (Api.GetChoiceField(52) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_NAN")
            {
              if (Api.GetChoiceField(53) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_Pass_Msg_ID")
            {
              if (Api.GetChoiceField(54) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_Pass_Correl_ID")
            {
              if (Api.GetChoiceField(55) != 0)
              {
                exists = true;
              } // if
            }
            else if (name == "JMS_IBM_Report_Discard_Msg")
            {
              if (Api.GetChoiceField(56) != 0)
              {
                exists = true;
              } // if
            } // if
          }
          else if (name == "JMS_IBM_ExceptionReason")
          {
            // The reason, timestamp and message all depend on the same choice field, matching
            // PropertyNameSet.
            if (Hdr2.GetChoiceField(67) != 0) //d196156
            {
              exists = true;
            }
          }
          else if (name == "JMS_IBM_ExceptionTimestamp")
          {
            if (Hdr2.GetChoiceField(67) != 0)
            {
              exists = true;
            }
          }
          else if (name == "JMS_IBM_ExceptionMessage")
          {
            if (Hdr2.GetChoiceField(67) != 0)
            {
              exists = true;
            }
          }
          else if (name == "JMS_IBM_ExceptionProblemDestination")
          {
            if (ExceptionProblemDestination != null)
            {
              exists = true;
            }
          }
          else if (name == "JMS_IBM_Feedback")
          {
            if (Api.GetChoiceField(57) != 0)
            {
              exists = true;
            } // if
          }
          else if (name == "JMS_IBM_System_MessageID")
          {
            if (SystemMessageId != null)
            {
              exists = true;
            } // if
          }
          else
          {
            exists = JmsSystemPropertyMap.Contains(name);
          } // if
        } // if

        // If a name matches no case above, or its field is unset, the system map is checked as a
        // last resort. A value stored there under a reserved name therefore still counts as
        // present.
        if (!exists)
        {
          exists = JmsSystemPropertyMap.Contains(name);
        } // if
      } // if

      return exists;
    } // PropertyExists

    public override bool JmsRedelivered
    {
      get
      {
        return base.JmsRedelivered;
      }
    } // JmsRedelivered
  } // class JsJmsMessageImpl
} // namespace
