using System;
using System.Text;
using IBM.XMS;

using IBM.XMS.Util;



namespace IBM.XMS.Formats.MFP.WMQI
{
   
    /// <summary> JMS Message implementation class.
    ///
    /// This class provides the common implementation for the different
    /// JMS message types.
    ///
    /// </summary>
    internal class WmqiJmsMessageImpl : WmqiNormalMessageImpl, IJsJmsMessage
    {
        //-------------------------------------------------------------------------
        //  Trace boilerplate
        //-------------------------------------------------------------------------
        private static readonly TraceComponent tc =
          Tr.Register(typeof(WmqiJmsMessageImpl),
                      "XmsFormats",
                      "IBM.XMS.NLS.CWSIFMessages");



        private const long serialVersionUID = 1L;
        //---------------------------------------------------------------------
        // JMS 1.0.2b definitions
        //---------------------------------------------------------------------

        internal const string JMS_PREFIX = "JMS";

        /// <summary>
        /// Every prefix-based offset below depends on these lengths matching the literal prefixes
        /// exactly.
        /// </summary>
        internal const int JMS_LENGTH = 3;       // JMS_PREFIX.Length()

        internal const char JMSX_EXTRA_PREFIX = 'X';

        internal const int JMSX_LENGTH = 4;      // "JMSX".Length();

        internal const string JMS_IBM_EXTRA_PREFIX = "_IBM_";

        internal const int JMS_IBM_LENGTH = 8;   // "JMS_IBM_".Length();

        internal const string REPORT = "Report_";

        internal static readonly int REPORT_LENGTH = REPORT.Length;

        /// <summary>
        /// Worked value: 8 (the length of "JMS_IBM_") + 7 (the length of "Report_") = 15.
        /// </summary>
        internal static readonly int REPORT_OFFSET = 8 + REPORT_LENGTH;


        // Use this property map for property values which can be null, i.e cannot map straight to
        // primitives.
        [NonSerialized]
        private JsMsgMap m_jmsPropertyMap;

        // Accessor for readonly instance (convert object to discriminator)

        private static AnySimpleType jmsPropertyValueAccessor;

        /// <summary>
        /// Only names in these sets may be set or deleted among the JMSX and JMS_IBM reserved
        /// names.
        /// </summary>
        private static readonly HashSet SETTABLE_JMSX =
            new HashSet(4);
        private static readonly HashSet SETTABLE_JMS_IBM =
            new HashSet(18);

        static WmqiJmsMessageImpl()
        {
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Source info: " +
                  "@(#)clients/dotnetclient/src/code/Formats/Mfp/Wmqi/Impl/WmqiJmsMessageImpl.cs, netClient, nn200, nn200-L140304 1.16.1.1");
            }



