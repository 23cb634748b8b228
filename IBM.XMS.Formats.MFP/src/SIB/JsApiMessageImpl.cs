/*
 * Gives a message one name-keyed property interface over values held in a header part (Hdr2) and
 * an API part (Api). The public get, set and delete calls dispatch on the name prefix: "user."
 * names go to user properties, "SI_" names go to report, exception and routing fields, and "JMS"
 * names go to JMS system properties. Some of those system properties live in dedicated fields and
 * the rest in a lazily built map. Four maps wrap parallel key and value lists read from the API
 * part on first use, and edits stay in the maps until UpdateDataFields writes the changed ones
 * back. The transportVersion user property is kept in a header choice field instead of in either
 * user map.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// Abstract, with property handling layered on the inherited header accessors (Hdr2, Api, the
    /// Report and Exception properties, the identity fields) that it reads and writes.
    /// </summary>
    internal abstract class JsApiMessageImpl : JsApiHdrsImpl, IJsApiMessage
    {
        // SIB serialization version
        private const long serialVersionUID = 1L;

        private const string ID_STRING = "ID:";

        /// <summary>
        /// Marks a user property in the generic accessors; it is stripped before the user maps are
        /// consulted, so "user.color" is stored and looked up as "color".
        /// </summary>
        private const string USER_PREFIX = "user.";
        /// <summary>
        /// SI_ names are split into the three-character SI_ prefix followed by Report or Exception;
        /// the lengths derived from these strings give the offsets used for suffix matching.
        /// </summary>
        private const string SI_PREFIX = "SI_";
        private const string SI_REPORT = "Report";
        private const string SI_EXCEPTION = "Exception";

        // A header of JMSxxx is known as a "JMS system property" and is different from a "user property".
        // A JMS-defined system property will start with JMS (e.g. JMSXAppID, JMSType, JMSPriority...)
        // JMS_IBM_ is reserved for extra messaging system properties - e.g. WMQ uses this..
        internal const string JMS_PREFIX = "JMS";
        /// <summary>
        /// Length of "JMS"; the character at this index decides whether a name is a JMSX property.
        /// </summary>
        internal const int JMS_LENGTH = 3;
        /// <summary>
        /// Compared against name[3]: "JMSXAppID" has X there, "JMSType" has T.
        /// </summary>
        internal const char JMSX_EXTRA_PREFIX = 'X';
        /// <summary>
        /// Length of "JMSX", the index where JMSX names are compared, e.g. "AppID" in "JMSXAppID".
        /// </summary>
        internal const int JMSX_LENGTH = 4;
        /// <summary>
        /// Tested against the text after "JMS", so "JMS_IBM_Format" qualifies and "JMSType" does
        /// not.
        /// </summary>
        internal const string JMS_IBM_EXTRA_PREFIX = "_IBM_";
        /// <summary>
        /// Length of "JMS_IBM_", the index where the sub-name of such a property begins.
        /// </summary>
        internal const int JMS_IBM_LENGTH = 8;
        internal const string REPORT = "Report_";
        /// <summary>
        /// REPORT_LENGTH is 7, so REPORT_OFFSET is 8 + 7 = 15, the index just past
        /// "JMS_IBM_Report_"; for "JMS_IBM_Report_COA" the suffix compared is "COA".
        /// </summary>
        internal static readonly int REPORT_LENGTH = REPORT.Length;
        internal static readonly int REPORT_OFFSET = 8 + REPORT_LENGTH;

        // Field indices in the header and API parts of the message
        private const int HDR2_TRANSPORT_VERSION_VALUE = 55;
        /// <summary>
        /// Choice fields in the header part; unsetting them is how delete and clear reset the
        /// delivery count, expiration, COA and COD reports, and transportVersion.
        /// </summary>
        private const int HDR2_JMSX_DELIVERY_COUNT = 56;
        private const int HDR2_REPORT_EXPIRATION = 59;
        private const int HDR2_REPORT_COD = 60;
        private const int HDR2_REPORT_COA = 61;
        private const int HDR2_TRANSPORT_VERSION = 74;

        /// <summary>
        /// Each property list is stored as a pair of API fields, keys at one index and the matching
        /// values at the next; these four pairs back the four maps below.
        /// </summary>
        private const int API_JMS_SYS_PROPN_KEYS = 36;
        private const int API_JMS_SYS_PROPN_VALUES = 37;
        private const int API_JMS_MIXED_PROPN_KEYS = 38;
        private const int API_JMS_MIXED_PROPN_VALUES = 39;
        private const int API_NON_JMS_PROPN_KEYS = 40;
        private const int API_NON_JMS_PROPN_VALUES = 41;
        private const int API_SYSTEM_CONTEXT_KEYS = 42;
        private const int API_SYSTEM_CONTEXT_VALUES = 43;
        /// <summary>
        /// Report and feedback settings held in the API part; deleting one sets its choice to unset
        /// instead of storing a value.
        /// </summary>
        private const int API_REPORT_EXCEPTION = 51;
        private const int API_REPORT_PAN = 52;
        private const int API_REPORT_NAN = 53;
        private const int API_REPORT_PASSMSGID = 54;
        private const int API_REPORT_PASSCORRELID = 55;
        private const int API_REPORT_DISCARD = 56;
        private const int API_REPORT_FEEDBACK = 57;

        /// <summary>
        /// Values written to or compared with choice fields: 0 means the field holds no value, 1
        /// means it holds one.
        /// </summary>
        private const int CHOICE_UNSET = 0;
        private const int CHOICE_IS_SET = 1;

        /// <summary>
        /// Every trace call in the class is guarded by the matching enabled flag on this component,
        /// so the calls are skipped when tracing is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(JsApiMessageImpl), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

        /// <summary>
        /// SI_ is 3 characters, Report 6 and Exception 9, giving SI_REPORT_OFFSET 9 and
        /// SI_EXCEPTION_OFFSET 12, the indices where the text after "SI_Report" or "SI_Exception"
        /// starts.
        /// </summary>
        private static readonly int USER_PREFIX_LENGTH = USER_PREFIX.Length;
        private static readonly int SI_PREFIX_LENGTH = SI_PREFIX.Length;
        private static readonly int SI_REPORT_LENGTH = SI_REPORT.Length;
        private static readonly int SI_REPORT_OFFSET = SI_PREFIX_LENGTH + SI_REPORT_LENGTH;
        private static readonly int SI_EXCEPTION_LENGTH = SI_EXCEPTION.Length;
        private static readonly int SI_EXCEPTION_OFFSET = SI_PREFIX_LENGTH + SI_EXCEPTION_LENGTH;

        // Only JMSX AppID, UserID, GroupID and GroupSeq are settable
        private static readonly HashSet SETTABLE_JMSX = new HashSet(4);

        // JMS_IBM_Char_Encoding can be set - it's private to WMQ messages
        // JMS_IBM_Format can also be set - only when a broker type of message is received but for compliance reasons
        // we will allow it for all formats
        // JMS_IBM_MsgType is read-only for received messages
        private static readonly HashSet SETTABLE_JMS_IBM = new HashSet(18);

        /// <summary>
        /// The four maps are not serialized; after deserialization they are null and are rebuilt on
        /// first access from the lists held in the API part.
        /// </summary>
        [NonSerialized]
        private JsMsgMap jmsSystemPropertyMap;
        [NonSerialized]
        private JsMsgMap jmsUserPropertyMap;
        [NonSerialized]
        private JsMsgMap otherUserPropertyMap;
        [NonSerialized]
        private JsMsgMap systemContextMap;

        /// <summary>
        /// Fills the two settable-name sets once, before the type is first used; the JMS setters
        /// and deleters reject any JMSX or JMS_IBM_ name absent from them.
        /// </summary>
        static JsApiMessageImpl()
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/JsApiMessageImpl.cs, netClient, nn200, nn200-L140304 1.14.1.1");

            // Only JMSX AppID, UserID, GroupID and GroupSeq are settable
            SETTABLE_JMSX.Add("JMSXAppID");
            SETTABLE_JMSX.Add("JMSXUserID");
            SETTABLE_JMSX.Add("JMSXGroupID");
            SETTABLE_JMSX.Add("JMSXGroupSeq");

            // Eighteen JMS_IBM_ names may be set or deleted; the report names here are routed to
            // dedicated report fields, Feedback to the feedback field, and the rest land in the
            // JMS system property map.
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
        }

        /// <summary>
        /// Leaves all setup to the base default constructor; the maps stay null until first
        /// accessed.
        /// </summary>
        internal JsApiMessageImpl()
        {

        }

        /// <summary>
        /// Passes the flag on to JsApiHdrsImpl, where its meaning is defined.
        /// </summary>
        internal JsApiMessageImpl(int flag) : base(flag)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "<init>");

        }

        /// <summary>
        /// Builds the message over an existing JsMsgObject; its property lists are only read into
        /// maps when first accessed.
        /// </summary>
        internal JsApiMessageImpl(JsMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "<init>, inbound jmo_ ");
        }

        /// <summary>
        /// Lists names from the JMS-compatible user map first, then from the other user map. Unlike
        /// GetUserPropertyNames, it does not add transportVersion when that header field is set. A
        /// new list is returned, so the caller may change it without touching the maps.
        /// </summary>
        public virtual IList UserPropertyNames
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "getUserPropertyNames");

                ArrayList userPropertyNames =
                    new ArrayList(JmsUserPropertyMap.Keys);

                userPropertyNames.AddRange(OtherUserPropertyMap.Keys);

                if (tc.EntryEnabled) Tr.Exit(tc, "getUserPropertyNames", userPropertyNames);

                return userPropertyNames;
            }
        }

        /**
         * This is only called to find out whether we have a "transportVersion" user property or not.
         * There's special treatment of this property - don't use for any other purpose, as we can't guarantee
         * we'll still support it at subsequent releases.
         */
        protected bool IsTransportVersionSet
        {
            get
            {
                // Presence is recorded by the choice field, not the value field; only an explicit
                // CHOICE_IS_SET counts as present.
                return Hdr2.GetChoiceField(HDR2_TRANSPORT_VERSION) == CHOICE_IS_SET;
            }
        }

        protected object TransportVersion
        {
            get
            {
                // Reads the raw header value without checking the choice field, so callers test
                // IsTransportVersionSet first, as GetUserProperty does.
                return Hdr2.GetField(HDR2_TRANSPORT_VERSION_VALUE);
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "setTransportVersion", value);

                // Writes only the value field; SetUserProperty then drops any same-named entry
                // from the other user map, so only one copy exists.
                Hdr2.SetField(HDR2_TRANSPORT_VERSION_VALUE, value);

                if (tc.EntryEnabled) Tr.Exit(tc, "setTransportVersion");
            }
        }

        protected void ClearTransportVersion()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "clearTransportVersion");

            // Unsetting the choice is the whole delete; the value field is left as it was.
            Hdr2.SetChoiceField(HDR2_TRANSPORT_VERSION, CHOICE_UNSET);

            if (tc.EntryEnabled) Tr.Exit(tc, "clearTransportVersion");
        }

        /**
         * @return    Dictionary   The JMS system property Sys properties MSG_Sys_propn_keys and 
         * JMS_Sys_propn_keys
         */
        internal virtual IDictionary JmsSystemPropertyMap
        {
            get
            {
                // Built once from the API key and value lists and then cached. Later reads and
                // writes go to the map, and UpdateDataFields copies it back only when its
                // IsChanged flag is set.
                if (jmsSystemPropertyMap == null)
                {
                    IList systemPropertyKeys = (IList)Api.GetField(API_JMS_SYS_PROPN_KEYS);
                    IList systemPropertyValues = (IList)Api.GetField(API_JMS_SYS_PROPN_VALUES);

                    jmsSystemPropertyMap = new JsMsgMap(systemPropertyKeys, systemPropertyValues);
                }
                return jmsSystemPropertyMap;
            }
        }

        /**
         * @return    Dictionary   The JMS user property Sys properties MSG_Mixed_propn_keys and 
         * JMS_Mixed_propn_keys
         */
        internal virtual IDictionary JmsUserPropertyMap
        {
            get
            {
                // Holds user properties whose values passed IsValidForJms; it is built lazily and
                // written back in the same way as the system map.
                if (jmsUserPropertyMap == null)
                {
                    IList userPropertyKeys = (IList)Api.GetField(API_JMS_MIXED_PROPN_KEYS);
                    IList userPropertyValues = (IList)Api.GetField(API_JMS_MIXED_PROPN_VALUES);

                    jmsUserPropertyMap = new JsMsgMap(userPropertyKeys, userPropertyValues);

                }

                return jmsUserPropertyMap;
            }
        }

        /**
         * @return    Dictionary   We store the MSG_NonJMS_propn_keys 
         * Sys properties in a JsMsgMap.
         */
        internal virtual IDictionary OtherUserPropertyMap
        {
            get
            {
                if (otherUserPropertyMap == null)
                {
                    // Holds user properties whose values failed IsValidForJms, stored as returned
                    // by FlattenMapObject; GetUserProperty passes them back through
                    // RestoreMapObject.
                    IList userPropertyKeys = (IList)Api.GetField(API_NON_JMS_PROPN_KEYS);
                    IList userPropertyValues = (IList)Api.GetField(API_NON_JMS_PROPN_VALUES);

                    // Create a new map based on these 2, which will create the associations between them
                    otherUserPropertyMap = new JsMsgMap(userPropertyKeys, userPropertyValues);

                }

                return otherUserPropertyMap;
            }
        }

        /**
         * @return    Dictionary   We store the Sys properties MSG_system_context_keys  
         * in a JsMsgMap.
         */
        private IDictionary SystemContextMap
        {
            get
            {
                // Reached only through GetSystemContextItem and PutSystemContextItem, which both
                // reject a null name first.
                if (systemContextMap == null)
                {
                    IList systemContextKeys = (IList)Api.GetField(API_SYSTEM_CONTEXT_KEYS);
                    IList systemContextValues = (IList)Api.GetField(API_SYSTEM_CONTEXT_VALUES);

                    // Create a new map based on these 2, which will create the associations between them
                    systemContextMap = new JsMsgMap(systemContextKeys, systemContextValues);
                }

                return systemContextMap;
            }
        }

        /**
        *  Overrides the method in JsApiHdrsImpl to include sizing estimations for the property lists
        */
        protected override int GuessApproxLength
        {
            get
            {
                // Adds a crude 40 bytes per property key to the base estimate. Because the API
                // lists are read directly, edits still held only in a map are not counted until
                // UpdateDataFields has run. E.g. 3 mixed, 2 non-JMS and 0 system keys add 5 × 40 =
                // 200.
                int returnLength = base.GuessApproxLength;

                IList userPropertyKeys = (IList)Api.GetField(API_JMS_MIXED_PROPN_KEYS);
                IList otherUserPropertyKeys = (IList)Api.GetField(API_NON_JMS_PROPN_KEYS);
                IList jmsSystemPropertyKeys = (IList)Api.GetField(API_JMS_SYS_PROPN_KEYS);

                int upKeysAllocation = 0;
                // A list that is null counts as zero keys.
                if (userPropertyKeys != null)
                {
                    upKeysAllocation += userPropertyKeys.Count;
                }
                if (otherUserPropertyKeys != null)
                {
                    upKeysAllocation += otherUserPropertyKeys.Count;
                }
                if (jmsSystemPropertyKeys != null)
                {
                    upKeysAllocation += jmsSystemPropertyKeys.Count;
                }

                // Crude estimation
                returnLength += upKeysAllocation * 40;

                return returnLength;
            }
        }

        /**
    * Gets a message property by name.
    * Allowable types of value are :  Boolean, Byte, Double, Float, Int, Long, Short, String
    * @param name
    * @return
    */
        public object GetMessageProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetMessageProperty", name);

            Object returnObject = null;

            // A null name is not an error here: nothing is looked up and null is returned.
            if (name != null)
            {
                // Each name takes exactly one branch by prefix. "user.color" is looked up as
                // "color", and forMatching false means non-JMS values are restored rather than
                // returned in stored form.
                if (name.StartsWith(USER_PREFIX))
                {
                    String userName = name.Substring(USER_PREFIX_LENGTH);
                    returnObject = GetUserProperty(userName, false);
                }
                else if (name.StartsWith(SI_PREFIX))
                {
                    // The full name, prefix included, is passed on; with forMatching false only
                    // SI_Report and SI_Exception names are accepted, and any other SI_ name
                    // throws.
                    returnObject = GetSIProperty(name, false);
                }
                else if (name.StartsWith(JMS_PREFIX))
                {
                    // Covers plain JMS, JMSX and JMS_IBM_ names, distinguished inside
                    // GetJMSSystemProperty.
                    returnObject = GetJMSSystemProperty(name, false);
                }
                else
                {
                    // Any other prefix is rejected, with the name itself as the exception message.
                    throw new ArgumentException(name);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetMessageProperty");

            return returnObject;
        }

        /**
         * Sets a message property by name. A null value deletes the property.
         * @param   name the name of the property to set
         * @param   item the Object containing the property value
         * @throws  ArgumentException if the name is not a known or settable property
         */
        public void SetMessageProperty(String name, Object item)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageProperty", name);

            if (name != null)
            {
                // A null value is treated as a delete, so setting a property to null and calling
                // DeleteMessageProperty behave the same.
                if (item != null)
                {
                    if (name.StartsWith(USER_PREFIX))
                    {
                        // The user maps are keyed without the "user." prefix.
                        SetUserProperty(name.Substring(USER_PREFIX_LENGTH), item);
                    }
                    else if (name.StartsWith(SI_PREFIX))
                    {
                        // Only report SI_ properties can be set; SetSIProperty throws for any
                        // other SI_ name.
                        SetSIProperty(name, item);
                    }
                    else if (name.StartsWith(JMS_PREFIX))
                    {
                        // Only the JMSX and JMS_IBM_ names in the settable sets, and JMSType, are
                        // accepted.
                        SetJMSSystemProperty(name, item);
                    }
                    else
                    {
                        // An unknown prefix throws before any state changes.
                        throw new ArgumentException(name);
                    }
                }
                else // value is null
                {
                    DeleteMessageProperty(name);
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageProperty");
        }

        /**
         * Deletes a message property by name.
         */
        public void DeleteMessageProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteMessageProperty", name);

            // Null names are ignored, not rejected.
            if (name != null)
            {
                if (name.StartsWith(USER_PREFIX))
                {
                    String userPropName = name.Substring(USER_PREFIX_LENGTH);
                    DeleteUserProperty(userPropName);
                }
                else if (name.StartsWith(SI_PREFIX))
                {
                    // Only report SI_ names are deletable; for them a delete unsets the choice
                    // field.
                    DeleteSIProperty(name);
                }
                else if (name.StartsWith(JMS_PREFIX))
                {
                    DeleteJMSSystemProperty(name);
                }
                else
                {
                    throw new ArgumentException(name);
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteMessageProperty");
        }

        /**
         * @see javax.jms.Message#clearProperties()
         */
        public override void ClearMessageProperties()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearMessageProperties");

            // Clears the three property maps but leaves the system context map alone.
            JmsSystemPropertyMap.Clear();
            JmsUserPropertyMap.Clear();
            OtherUserPropertyMap.Clear();

            // Values held in header fields that appear as properties (delivery count, user id,
            // report options, feedback, transportVersion) are reset separately, because they are
            // not in any map.
            ClearSmokeAndMirrorsProperties();

            // Reset the JMSType field to its default
            JmsType = null;

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearMessageProperties");
        }

        /// <summary>
        /// A null name returns null without tracing; otherwise non-JMS values are restored before
        /// being returned.
        /// </summary>
        public Object GetUserProperty(String name)
        {
            if (name != null)
            {
                return GetUserProperty(name, false);
            }
            return null;
        }

        public void SetUserProperty(String name, Object item)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetUserProperty", name);

            if (name != null)
            {
                if (item != null)
                {
                    // Exact, case-sensitive comparison; "TransportVersion" is treated as an
                    // ordinary user property.
                    bool isTransportVersion = name == "transportVersion";

                    // If the object can go into the map, it's fine
                    if (IsValidForJms(item))
                    {
                        if (isTransportVersion)
                        {
                            // transportVersion with a JMS-compatible value goes to its header
                            // field and never into the JMS-compatible map.
                            TransportVersion = item;
                            OtherUserPropertyMap.Remove(name);
                        }
                        else
                        {
                            JmsUserPropertyMap[name] = item;
                            OtherUserPropertyMap.Remove(name);
                        }
                    }
                    // Otherwise it must be a user property, so flatten it
                    else
                    {
                        // Reached for decimals and for instances of classes such as lists; the
                        // name is then removed from the JMS-compatible map.
                        OtherUserPropertyMap[name] = FlattenMapObject(item);
                        JmsUserPropertyMap.Remove(name);
                    }
                }
                else // value is null
                {
                    DeleteUserProperty(name);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetUserProperty");
        }

        public void DeleteUserProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteUserProperty", name);

            if (name != null)
            {
                // transportVersion lives in the header only while its choice is set; otherwise it
                // may be a flattened entry in the other map.
                if (name == "transportVersion")
                {
                    if (IsTransportVersionSet)
                    {
                        ClearTransportVersion();
                    }
                    else
                    {
                        OtherUserPropertyMap.Remove(name);
                    }
                }
                else
                {
                    // The JMS-compatible map is tried first, and the other map is touched only
                    // when that lookup gave null. Because SetUserProperty keeps each name in one
                    // map, a single removal is enough.
                    Object jmsObj = JmsUserPropertyMap[name];
                    JmsUserPropertyMap.Remove(name);
                    // this was not a JMS property, check the other map
                    if (jmsObj == null)
                    {
                        OtherUserPropertyMap.Remove(name);
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteUserProperty");
        }

        public void ClearUserProperties()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearUserProperties");

            // Also unsets transportVersion, a user property kept outside the maps; the JMS system
            // map is left alone.
            JmsUserPropertyMap.Clear();
            OtherUserPropertyMap.Clear();

            ClearTransportVersion();

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearUserProperties");
        }

        public IList GetUserPropertyNames()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "getUserPropertyNames");

            // Builds a fresh list: JMS-compatible names, then other-map names, then
            // "transportVersion" last when its header choice is set.
            IList userPropertyNames = new ArrayList(JmsUserPropertyMap.Keys);

            IEnumerator otherProperties = OtherUserPropertyMap.Keys.GetEnumerator();

            while (otherProperties.MoveNext())
            {
                userPropertyNames.Add(otherProperties.Current);
            }

            if (IsTransportVersionSet)
            {
                userPropertyNames.Add("transportVersion");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UserPropertyNames", userPropertyNames);

            return userPropertyNames;
        }

        public bool UserPropertyExists(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UserPropertyExists", name);

            bool returnBool = false;

            if (name != null)
            {
                // transportVersion counts as present when its header choice is set; if it is not,
                // the maps are still checked, since a non-JMS transportVersion value is stored in
                // the other map.
                if (name == "transportVersion"
                    && IsTransportVersionSet)
                {
                    returnBool = true;
                }
                else if (JmsUserPropertyMap.Contains(name))
                {
                    returnBool = true;
                }
                else if (OtherUserPropertyMap.Contains(name))
                {
                    returnBool = true;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UserPropertyExists", returnBool);

            return returnBool;
        }

        public Object GetSystemContextItem(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetSystemContextItem", name);

            Object returnObj = null;

            // Unlike the property getters, a null name throws ArgumentException here instead of
            // returning null.
            if (name != null)
            {
                // Strings, bools and other value types were stored as they are by
                // PutSystemContextItem; anything else is taken to be flattened bytes and goes
                // through RestoreMapObject.
                returnObj = SystemContextMap[name];

                if (returnObj != null)
                {
                    if ((!(returnObj is string)) && (!(returnObj is System.ValueType)) && (!(returnObj is bool)))
                        returnObj = RestoreMapObject((byte[])returnObj);
                }
            }
            else
            {
                throw new ArgumentException("null");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetSystemContextItem", returnObj);

            return returnObj;
        }

        public virtual void PutSystemContextItem(String name, Object item)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PutSystemContextItem", name, item);

            if (name != null)
            {
                if (item != null)
                {
                    // Same split as for user properties: JMS-compatible values are stored directly
                    // and others in flattened form. With only one map there is nothing to remove
                    // elsewhere.
                    if (IsValidForJms(item))
                    {
                        SystemContextMap[name] = item;
                    }
                    else
                    {
                        SystemContextMap[name] = FlattenMapObject(item);
                    }
                }
                else // null value
                {
                    // A null item removes the entry, mirroring SetUserProperty.
                    SystemContextMap.Remove(name);
                }
            }
            else
            {
                throw new ArgumentException("null");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "PutSystemContextItem");
        }

        /**
         * Update the modified fields in the API part of the message.  This method is called when
         * setting the forwards routing path and when retrieving the JMO.
         */
        protected internal override void UpdateDataFields()
        {
            // The base fields are updated first. Then each map that has been built and has changed
            // writes its key and value collections back to its paired API fields. Maps never
            // accessed are still null and are skipped, so their API lists keep their original
            // contents.
            base.UpdateDataFields();

            if (jmsSystemPropertyMap != null && jmsSystemPropertyMap.IsChanged)
            {
                Api.SetField(API_JMS_SYS_PROPN_KEYS, jmsSystemPropertyMap.Keys);
                Api.SetField(API_JMS_SYS_PROPN_VALUES, jmsSystemPropertyMap.Values);
            }

            if (jmsUserPropertyMap != null && jmsUserPropertyMap.IsChanged)
            {
                Api.SetField(API_JMS_MIXED_PROPN_KEYS, jmsUserPropertyMap.Keys);
                Api.SetField(API_JMS_MIXED_PROPN_VALUES, jmsUserPropertyMap.Values);
            }

            if (otherUserPropertyMap != null && otherUserPropertyMap.IsChanged)
            {
                Api.SetField(API_NON_JMS_PROPN_KEYS, otherUserPropertyMap.Keys);
                Api.SetField(API_NON_JMS_PROPN_VALUES, otherUserPropertyMap.Values);
            }

            if (systemContextMap != null && systemContextMap.IsChanged)
            {
                Api.SetField(API_SYSTEM_CONTEXT_KEYS, systemContextMap.Keys);
                Api.SetField(API_SYSTEM_CONTEXT_VALUES, systemContextMap.Values);
            }
        }

        /**
        * Gets a user property by name.
        * @param name
        * @return
        */
        private Object GetUserProperty(String name, bool forMatching)
        {
            // With forMatching true, flattened values are returned in stored form instead of being
            // restored.
            if (tc.EntryEnabled) Tr.Entry(tc, "GetUserProperty", name, forMatching);

            Object returnObject = null;

            // The header value is used only when the choice is set; otherwise transportVersion is
            // looked up in the maps like any other name.
            if (name == "transportVersion"
                && IsTransportVersionSet)
            {
                returnObject = TransportVersion;
            }
            else
            {
                returnObject = JmsUserPropertyMap[name];
            }

            // Check to see whether this is a user property that isn't a valid JMS user property
            if (returnObject == null)
            {
                // Reached when the JMS-compatible map has nothing for the name. For matching, the
                // flattened bytes are returned in stored form; otherwise they are restored.
                returnObject = OtherUserPropertyMap[name];

                // If it is, it is an object, so expand it back out unless this is for matching
                if (returnObject != null && !forMatching)
                {
                    returnObject = RestoreMapObject((byte[])returnObject);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetUserProperty", returnObject);

            return returnObject;
        }

        /**
    * Gets an SI message property by name.
    * @param name
    * @return
    */
        private Object GetSIProperty(String name, bool forMatching)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetSIProperty", name);

            Object returnObject = null;

            //<report properties>
            if (string.Compare(name, SI_PREFIX_LENGTH, SI_REPORT, 0, SI_REPORT_LENGTH) == 0) // SI_Report
            {
                // Length of the text after "SI_Report" (index 9). For "SI_ReportCOA" it is 3, and
                // RegionMatches compares "COA" with the same 3 characters of each candidate. A
                // candidate shorter than 9 plus this length cannot match.
                int remainderLength = name.Length - SI_REPORT_OFFSET;

                if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportExpiration", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportExpiry;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportException", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportException;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOA", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportCOA;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOD", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportCOD;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPAN", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportPAN;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportNAN", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportNAN;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassMsgID", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportPassMsgId;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassCorrelID", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportPassCorrelId;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportDiscardMsg", SI_REPORT_OFFSET, remainderLength))
                {
                    returnObject = ReportDiscardMsg;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportFeedback", SI_REPORT_OFFSET, remainderLength))
                {
                    // Will return an Int
                    returnObject = ReportFeedback;
                }
                else if (!forMatching)
                {
                    // Unknown report names throw on a normal read but give null when matching.
                    throw new ArgumentException(name);
                }
            } //</report properties>
            //<exception properties>
            else if (string.Compare(name, SI_PREFIX_LENGTH, SI_EXCEPTION, 0, SI_EXCEPTION_LENGTH) == 0) // SI_Exception
            {
                // The text after "SI_Exception" starts at index 12; for "SI_ExceptionReason" the
                // compared text is "Reason".
                int remainderLength = name.Length - SI_EXCEPTION_OFFSET;

                if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionReason", SI_EXCEPTION_OFFSET, remainderLength))
                {
                    returnObject = ExceptionReason;
                }
                else if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionInserts", SI_EXCEPTION_OFFSET, remainderLength))
                {
                    returnObject = ExceptionInserts;
                }
                else if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionTimestamp", SI_EXCEPTION_OFFSET, remainderLength))
                {
                    returnObject = ExceptionTimestamp;
                }
                else if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionProblemDestination", SI_EXCEPTION_OFFSET, remainderLength))
                {
                    returnObject = ExceptionProblemDestination;
                }
                else if (!forMatching)
                {
                    throw new ArgumentException(name);
                }
            } //</exception properties>
            //<standard properties>
            else if (forMatching)
            {
                // Standard SI_ properties such as priority and the IDs are readable only for
                // matching; a normal read of them falls to the final else and throws. Their suffix
                // starts at index 3.
                int remainderLength = name.Length - SI_PREFIX_LENGTH;

                if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_NextDestination", SI_PREFIX_LENGTH, remainderLength))
                {
                    // This property needs special treatment and explicit code as it will be a list
                    IList destinations = ForwardRoutingPath;
                    // Only the first address of the forward routing path is reported, as its
                    // destination name; an empty or null path leaves null.
                    if (destinations != null && destinations.Count > 0)
                    {
                        returnObject = ((IJsDestinationAddress)destinations[0]).DestinationName;
                    }
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_SystemMessageID", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = SystemMessageId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Reliability", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = Reliability;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Priority", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = Priority;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_TimeToLive", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = TimeToLive;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Discriminator", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = Discriminator;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyReliability", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = ReplyReliability;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyPriority", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = ReplyPriority;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyTimeToLive", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = ReplyTimeToLive;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyDiscriminator", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = ReplyDiscriminator;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_RedeliveredCount", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = RedeliveredCount;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_MessageID", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = ApiMessageId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_CorrelationID", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = CorrelationId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_UserID", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = UserId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Format", SI_PREFIX_LENGTH, remainderLength))
                {
                    returnObject = Format;
                }
            } //</standard properties>
            else
            {
                // Reached for any SI_ name that is neither a report nor an exception property when
                // not matching.
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetSIProperty", returnObject);

            return returnObject;

        }

        /**
   * Sets a SI message property by name.
   * <p>
   * Note that if you want to set an SI_Report you need to pass the value in as an Object that wraps the
   * corresponding integral type, i.e. a Boolean, Integer or Byte.
   * </p>
   * @param   name the name of the property to set
   * @param   val the Object containing the property value
   * @throws  ArgumentException if the name is not a settable SI_Report property
   */
        private void SetSIProperty(String name, Object val)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetSIProperty", name, val);

            //<report properties>
            if (string.Compare(name, SI_PREFIX_LENGTH, SI_REPORT, 0, SI_REPORT_LENGTH) == 0) // SI_Report
            {
                // Same suffix scheme as GetSIProperty: the text after index 9 is compared with
                // each report name.
                int remainderLength = name.Length - SI_REPORT_OFFSET;

                if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportExpiration", SI_REPORT_OFFSET, remainderLength))
                {
                    // Unboxing needs the exact type. The four byte-valued reports must be given a
                    // boxed byte, so a boxed int throws InvalidCastException; the next five need a
                    // bool, and Feedback needs an int.
                    ReportExpiry = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportException", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportException = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOA", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportCOA = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOD", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportCOD = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPAN", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportPAN = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportNAN", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportNAN = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassMsgID", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportPassMsgId = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassCorrelID", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportPassCorrelId = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportDiscardMsg", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportDiscardMsg = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportFeedback", SI_REPORT_OFFSET, remainderLength))
                {
                    ReportFeedback = (int)val;
                }
                else
                {
                    // Unknown report names throw, and by then nothing has been changed.
                    throw new ArgumentException(name);
                }
            } //</report properties>
            else
            {
                // standard properties are R/O
                throw new ArgumentException(name);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetSIProperty");

        }

        /**
    * Deletes an SI message property.
    * <p>
    * Note that this method will reset the transported values for Reports to
    * their unset values.
    * </p>
    * @param   name the name of the property to delete
    */
        private void DeleteSIProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteSIProperty", name);
            //<report properties>
            if (string.Compare(name, SI_PREFIX_LENGTH, SI_REPORT, 0, SI_REPORT_LENGTH) == 0) // SI_Report
            {
                // Delete unsets the choice field that holds each report: expiration, COA and COD
                // are in the header part and the rest in the API part. A report name that matches
                // none of them falls through without error, while non-report names throw.
                int remainderLength = name.Length - SI_REPORT_OFFSET;

                if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportExpiration", SI_REPORT_OFFSET, remainderLength))
                {
                    Hdr2.SetChoiceField(HDR2_REPORT_EXPIRATION, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOA", SI_REPORT_OFFSET, remainderLength))
                {
                    Hdr2.SetChoiceField(HDR2_REPORT_COA, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOD", SI_REPORT_OFFSET, remainderLength))
                {
                    Hdr2.SetChoiceField(HDR2_REPORT_COD, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportException", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_EXCEPTION, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPAN", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_PAN, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportNAN", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_NAN, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassMsgID", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_PASSMSGID, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassCorrelID", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_PASSCORRELID, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportDiscardMsg", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_DISCARD, CHOICE_UNSET);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportFeedback", SI_REPORT_OFFSET, remainderLength))
                {
                    Api.SetChoiceField(API_REPORT_FEEDBACK, CHOICE_UNSET);
                }
            } //</report properties>
            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteSIProperty");

        }

        /**
    * Gets a JMS system property by name.
    * @param name
    * @return
    */
        internal Object GetJMSSystemProperty(String name, bool forMatching)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetJMSSystemProperty", name);

            // Names that match no branch return null instead of throwing.
            Object returnObject = null;

            //<JMS properties>
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)   // It's a JMSX
            {
                // does the property exist & are we allowed to look at it?
                int remainderLength = name.Length - JMSX_LENGTH;

                // For a JMSX name, remainderLength covers the text after "JMSX"; for "JMSXAppID"
                // it is 5, and "AppID" is compared. DeliveryCount, AppID and UserID come from
                // dedicated fields, and UserID shares its field with SI_UserID.
                if (RegionMatches(name, JMSX_LENGTH, "JMSXDeliveryCount", JMSX_LENGTH, remainderLength))
                {
                    returnObject = JmsXDeliveryCount;
                }
                else if (RegionMatches(name, JMSX_LENGTH, "JMSXAppID", JMSX_LENGTH, remainderLength))
                {
                    returnObject = JmsXAppId;
                }
                else if (RegionMatches(name, JMSX_LENGTH, "JMSXUserID", JMSX_LENGTH, remainderLength))
                {
                    returnObject = UserId;
                }
                // JMSXGroup and JMSXSeq are stored here in the same way as vanilla Jmsxxx
                // are stored in their own properties (such as JMSPriority)
                else
                {
                    // Other JMSX names, including the group id and sequence, are read from the JMS
                    // system property map; absent names give null.
                    returnObject = JmsSystemPropertyMap[name];
                }
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))// It's a JMS_xxx
            {
                // Tests whether "Report_" follows "JMS_IBM_", starting at index 8.
                if (string.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0) // It's a report message property
                {
                    // The text after "JMS_IBM_Report_" starts at index 15; for
                    // "JMS_IBM_Report_PAN" it is "PAN". A report name that matches none of these
                    // returns null and is not looked up in the map.
                    int remainderLength = name.Length - REPORT_OFFSET;
                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportExpiry;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportException;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportCOA;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportCOD;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportPAN;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportNAN;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportPassMsgId;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportPassCorrelId;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, remainderLength))
                    {
                        returnObject = ReportDiscardMsg;
                    }
                }
                else // It's not a report message property, could be one of these or fall through to default.
                {
                    // The text after "JMS_IBM_" starts at index 8. Exception details, feedback and
                    // the system message id come from dedicated fields, with Feedback sharing the
                    // field behind SI_ReportFeedback. Any other name, e.g. JMS_IBM_Format, is read
                    // from the system map.
                    int remainderLength = name.Length - JMS_IBM_LENGTH;
                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionReason", JMS_IBM_LENGTH, remainderLength))
                    {
                        returnObject = ExceptionReason;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionTimestamp", JMS_IBM_LENGTH, remainderLength))
                    {
                        returnObject = ExceptionTimestamp;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionProblemDestination", JMS_IBM_LENGTH, remainderLength))
                    {
                        returnObject = ExceptionProblemDestination;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionMessage", JMS_IBM_LENGTH, remainderLength))
                    {
                        returnObject = ExceptionMessage;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, remainderLength))
                    {
                        returnObject = ReportFeedback;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_System_MessageID", JMS_IBM_LENGTH, remainderLength))
                    {
                        returnObject = SystemMessageId;
                    }
                    else
                    {
                        returnObject = JmsSystemPropertyMap[name];
                    }
                }
            }
            else // It's a standard JMS property
            {
                // Plain JMS header names read dedicated fields; JMSMessageID, JMSPriority and
                // JMSCorrelationID share fields with their SI_ equivalents. An unmatched name
                // returns null.
                int remainderLength = name.Length - JMS_LENGTH;
                if (RegionMatches(name, JMS_LENGTH, "JMSDestination", JMS_LENGTH, remainderLength))
                {
                    byte[] destination;

                    returnObject = JmsDestination;
                    // We need to return a copy to the application (since its return from
                    // JMSDestination() is defined as a static ObjectMessage which therefore
                    // must not be alterable).
                    if (returnObject != null && !forMatching)
                    {
                        // Matching reads skip this copy and see the stored array itself.
                        destination = (byte[])returnObject;
                        byte[] dest = new byte[destination.Length];
                        Array.Copy(destination, 0, dest, 0, destination.Length);
                        returnObject = dest;
                    }
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSDeliveryMode", JMS_LENGTH, remainderLength))
                {
                    returnObject = JmsDeliveryMode;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSMessageID", JMS_LENGTH, remainderLength))
                {
                    returnObject = ApiMessageId;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSTimestamp", JMS_LENGTH, remainderLength))
                {
                    returnObject = Timestamp;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSExpiration", JMS_LENGTH, remainderLength))
                {
                    returnObject = JmsExpiration;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSRedelivered", JMS_LENGTH, remainderLength))
                {
                    returnObject = JmsRedelivered;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSPriority", JMS_LENGTH, remainderLength))
                {
                    returnObject = Priority;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSReplyTo", JMS_LENGTH, remainderLength))
                {
                    returnObject = JmsReplyTo;
                    // We need to return a copy to the application (since its return from
                    // JMSReplyTo() is defined as a WMQDestination which therefore
                    // must not be alterable).
                    if (returnObject != null && !forMatching)
                    {
                        // Same copy-on-read rule as JMSDestination; matching gets the stored
                        // array.
                        byte[] replyObject = (byte[])returnObject;
                        byte[] replyDest = new byte[replyObject.Length];
                        Array.Copy(replyObject, 0, replyDest, 0, replyObject.Length);
                        returnObject = replyDest;
                    }
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSCorrelationID", JMS_LENGTH, remainderLength))
                {
                    returnObject = CorrelationId;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSType", JMS_LENGTH, remainderLength))
                {
                    returnObject = JmsType;
                }
            } //</JMS properties>

            if (tc.EntryEnabled) Tr.Exit(tc, "GetJMSSystemProperty", returnObject);

            return returnObject;
        }

        /**
    * Sets a JMS system property by name.
    * Only the settable JMSX and JMS_IBM_ properties and JMSType can be set.
    * @param   name the name of the property to set
    * @param   val the Object containing the property value
    * @throws  ArgumentException if the property is not settable
    */
        internal void SetJMSSystemProperty(String name, Object val)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetJMSSystemProperty", name, val);

            //<JMS properties>
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)   // It's a JMSX
            {
                // does the property exist & are we allowed to set it?
                if (!SETTABLE_JMSX.Contains(name))
                {
                    // Only the four names in SETTABLE_JMSX pass, so JMSXDeliveryCount, for
                    // example, can be read but throws here.
                    throw new ArgumentException(name);
                }

                if (name.Equals("JMSXAppID"))
                {
                    // Casting to String throws InvalidCastException if the value is not a string.
                    JmsXAppId = (String)val;
                }

                if (name.Equals("JMSXUserID"))
                {
                    // userid is one of the separate JMSxxx props.
                    UserId = (String)val;
                }
                else
                {
                    JmsSystemPropertyMap[name] = val;
                }
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX)) // It's a JMS_xxx
            {
                // The name must be one of the eighteen settable JMS_IBM_ names before any routing
                // happens, so an unlisted name such as JMS_IBM_System_MessageID throws even though
                // it can be read.
                if (!SETTABLE_JMS_IBM.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                if (string.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0) // It's a report message property
                {
                    // Report names go to dedicated report fields, with the same byte and bool
                    // unboxing rules as SetSIProperty.
                    int remainderLength = name.Length - REPORT_OFFSET;
                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, remainderLength))
                    {
                        ReportExpiry = (byte)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, remainderLength))
                    {
                        ReportCOA = (byte)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, remainderLength))
                    {
                        ReportCOD = (byte)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, remainderLength))
                    {
                        ReportException = (byte)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, remainderLength))
                    {
                        ReportPAN = (bool)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, remainderLength))
                    {
                        ReportNAN = (bool)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, remainderLength))
                    {
                        ReportPassMsgId = (bool)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, remainderLength))
                    {
                        ReportPassCorrelId = (bool)val;
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, remainderLength))
                    {
                        ReportDiscardMsg = (bool)val;
                    }
                }
                else // It's not a report message property, could be feedback or fall through to default.
                {
                    int remainderLength = name.Length - JMS_IBM_LENGTH;
                    // JMS_IBM_Feedback writes the same field as SI_ReportFeedback and needs a
                    // boxed int; the remaining settable names, such as JMS_IBM_Format or
                    // JMS_IBM_Character_Set, are kept in the system property map.
                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, remainderLength))
                    {
                        ReportFeedback = (int)val;
                    }
                    else
                    {
                        JmsSystemPropertyMap[name] = val;
                    }
                }
            }
            else if (name == "JMSType") // It's a standard JMS property
            {
                // JMSType is the only plain JMS name that can be set, and the value must be a
                // string.
                JmsType = (String)val;
            }
            else //standard JMS values are read only
            {
                // JMSPriority, JMSMessageID and the other plain header names are read-only here.
                throw new ArgumentException(name);
            } //</JMS properties>

            if (tc.EntryEnabled) Tr.Exit(tc, "SetJMSSystemProperty");

        }

        /**
    * Deletes a JMS system property.
    * Only the settable JMSX and JMS_IBM_ properties and JMSType can be deleted / reset.
    * @param   name the name of the property to delete
    */
        private void DeleteJMSSystemProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteJMSSystemProperty", name);

            //<JMS properties>
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)   // It's a JMSX
            {
                // does the property exist & are we allowed to set it?
                if (!SETTABLE_JMSX.Contains(name))
                {
                    // Deletion uses the same settable list as setting, so read-only JMSX names
                    // cannot be removed.
                    throw new ArgumentException(name);
                }

                if (name.Equals("JMSXAppID"))
                {
                    // deleting JMSXAppId resets it
                    JmsXAppId = null;
                }
                else if (name.Equals("JMSXUserID"))
                {
                    // userid is one of the separate JMSxxx props, so deleting it resets it
                    UserId = null;
                }

                else
                {
                    // Group id and sequence are map entries, so deleting them removes the map
                    // entry.
                    JmsSystemPropertyMap.Remove(name);
                }
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))// It's a JMS_xxx
            {
                // The same eighteen-name check as the setter guards deletion of JMS_IBM_ names.
                if (!SETTABLE_JMS_IBM.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                if (string.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0) // It's a report message property
                {

                    int remainderLength = name.Length - REPORT_OFFSET;
                    // Mirrors DeleteSIProperty: each report is reset by unsetting its choice
                    // field, with expiration, COA and COD in the header part and the rest in the
                    // API part.
                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, remainderLength))
                    {
                        Hdr2.SetChoiceField(HDR2_REPORT_EXPIRATION, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, remainderLength))
                    {
                        Hdr2.SetChoiceField(HDR2_REPORT_COA, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, remainderLength))
                    {
                        Hdr2.SetChoiceField(HDR2_REPORT_COD, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_EXCEPTION, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_PAN, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_NAN, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_PASSMSGID, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_PASSCORRELID, CHOICE_UNSET);
                    }

                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_DISCARD, CHOICE_UNSET);
                    }

                }
                else // It's not a report message property, could be feedback or fall through to default.
                {
                    int remainderLength = name.Length - JMS_IBM_LENGTH;
                    // Feedback is reset by unsetting its API choice field, which also clears what
                    // SI_ReportFeedback reads.
                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, remainderLength))
                    {
                        Api.SetChoiceField(API_REPORT_FEEDBACK, CHOICE_UNSET);
                    }
                    else
                    {
                        // Other settable JMS_IBM_ names are map entries and are removed from the
                        // map.
                        JmsSystemPropertyMap.Remove(name);
                    }
                }
            }
            else if (name == "JMSType") // Only setting allowed to JMS properties is for JMS_TYPE
            {
                // Deleting JMSType resets it to null, the same value ClearMessageProperties uses.
                JmsType = null;
            }
            else //standard JMS values are read only
            {
                // Any other plain JMS name throws.
                throw new ArgumentException(name);
            } //</JMS properties>

            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteJMSSystemProperty");

        }

        // Clears these properties to their default value
        internal void ClearSmokeAndMirrorsProperties()
        {
            // Unsets every header-held value that the accessors present as a property; the user id
            // is reset to null through its property.
            Hdr2.SetChoiceField(HDR2_JMSX_DELIVERY_COUNT, CHOICE_UNSET);
            UserId = null;

            Hdr2.SetChoiceField(HDR2_REPORT_EXPIRATION, CHOICE_UNSET);
            Hdr2.SetChoiceField(HDR2_REPORT_COA, CHOICE_UNSET);
            Hdr2.SetChoiceField(HDR2_REPORT_COD, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_EXCEPTION, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_PAN, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_NAN, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_PASSMSGID, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_PASSCORRELID, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_DISCARD, CHOICE_UNSET);
            Api.SetChoiceField(API_REPORT_FEEDBACK, CHOICE_UNSET);

            // Clears the ChoiceField to UNSET
            Hdr2.SetChoiceField(HDR2_TRANSPORT_VERSION, CHOICE_UNSET);
        }

        private byte[] FlattenMapObject(Object item)
        {
            throw new System.InvalidOperationException();
        }

        private Object RestoreMapObject(byte[] mapItemArray)
        {
            throw new System.InvalidOperationException();
        }

        private bool IsValidForJms(Object obj)
        {
            // Accepts strings, bools and value types other than decimal, so an int, long, double
            // or DateTime passes, while a decimal or any class instance such as a list does not.
            // Accepted values are stored as they are; rejected ones go through FlattenMapObject.
            if ((obj is string) || (obj is bool)
                || ((obj is System.ValueType) && !(obj is Decimal)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares count characters of str1 from offset1 with count characters of str2 from
        /// offset2, ordinally. It returns false instead of throwing when either range runs past the
        /// end of its string: "JMSXGroupIDX" leaves 8 characters after offset 4, but "JMSXAppID"
        /// has only 5, so the result is false.
        /// </summary>
        private bool RegionMatches(String str1, int offset1,
						  String str2, int offset2, int count)
        {
            // Null strings never match.
            if (str1 == null || str2 == null) return false;
            if (str1.Length < (offset1 + count) ||
                str2.Length < (offset2 + count)) return false;
            return str1.Substring(offset1, count).Equals(str2.Substring(offset2, count));
        }
    }
}