            SETTABLE_JMSX.Add("JMSXAppID");
            SETTABLE_JMSX.Add("JMSXUserID");
            SETTABLE_JMSX.Add("JMSXGroupID");
            SETTABLE_JMSX.Add("JMSXGroupSeq");

            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Exception");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Expiration");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_COA");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_COD");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_PAN");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_NAN");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Pass_Msg_ID");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Pass_Correl_ID");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Discard_Msg");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Feedback");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Format");
            SETTABLE_JMS_IBM.Add("JMS_IBM_MsgType");
            SETTABLE_JMS_IBM.Add("JMS_IBM_PutApplType");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Last_Msg_In_Group");
            SETTABLE_JMS_IBM.Add("JMS_IBM_PutDate");
            SETTABLE_JMS_IBM.Add("JMS_IBM_PutTime");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Encoding");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Character_Set");



            //Used by JMS properties object
            jmsPropertyValueAccessor = new AnySimpleType(8);
            jmsPropertyValueAccessor.AddMapping(typeof(bool), AnySimpleType.BooleanType, WAIMT.WBoolean);
            jmsPropertyValueAccessor.AddMapping(typeof(byte), AnySimpleType.ByteType, WAIMT.WByte);
            jmsPropertyValueAccessor.AddMapping(typeof(double), AnySimpleType.DoubleType, WAIMT.WDouble);
            jmsPropertyValueAccessor.AddMapping(typeof(float), AnySimpleType.FloatType, WAIMT.WFloat);
            jmsPropertyValueAccessor.AddMapping(typeof(int), AnySimpleType.IntType, WAIMT.WInt);
            jmsPropertyValueAccessor.AddMapping(typeof(long), AnySimpleType.LongType, WAIMT.WLong);
            jmsPropertyValueAccessor.AddMapping(typeof(short), AnySimpleType.ShortType, WAIMT.WShort);
            jmsPropertyValueAccessor.AddMapping(typeof(string), AnySimpleType.StringType, WAIMT.WString);

        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        //Constructors
        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        internal WmqiJmsMessageImpl()
        {

        }

        internal WmqiJmsMessageImpl(int flag) : base(flag)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "ctor(EnvelopeType) "); }

            if (tc.DebugEnabled) { Tr.Debug(tc, "ctor(flag) : " + flag); }

            
            //Was create empty ourselves.  JMS wants payload and headers defaulted.
            JsMessageType = MessageType.JMS;

            // A flag of 1 sets only the format and body type below, and leaves the header fields
            // and the properties list unset.
            if (flag != MfpConstants.CONSTRUCTOR_NO_JMS_FIELDS)
            {
                //Set up JMSQuiff fields
                JmsDeliveryMode = PersistenceType.NonPersistent;
                JmsExpiration = 0L;
                JmsDestination = null;
                JmsReplyTo = null;
                JmsType = null;
                CorrelationId = null;
                // Both the base timestamp and this class's timestamp are set, because the override
                // writes the sender and JMS timestamp fields while the base property may write a
                // different field.
                base.Timestamp = 0L;
                Timestamp = 0L;     // Set both origin timestamp and put timestamp.
                JmsRedelivered = false;



                //Create empty properties list.
                jmo_.SetField(WIRE.MsgStruc.JmsProperties, MessageImpl.EmptyList_);

            }

            // Format needs to be defaulted in both cases
            Format = "JMS:";

            // Body is Null until some payload is set
            BodyType = JmsBodyType.Null;

            if (tc.EntryEnabled) { Tr.Exit(tc, "ctor(EnvelopeType) "); }
        }

        //*************************************************************************
        // Constructor
        // Parameter
        //   inJmo - MFP format message
        //*************************************************************************
        internal WmqiJmsMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "ctor(WmqiMsgObject) "); }

            
            if (tc.EntryEnabled) { Tr.Exit(tc, "ctor(WmqiMsgObject) "); }
        }

        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        //  SiMessage interface methods
        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------

        //---------------------------------------------------------------------
        // Method: WmqiJmsMessageimpl.getApproximateLength()
        //
        // <p>Returns an estimate of the internal size of this message - in bytes.</p>
        //
        //
        //
        // @return The approximate length of this message.
        //---------------------------------------------------------------------



        override public int ApproximateLength
        {
            get
            {

                int returnValue = base.ApproximateLength;

                // We include the size for the property map.  We add 40 bytes
                // for each entry in the map.
                System.Collections.IDictionary propertyMap = this.JmsPropertyMap;
                int size = 0;
                if (propertyMap != null)
                {
                    // Example: three properties add 3 × 40 = 120 bytes to the estimate.
                    size += propertyMap.Count;
                }
                returnValue += size * 40;

                // Now add in the payload size to the returned estimate.
                returnValue += this.GuessPayloadLength;

                return returnValue;
            }
        }

        /// <summary>
        /// Subclasses that know their body size override this. The base estimate counts no payload.
        /// </summary>
        protected virtual int GuessPayloadLength
        {
            get { return 0; }
        }


        //--------------------------------------------------
        // Method: WmqiJmsMessageImpl.JsMessageType
        //--------------------------------------------------
        // @see IBM.XMS.Core.ISIBusMessage#JsMessageType
        //--------------------------------------------------
        public override MessageType JsMessageType
        {
            get
            {
                return MessageType.JMS;
            }
            // The setter is ignored, so the message type always reads as JMS.
            set { }
        }

        public override void ClearMessagePayload()
        {
            ClearBody();
        }

        /// <summary>
        /// Get/Set the message body type for this JMS message.
        /// </summary>
        public JmsBodyType BodyType
        {
            get
            {
                int type = jmo_.GetChoiceField(WIRE.MsgStruc.MsgBodyEncoding);

                switch (type)
                {
                    case WIRE.MsgBody.MsgBodyBytes_: return JmsBodyType.Bytes;

                    case WIRE.MsgBody.MsgBodyMap_: return JmsBodyType.Map;

                    case WIRE.MsgBody.MsgBodyObject_: return JmsBodyType.Object;

                    case WIRE.MsgBody.MsgBodyStream_: return JmsBodyType.Stream;

                    case WIRE.MsgBody.MsgBodyText_: return JmsBodyType.Text;

                    // Any wire choice not listed here, including an omitted body, reads back as
                    // the Null body type.
                    default: return JmsBodyType.Null;
                }
            }
            set
            {
                if (tc.DebugEnabled) { Tr.Debug(tc, "SetBodyType() : value = " + value); }
               
                int typeId;

                switch (value)
                {
                    case JmsBodyType.Bytes: typeId = WIRE.MsgBody.MsgBodyBytes_;
                        break;

                    case JmsBodyType.Map: typeId = WIRE.MsgBody.MsgBodyMap_;
                        break;

                    case JmsBodyType.Object: typeId = WIRE.MsgBody.MsgBodyObject_;
                        break;

                    case JmsBodyType.Stream: typeId = WIRE.MsgBody.MsgBodyStream_;
                        break;

                    case JmsBodyType.Text: typeId = WIRE.MsgBody.MsgBodyText_;
                        break;

                    default: typeId = WIRE.MsgBody.MsgBodyNull_;
                        break;
                }

                jmo_.SetChoiceField(WIRE.MsgStruc.MsgBodyEncoding, typeId);
            }
        }

        /// <summary>
        /// Derive JMSType and JMSReplyTo from the HIERARCHY folder's
        /// contents.
        /// </summary>
        internal void SetDerivedJmsFields()
        {
            // When the reply-to discriminator is omitted, reply-to is explicitly cleared. When the
            // message discriminator is omitted, JMSType is filled from DerivedJmsType.
            if (jmo_.GetChoiceField(WIRE.MsgStruc.ReplyToDiscriminatorEncoding) == WIRE.MqStrEnc.MqStrOmit_)
                JmsReplyTo = null;

            if (jmo_.GetChoiceField(WIRE.MsgStruc.MsgDiscriminatorEncoding) == WIRE.MqStrEnc.MqStrOmit_)
                JmsType = DerivedJmsType;
        }


        /// <summary> Set the discriminator to a string which may contain characters which are
        /// prohibited in JMSType.
        /// </summary>
        public string UncheckedDiscriminator
        {
            set
            {
                // This writes to field index 4 directly, bypassing any checks the Discriminator
                // setter applies.
                jmo_.SetField(4, value);
            }
        }

        public string UncheckedReplyDiscriminator
        {
            set
            {
                // A null value marks the reply-to discriminator as omitted instead of storing a
                // null string.
                if (value != null)
                {
                    jmo_.SetField(WIRE.MsgStruc.ReplyToDiscriminator, value);
                }
                else
                {
                    jmo_.SetChoiceField(WIRE.MsgStruc.ReplyToDiscriminatorEncoding,
                                        WIRE.MqStrEnc.MqStrOmit_);
                }
            }
        }

      


        public override PersistenceType JmsDeliveryMode
        {
            get
            {
                // Return the JMS Delivery Mode
                PersistenceType jmsDeliveryMode = PersistenceType.NonPersistent;
                // The message is reported as persistent only when both the persistence choice and
                // the legacy persistence choice are present; otherwise it defaults to
                // non-persistent.
                if (jmo_.GetChoiceField(WIRE.MsgStruc.Persistence) != WIRE.MqStrEnc.MqStrOmit_ &&
                    jmo_.GetChoiceField(WIRE.MsgStruc.LegacyPersistence) != WIRE.MqStrEnc.MqStrOmit_)
                {
                    if (jmo_.GetBooleanField(WIRE.PropertyDescriptor.PropertyDescriptorPersistent))
                    {
                        jmsDeliveryMode = PersistenceType.Persistent;
                    }
                }

                return jmsDeliveryMode;
            }

            set
            {
                if (tc.DebugEnabled) { Tr.Debug(tc, "JmsDeliveryMode.set: JmsDeliveryMode to " + value); }

                // Both persistence flags are written, so the pair stays consistent for the
                // getter's check.
                bool persistence = (value == PersistenceType.Persistent);
                jmo_.SetBooleanField(
                  WIRE.PropertyDescriptor.PropertyDescriptorPersistent,
                  persistence
                );
                jmo_.SetBooleanField(
                  WIRE.PropertyDescriptor.PropertyDescriptorLegacyInputPersistent,
                  persistence
                );

            }
        }

        /// <summary>
        /// This property is to allow a JMS message to query if the JMS Expiration
        /// value is set.
        /// </summary>
        public bool IsJmsExpirationSet
        {
            // Always returns true, whatever the stored expiration is.
            get{ return true; }
        }

        public virtual long JmsExpiration
        {
            get { return (long)jmo_.GetField(WIRE.MsgStruc.MsgExpiration); }
            set { jmo_.SetField(WIRE.MsgStruc.MsgExpiration, value); }
        }

        /// <summary> JMS Destination
        /// </summary>
        /// <value>destination as byte[]
        /// </value>
        public override byte[] JmsDestination
        {
            get
            {
                return base.JmsDestination;
            }

            set
            {
                // The destination is held in the discriminator as UTF-8 text, so a null value
                // clears the discriminator.
                Discriminator = (value == null) ? null
                    : utf8Encoder_.GetString(value);
            }
        }

        /// <summary> Gets/Sets value of JmsReplyTo
        /// </summary>
        /// <value> 	reply to as byte[]
        /// </value>
        public override byte[] JmsReplyTo
        {
            get
            {
                // The value is returned only while the encoding choice is the string variant. Once
                // the reply-to is omitted, this returns null even if stale text remains.
                if (jmo_.GetChoiceField(WIRE.MsgStruc.ReplyToDiscriminatorEncoding) == WIRE.MqStrEnc.MqStrString_)
                {
                    string repTo = (string)jmo_.GetField(WIRE.MsgStruc.ReplyToDiscriminator);

                    if (repTo != null)
                    {
                        return utf8Encoder_.GetBytes(repTo);
                    }
                }

                return null;
            }


            set
            {
                if (value != null)
                {
                    string repTo = utf8Encoder_.GetString(value);
                    jmo_.SetField(WIRE.MsgStruc.ReplyToDiscriminator, repTo);
                }
                else
                {
                    jmo_.SetChoiceField(WIRE.MsgStruc.ReplyToDiscriminatorEncoding,
                      WIRE.MqStrEnc.MqStrOmit_);
                }

            }
        }

        /// <summary> JMS Timestamp. 0 if no timestamp is present.
        /// </summary>
        public override long Timestamp
        {
            get
            {
                long timestamp = 0L;
                // Returns 0 when the JMS timestamp is not encoded as present.
                if (jmo_.GetChoiceField(WIRE.MsgStruc.JMSTimeStampEncoding) ==
                    WIRE.MqStrEnc.MqStrString_)
                {
                    timestamp = jmo_.GetLongField(WIRE.MsgStruc.JMSTimestamp);
                }
                return timestamp;
            }
            set
            {
                // Both the sender timestamp and the JMS timestamp are set to the same value.
                jmo_.SetLongField(WIRE.MsgStruc.senderTimestamp, value);
                jmo_.SetLongField(WIRE.MsgStruc.JMSTimestamp, value);

            }
        }


        /// <summary>
        /// Getter for a Set of Strings naming the properties of this
        /// message.
        ///
        /// Note that the Set thus returned is just a copy of the live
        /// name attribute table - it has no link back to the actual attribute
        /// table or the message itself.
        /// </summary>
        /// <returns> Set naming the properties of this message</returns>
        public ISet PropertyNameSet { get { return NonSmokeAndMirrorsPropertyNameSet; } }

        public virtual void ClearBody()
        {
            jmo_.SetChoiceField(WIRE.MsgStruc.MsgBody, WIRE.MqStrEnc.MqStrOmit_);
        }


        public Object GetObjectProperty(String name)
        {
            return JmsPropertyMap[name];
        }

        public void SetObjectProperty(String name, Object value)
        {
            if (value != null)
            {
                // A null value removes the property, so a stored value is never null.
                SetNonNullProperty(name, value);
            }
            else
            {
                JmsPropertyMap.Remove(name);
            }
        }

        /// <summary>
        /// A method to set properties which we know cannot be null.
        /// </summary>
        /// <param name="name"> </param>
        /// <param name="value"></param>
        public void SetNonNullProperty(String name, Object value)
        {
            // Map chars to shorts
            if (value is char) value = (System.Int16)(char)value;
            JmsPropertyMap[name] = value;
        }

        /// <summary>
        /// Get the name set without any 'smoke and mirror' properties.  These special properties
        /// are things like JMSXUserID which should not show up when you use getPropertyNames on
        /// a normal JMS message.
        /// </summary>
        internal ISet NonSmokeAndMirrorsPropertyNameSet
        {
            get
            {
                // The set is a copy of the keys, so changing it does not affect the message.
                return new HashSet(JmsPropertyMap.Keys);
            }
        }

        /// <summary>
        /// Clear all property values, including
        /// the 'smoke and mirror' properties.
        /// </summary>
        public void ClearProperties()
        {
            JmsPropertyMap.Clear();
            // Clearing the map alone would not clear UserId, because UserId lives in a header
            // field and not in the map.
            ClearSmokeAndMirrorsProperties();
        }

        /// <summary>
        /// Checks whether a property value exists
        /// </summary>
        /// <param name="name"> property name</param>
        /// <returns>true if the property exists</returns>
        public bool PropertyExists(String name)
        {
            return JmsPropertyMap.Contains(name);
        }

        /// <summary>
        /// Internal routine to obtain the Map of JMS Properties.
        /// </summary>
        /// <remarks>
        /// <p>The map is created from the JMS Properties data field of the MFP payload
        /// the first time it is requested and is then kept, so that it is the one
        /// written into the MFP payload when the data fields are updated.
        /// If the payload holds no properties, an empty map is returned.</p>
        /// </remarks>
        /// <returns>the JMS properties map for this WmqiJmsMessageImpl.</returns>
        internal virtual System.Collections.IDictionary JmsPropertyMap
        {
            get
            {
                JsMsgMap map = null;
                // The map is built from the wire field at most once and then cached.
                // UpdateDataFields writes back only this cached instance.
                if (m_jmsPropertyMap == null)
                {
                    if (jmo_.GetChoiceField(WIRE.MsgStruc.JmsPropertiesEncoding) ==
                          WIRE.MqStrEnc.MqStrString_)
                    {
                        // Transfer MFP element tree from the JMS properties field
                        System.Collections.IList mlList;
                        mlList = (System.Collections.IList)jmo_.
                                 GetField(WIRE.MsgStruc.JmsProperties);

                        m_jmsPropertyMap = jmo_.CreateMsgMapFromTable(mlList, jmsPropertyValueAccessor,
                          WIRE.TypedPropertyEntry.Type, WIRE.TypedPropertyEntry.Value);

                        map = m_jmsPropertyMap;

                    }
                    else
                    {
                        // Build empty property map
                        m_jmsPropertyMap = new JsMsgMap(null, null);
                        map = m_jmsPropertyMap;
                    }
                }
                else
                {
                    map = m_jmsPropertyMap;
                }

                return map;
            }

        }

        //---------------------------------------------------------------------
        // IApiMessage methods
        //---------------------------------------------------------------------

        public override Object GetMessageProperty(String name)
        {
            Object returnValue = null;
            
            if (tc.EntryEnabled) { Tr.Entry(tc, "GetMessageProperty", name); }
            
            if(name != null)
            {
                returnValue = GetJMSProperty(name, false);
            }
            if (tc.EntryEnabled) { Tr.Exit(tc, "GetMessageProperty"); }
            
            return returnValue;
        }

        public override void SetMessageProperty(String name, Object item)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "SetMessageProperty", name); }
            
            if (name != null)
            {
                // A null item deletes the property, so the same reserved-name rules and exceptions
                // apply.
                if (item != null)
                {
                    SetJMSProperty(name, item);
                }
                else
                {
                    DeleteMessageProperty(name);
                }
            }
            if (tc.EntryEnabled) { Tr.Exit(tc, "SetMessageProperty"); }
            
        }

        public override void DeleteMessageProperty(String name)
        {
            // A key may be passed in as null. Nothing is deleted
            // in this case and no exception is thrown.

            if (tc.EntryEnabled) { Tr.Entry(tc, "DeleteMessageProperty", name); }
            
            if (name != null)
            {
                DeleteJMSProperty(name);
            }

            if (tc.EntryEnabled) { Tr.Exit(tc, "DeleteMessageProperty"); }
        }

        public override void ClearMessageProperties()
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "ClearMessageProperties"); }
            
            // Delete stored true JMS properties
            JmsPropertyMap.Clear();

            // Delete smoke and mirrors properties
            ClearSmokeAndMirrorsProperties();

            // Setting the JMSType property to null in order to be consistent with the
            // JMS signature
            JmsType = null;

            if (tc.EntryEnabled) { Tr.Exit(tc, "ClearMessageProperties"); }
        }

        public override Object GetUserProperty(String name)
        {
            if (name != null)
            {
                return GetJMSProperty(name, false);
            }
            else
                return null;
        }

        /// <summary> Sets value of a user defined property. These properties are
        /// normally settable from an IMSMessage via SetObjectProperty()
        /// This overridden method allows access to the setting of JMS
        /// properties, ie, it sets the JMS pub/sub message properties.
        /// Such properties are also accessible from the IMSMessage via
        /// GetObjectProperty().
        /// </summary>
        /// <param name="name"> The name of the user property to be set</param>
        /// <param name="item"> The value to be set</param>
        public override void SetUserProperty(String name, Object item)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "SetUserProperty", name); }
            
            // No null check is made here. A null name throws from SetJMSProperty.
            SetJMSProperty(name, item);
            
            if (tc.EntryEnabled) { Tr.Exit(tc, "SetUserProperty"); }
        }

        public override bool UserPropertyExists(String name)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "UserPropertyExists", name); }
                        
            bool returnValue = false;

            if (name != null)
            {
              if (JmsPropertyMap.Contains(name))
                    returnValue = true;
            }

            if (tc.EntryEnabled) { Tr.Exit(tc, "UserPropertyExists", returnValue); }
            
            return returnValue;
        }


        /// <summary> Get the value of a JMS artificial property. The 'forMatching'
        /// is an optimisation: When true, we just a reference to our stored
        /// byte[]s - callers must NOT attempt to change the contents. When
        /// false, we make a copy which the caller may update.
        /// <p/>
        /// </summary>
        /// <param name="name">  Name of the property to be got.
        /// </param>
        /// <param name="forMatching"> True if GetJMSProperty called via match
        /// operation.
        /// <p/>
        /// </param>
        /// <returns> The value of the named artificial property.
        /// </returns>
        internal Object GetJMSProperty(String name, Boolean forMatching)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "GetJMSProperty", name); }
            
            int nameLength;
            Object value = null;


            // Is the property name valid?
            // Quickly eliminate all probable User Property names.
            if ((name.Length < JMS_LENGTH) || (name.StartsWith(JMS_PREFIX) == false))
            {
                return JmsPropertyMap[name];
            }

            // We know the name begins with JMS. Is it a JMSX or JMS_IBM name?
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
            {
                // Yes the name contains JMSX at the start
                nameLength = name.Length - JMSX_LENGTH;

                // Matching starts after the four-character "JMSX" prefix and compares the
                // remaining nameLength characters. The comparison only succeeds when the lengths
                // agree exactly, so "JMSXAppIDx" does not match "JMSXAppID".
                if (RegionMatches(name, JMSX_LENGTH, "JMSXDeliveryCount", JMSX_LENGTH, nameLength))
                {
                    value = JmsXDeliveryCount;
                }

                else if (RegionMatches(name, JMSX_LENGTH, "JMSXAppID", JMSX_LENGTH, nameLength))
                {
                    value = JmsXAppId;
                }

                else if (RegionMatches(name, JMSX_LENGTH, "JMSXUserID", JMSX_LENGTH, nameLength))
                {
                    value = UserId;
                }

                // When the user sets a JMSX property that can't actually be set,
                // we need to retrieve it from the JmsProperties
                else
                {
                    value = JmsPropertyMap[name];
                }

            }

            else if ((name.Substring(JMS_LENGTH)).StartsWith(JMS_IBM_EXTRA_PREFIX))
            {
                // Yes the name contains JMS_IBM_ at the start

                if (String.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0)
                {
                    // Yes the name contains Report_ at the start
                    nameLength = name.Length - REPORT_OFFSET;

                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, nameLength))
                    {
                        value = ReportExpiry;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, nameLength))
                    {
                        value = ReportException;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, nameLength))
                    {
                        value = ReportCOA;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, nameLength))
                    {
                        value = ReportCOD;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, nameLength))
                    {
                        value = ReportPAN;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, nameLength))
                    {
                        value = ReportNAN;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, nameLength))
                    {
                        value = ReportPassMsgId;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, nameLength))
                    {
                        value = ReportPassCorrelId;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, nameLength))
                    {
                        value = ReportDiscardMsg;
                    }
                }

                else
                {
                    nameLength = name.Length - JMS_IBM_LENGTH;

                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionReason", JMS_IBM_LENGTH, nameLength))
                    {
                        value = ExceptionReason;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionTimestamp", JMS_IBM_LENGTH, nameLength))
                    {
                        value = ExceptionTimestamp;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionMessage", JMS_IBM_LENGTH, nameLength))
                    {
                        value = ExceptionMessage;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, nameLength))
                    {
                        value = ReportFeedback;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_System_MessageID", JMS_IBM_LENGTH, nameLength))
                    {
                        value = SystemMessageId;
                    }

                    // When the user sets a JMS_IBM property that can't actually be set,
                    // we need to retrieve it from the JmsProperties
                    else
                    {
                        value = JmsPropertyMap[name];
                    }
                }
            }
            else
            {  // Yes the name is just JMS at the start

                nameLength = name.Length - JMS_LENGTH;

                // Do same compare using parts of the strings
                if (RegionMatches(name, JMS_LENGTH, "JMSDestination", JMS_LENGTH, nameLength))
                {
                    value = JmsDestination;
                    // When the value is not being used for matching, a copy is returned, so a
                    // caller that changes the array does not alter the message. When forMatching
                    // is true, the stored array is returned directly and must not be changed.
                    if (value != null && !forMatching)
                    {
                        byte[] buf = (byte[])value;
                        byte[] copy = new byte[buf.Length];
                        Array.Copy(buf, 0, copy, 0, buf.Length);
                        value = copy;
                    }
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSDeliveryMode", JMS_LENGTH, nameLength))
                {
                    value = JmsDeliveryMode;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSMessageID", JMS_LENGTH, nameLength))
                {
                    value = ApiMessageId;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSTimestamp", JMS_LENGTH, nameLength))
                {
                    value = Timestamp;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSExpiration", JMS_LENGTH, nameLength))
                {
                    value = JmsExpiration;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSRedelivered", JMS_LENGTH, nameLength))
                {
                    value = JmsRedelivered;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSPriority", JMS_LENGTH, nameLength))
                {
                    value = Priority;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSReplyTo", JMS_LENGTH, nameLength))
                {
                    value = JmsReplyTo;
                    if (value != null && !forMatching)
                    {
                        byte[] buf = (byte[])value;
                        byte[] copy = new byte[buf.Length];
                        Array.Copy(buf, 0, copy, 0, buf.Length);
                        value = copy;
                    }
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSCorrelationID", JMS_LENGTH, nameLength))
                {
                    value = CorrelationId;
                }

                else if (RegionMatches(name, JMS_LENGTH, "JMSType", JMS_LENGTH, nameLength))
                {
                    value = JmsType;
                }
            }

            if (tc.EntryEnabled) { Tr.Exit(tc, "GetJMSProperty", value); }

            return value;
        }


        /// <summary> Set the value of a JMS artificial property.
        ///
        ///  Names not starting with "JMS" are stored in the property map. Names
        ///  starting with "JMS" must be one of the settable JMSX or JMS_IBM
        ///  properties or JMSType, otherwise an ArgumentException is thrown.
        /// </summary>
        /// <param name="name">  Name of the property to be set.
        /// </param>
        /// <param name="val">       The value of the named artificial property.
        /// </param>
        internal void SetJMSProperty(String name, Object val)
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "SetJMSProperty", name, val ); }
            
            int eleventhCharIndex;
            

            if ((name.Length < JMS_LENGTH) || (name.StartsWith(JMS_PREFIX) == false))
            {
                // Can't be an artificial property so just set it
                JmsPropertyMap[name] = val;
            }
            else
            {
                if (name[3] == JMSX_EXTRA_PREFIX)
                {
                    // The set check runs before any assignment, so a rejected name never writes
                    // anything.
                    if (!SETTABLE_JMSX.Contains(name))
                    {
                        throw new ArgumentException(name);
                    }
                    if (name.Equals("JMSXAppID"))
                    {
                        JmsXAppId = (string)val;
                    }
                    // This is a separate if, not an else-if, so after JMSXAppID sets JmsXAppId,
                    // the else branch below also stores it in the property map.
                    if (name.Equals("JMSXUserID"))
                    {
                        UserId = (string)val;
                    }
                    else
                    {
                        JmsPropertyMap[name] = val;
                    }
                }
                else if ((name.Substring(JMS_LENGTH)).StartsWith(JMS_IBM_EXTRA_PREFIX))
                {
                    if (!SETTABLE_JMS_IBM.Contains(name))
                    {
                        throw new ArgumentException(name);
                    }
                    // Check if it is one of the artificial properties by doing string compares
                    // on the body of the name.

                    if (String.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0)
                    {
                        // Yes the name contains Report_ at the start

                        eleventhCharIndex = name.Length - REPORT_OFFSET;

                        if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, eleventhCharIndex))
                        {
                            // The casts require the boxed type to match exactly: the first four
                            // report options take byte values and the rest take Boolean. Any other
                            // boxed type throws InvalidCastException.
                            ReportExpiry = (byte)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportCOA = (byte)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportCOD = (byte)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportException = (byte)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportPAN = (Boolean)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportNAN = (Boolean)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportPassMsgId = (Boolean)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportPassCorrelId = (Boolean)val;
                        }

                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, eleventhCharIndex))
                        {
                            ReportDiscardMsg = (Boolean)val;
                        }
                    }
                    else
                    {
                        // JMS_IBM_Feedback is the only non-report name written to a header field.
                        // Every other settable JMS_IBM name is stored in the map.
                        eleventhCharIndex = name.Length - JMS_IBM_LENGTH;

                        // Do same compare using parts of the strings

                        // Can't set an ExceptionReason, ExceptionMessage or an ExceptionTimestamp.
                        // These properties are for read only.
                        if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, eleventhCharIndex))
                        {
                            ReportFeedback = (byte)val;
                        }
                        else
                        {
                            // This is not a special 'JMS_IBM_Report' property.  Simply set it in the
                            // property map.
                            JmsPropertyMap[name] = val;
                        }
                    }
                }

                else if (name == "JMSType")
                {
                    JmsType = (string)val;
                }

                else
                {
                    throw new ArgumentException(name);
                }

            }
            if (tc.EntryEnabled) { Tr.Exit(tc, "SetJMSProperty"); }
        }

        /// <summary> Deletes a JMS artificial property.
        /// </summary>
        /// <param name="name">  Name of the property to be deleted.
        /// </param>
        private void DeleteJMSProperty(String name)
        {
            // Removal follows the same reserved-name rules as SetJMSProperty, so a JMS-prefixed
            // name outside the settable sets throws instead of being ignored.
            if (tc.EntryEnabled) { Tr.Entry(tc, "DeleteJMSProperty", name); }
            
            // This test uses <=, unlike the getter and setter, so the bare name "JMS" is treated
            // as a user property and never indexes past the end of the string.
            if ((name.Length <= JMS_LENGTH) || (name.StartsWith(JMS_PREFIX) == false))
            {
                // Can't be an artificial property so just remove it
                JmsPropertyMap.Remove(name);
            }
            else if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
            {
                if (!SETTABLE_JMSX.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                if (name.Equals("JMSXAppID"))
                {
                    JmsXAppId = null;
                }
                else if (name.Equals("JMSXUserID"))
                {
                    // JMSXUserID lives in the UserId header, so deleting it resets that
                    UserId = null;
                }
                else
                {
                    JmsPropertyMap.Remove(name);
                }
            }
            else if ((name.Substring(JMS_LENGTH)).StartsWith(JMS_IBM_EXTRA_PREFIX))
            {
                if (!SETTABLE_JMS_IBM.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                // Simply remove it from the
                // property map.
                JmsPropertyMap.Remove(name);
            }

            else if (name == "JMSType")
            {
                JmsType = null;
            }

            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled) { Tr.Exit(tc, "DeleteJMSProperty"); }
        }


        /// <summary> Clear the 'smoke and mirror' properties.  These are things like JMSXUserID which
        /// should not show up as properties when getPropertyNames is
        /// called on a normal JMS message.
        /// </summary>
        internal void ClearSmokeAndMirrorsProperties()
        {
            // UserId is the only such property cleared here.
            UserId = null;
        }

        private Boolean IsValidForJms(Object obj)
        {
            // The decimal type is excluded even though it is a value type.
            if (obj is String || obj is Boolean || obj is System.ValueType &&
                !(obj is System.Decimal) && !(obj is decimal))
            {
                return true;
            }
     
            return false;
        }


        /// <summary>Tests if this string region matches any other
        /// </summary>
        /// <param name="str1">One string
        /// </param>
        /// <param name="offset1">Start point for test on first string
        /// </param>
        /// <param name="str2">Other string
        /// </param>
        /// <param name="offset2">Start point for test on other string
        /// </param>
        /// <param name="count">Number of characters to test
        /// </param>
        /// <returns>true if there is a match
        /// </returns>
        private Boolean RegionMatches(String str1, int offset1, String str2, int offset2, int count)
        {
            if (str1 == null || str2 == null)
            {
                return false;
            }

            // A region that runs past the end of either string counts as a mismatch rather than an
            // error, so a name longer than the candidate is simply rejected.
            if ((str1.Length < (offset1 + count)) || (str2.Length < (offset2 + count)))
            {
                return false;
            }

            // Can't use ++ve/-ve values - must return boolean
            return (str1.Substring(offset1, count)).Equals(
              str2.Substring(offset2, count));
        }

        /// <summary> Gets or sets the value of JMS artificial property JMSType.
        /// </summary>
        /// <value> 	The message's JMSType.
        /// </value>
        public virtual String JmsType
        {
            get
            {
                int enc = jmo_.GetChoiceField(WIRE.MsgStruc.MsgDiscriminatorEncoding);
                if (enc == WIRE.MqStrEnc.MqStrString_)
                {
                    // Returns null unless the discriminator encoding is the string variant.
                    return (String)jmo_.GetField(WIRE.MsgStruc.MessageDiscriminator);
                }
                return null;
            }
            set
            {
                jmo_.SetField(WIRE.MsgStruc.MessageDiscriminator, value);
            }
        }

        /// <summary>
        /// Gets/sets the value of JmsRedelivered
        /// </summary>
        public virtual Boolean JmsRedelivered
        {
            get { return jmo_.GetBooleanField(WIRE.MsgStruc.JMSRedelivered); }
            set { jmo_.SetBooleanField(WIRE.MsgStruc.JMSRedelivered, value); }
        }

        public override int RedeliveredCount
        {
            get
            {
                // Only a boolean is stored, so any redelivery reads back as a count of 1.
                if (!JmsRedelivered)
                {
                    return 0;
                }

                return 1;
            }
            set
            {
                // Any non-zero count, including a negative one, sets the redelivered flag.
                JmsRedelivered = (value == 0) ? false : true;
            }
        }

        /// <summary> Gets and sets the correlation ID as a string.
        ///
        /// <p>A value starting with "ID:" must be followed by a hex string; it is
        /// stored in lower case.</p>
        /// <exception cref="ArgumentException">The value starts with "ID:" but is
        /// not followed by a valid hex string.</exception>
        /// </summary>
        /// <value> 	correlation id
        /// </value>
        public override string CorrelationId
        {
            get
            {
                if (tc.EntryEnabled) { Tr.Entry(tc, "CorrelationId.get_()"); }
                
                String correlId = null;
                if (jmo_.GetChoiceField(WIRE.MsgStruc.JMSCorrelationIDEncoding) ==
                    WIRE.MqStrEnc.MqStrString_)
                {
                    correlId = (String)jmo_.GetField(WIRE.MsgStruc.JMSCorrelationID);
                }

                if (tc.DebugEnabled) { Tr.Debug(tc, "CorrelationId.get_(): Returning: " + correlId); }
                
                if (tc.EntryEnabled) { Tr.Exit(tc, "CorrelationId.get_()"); }
                
                return correlId;
            }
            set
            {
                if (tc.EntryEnabled) { Tr.Entry(tc, "CorrelationId.set_()"); }
                
                if (tc.DebugEnabled) { Tr.Debug(tc, "CorrelationId.set_(): value = " + value); }
               
                try
                {
                    // Convert string to lower case unless invalid
                    if (value != null && value.StartsWith(ID_STRING))
                    {
                        /*All lower case set flag*/
                        bool noUpperCase = false;

                        /* Check if we are hex
                         * Length not odd or ending ID:
                         */
                        int cidLen = value.Length;

                        // "ID:" is three characters, so an even total length means an odd number
                        // of hex digits after the prefix, which cannot form whole bytes. For
                        // example "ID:0a1" has length 6 and is rejected, while "ID:0a1b" has
                        // length 7 and is kept.
                        if (cidLen % 2 == 0)
                        {
                            string badHex = nls.FormatResString("BAD_HEX_STRING_CWSIF0191", value);

                            if (tc.DebugEnabled) { Tr.Debug(tc, "CorrelationId.set_() : " + badHex); }

                            throw new ArgumentException(badHex);
                        }
                        /* Check each character is hex and look for upper case */
                        for (int i = 3; i < cidLen; i++)
                        {
                            // Only indices 3 onward are checked, so the "ID:" prefix itself is
                            // never tested as hex; each character is parsed on its own, so any
                            // single base-16 digit in either case passes.
                            char chr = value.ToCharArray()[i];
                            // Test char to see if it is valid using system funciton
                            try
                            {
                                System.Convert.ToInt32(chr.ToString(),16);
                            }
                            // If we got an error, then it is an invalid hex character
                            catch (System.Exception)
                            {
                                string badHex = nls.FormatResString("BAD_HEX_STRING_CWSIF0191", value);

                                if (tc.DebugEnabled) { Tr.Debug(tc, "CorrelationId.set_(): " + badHex); }
                                throw new ArgumentException(badHex);
                            }

                            if (char.IsUpper(chr))
                            {
                                noUpperCase = true;
                            }

                        }
                        /* Convert to lower case convert ID, otherwise leave it
                         */
                        if (noUpperCase)
                        {
                            // The value is rebuilt from the prefix plus the lower-cased tail, so
                            // "ID:0A1B" is stored as "ID:0a1b" and the prefix keeps its own case.
                            value = ID_STRING + value.Substring(3).ToLower();
                        }
                    }

                    // Whether we've converted it to lower case, or it doesn't start with
                    // 'ID:' we're going to set this value.
                    if (value != null)
                    {
                        jmo_.SetField(WIRE.MsgStruc.JMSCorrelationID, value);
                    }
                    else
                    {
                        jmo_.SetField(WIRE.MsgStruc.JMSCorrelationIDEncoding,
                          WIRE.MqStrEnc.MqStrOmit_);
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) { Tr.Exit(tc, "CorrelationId.set_()"); }
                }

            }
        }
        public override Byte[] CorrelationIdAsBytes
        {
            get
            {
                if (tc.EntryEnabled) { Tr.Entry(tc, "CorrelationIdAsBytes.get_()"); }
                
                string cid = CorrelationId;
                
                byte[] returnBytes;

                // Get bytes from UTF-8 or hex string

                if (cid == null)
                {
                    returnBytes = null;
                }
                else if (cid.StartsWith(ID_STRING))
                {

                    // Return inner format (as hex string) as binary
                    // bytes. These will be most correct for comparison
                    // with the corresponding get...() method.

                    returnBytes = HexString.HexToBin(cid, JMS_LENGTH);
                }
                else
                {
                    // We use UTF-8 to match the previous codepoint -
                    // all codepoints which use pairs of 16-bit
                    // characters will be *sent* incorrectly as
                    // they'll be sent as 6 bytes when 4 would be
                    // enough. Unfortunately we can't do much about it!

                    try
                    {
                        // Strings without the "ID:" prefix are returned as their UTF-8 bytes and
                        // are not hex-decoded.
                        returnBytes = utf8Encoder_.GetBytes(cid);
                    }
                    catch (ArgumentException)
                    {
                        // We don't expect this anymore - but putting this catch block in
                        // just in case something untoward occurs. If it does, we send the value
                        // out as a pair of ASCII chars for each UTF-16 value.

                        returnBytes = new Byte[cid.Length * 2];
                        for (int i = 0; i < cid.Length; i++)
                        {
                            char c = cid[i];
                            Int32 intChar = System.Convert.ToUInt16(c);
                            returnBytes[i] = (byte)(intChar & 0xff);
                            returnBytes[i + 1] = (byte)((intChar & 0xff00) >> 8);
                        }
                    }
                }

                if (tc.EntryEnabled) { Tr.Exit(tc, "CorrelationIdAsBytes.get_()"); }
                
                return returnBytes;
            }
            set
            {
                // Create string from binary value, in form "ID:...".
                // We must follow hex rules by using uppercase chars.

                String stringVal = null;
                if (value != null)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // BinToHex writes the bytes as hex into the builder. The result then goes
                    // through the CorrelationId setter, which lower-cases any upper-case digits,
                    // so bytes {0x0A, 0x1B} are stored as "ID:0a1b".
                    HexString.BinToHex(value, 0, value.Length, sb);
                    stringVal = ID_STRING + sb.ToString();
                }

                // A null byte array gives a null string here, and the setter then marks the
                // correlation id as omitted instead of storing a value.
                CorrelationId = stringVal;
            }
        }

        /// <summary>
        /// The format is held in the same discriminator field as JMSType, so setting Format
        /// overwrites JmsType.
        /// </summary>
        [Obsolete]
        override public string Format
        {
            get
            {
                return this.JmsType;
            }
            set
            {
                this.JmsType = value;
            }
        }


        public void SetJmsXAppId(String value)
        {

        }
        
        /// <summary>
        /// Populate the wire level fields ready for serialisation.
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            // Call the base class first
            base.UpdateDataFields();

            // If the Map (our convenient structure for all property keys/values) exists
            // and has changed, then we need to write it back into the MFP structure
            if (m_jmsPropertyMap != null)
            {
                // The properties field is rewritten only when the cached map has changed, so
                // messages whose properties were never modified keep their original wire list.
                if (m_jmsPropertyMap.IsChanged)
                {
                    jmo_.SetSimpleTypeMapField(m_jmsPropertyMap, jmsPropertyValueAccessor,
                              WIRE.MsgStruc.JmsProperties, 0);
                }
            }

        }


    } // End of class WmqiJmsMessageImpl
} // End of namespace IBM.XMS.Formats.MFP.WMQI
