/*
 * Gives a typed get/set layer over a name-to-object property store that subclasses supply through
 * GetObjectProperty and SetObjectProperty. Each typed getter fetches the raw object and passes it
 * to a Parse method. That method accepts the exact type plus a fixed set of widening or string
 * conversions, and otherwise throws a conversion error whose class depends on IsMessageProperty.
 * Each typed setter simply boxes its value and hands it to SetObjectProperty. A shared static
 * table of reserved names lets CheckPropName accept those names without the identifier-character
 * checks every other name must pass, and PropertyExists reduces existence to a non-null fetch.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Leaves storage to subclasses: a concrete context supplies the two abstract methods below,
	/// and every typed getter, setter, indexer access and existence test in this class funnels
	/// through them.
	/// </summary>
	abstract class PropertyContext : IPropertyContext
	{

        /// <summary>
        /// Raw fetch used by every typed getter, the indexer and PropertyExists. A null result
        /// means absent to PropertyExists, ParseBytes and ParseString, but is an error for the
        /// numeric, bool and char getters.
        /// </summary>
        public abstract object GetObjectProperty(string name);
        /// <summary>
        /// Raw store reached by every typed setter and by the indexer setter, always with the value
        /// already boxed; nothing on those paths in this class calls CheckPropName first.
        /// </summary>
        public abstract void SetObjectProperty(string name, object value);

		#region Trace
		/// <summary>
		/// Trace component shared by all instances; every method below guards its tracing on
		/// EntryEnabled or DebugEnabled, so trace strings are only concatenated when tracing is on.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(PropertyContext), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");
		#endregion Trace

        /// <summary>
        /// Reserved property names that CheckSettablePropertyName accepts without character checks.
        /// Only the keys matter, since every value is true and lookups use ContainsKey. Keys use
        /// the Hashtable's default case-sensitive string equality, so a name must match an entry
        /// exactly to bypass validation.
        /// </summary>
        protected static Hashtable xmsPropertyNames_;


        #region Initialisation
        /// <summary>
        /// Static constructor: runs once, before the first instance is created or a static member
        /// is used, so the table is complete before any name check.
        /// </summary>
        static PropertyContext()
        {
            // 100 is only the initial capacity; the Hashtable grows if it needs more room.
            xmsPropertyNames_ = new Hashtable(100);

            xmsPropertyNames_["XMSC_ACKNOWLEDGE_MODE"] = true;
            xmsPropertyNames_["XMSC_CLIENT_ID"] = true;
            xmsPropertyNames_["XMSC_CONNECTION_TYPE"] = true;
            // Lower-camel names like this one sit alongside the upper-case constants; entries are
            // matched verbatim, so a case variant such as DeliveryMode is not reserved.
            xmsPropertyNames_["deliveryMode"] = true;
            xmsPropertyNames_["XMSC_DISABLE_MSG_ID"] = true;
            xmsPropertyNames_["XMSC_DISABLE_MSG_TS"] = true;

            xmsPropertyNames_["XMSC_IC_PROVIDER_URL"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_AUTHENTICATION"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_CREDENTIALS"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_PRINCIPAL"] = true;
            xmsPropertyNames_["XMSC_IC_SECURITY_PROTOCOL"] = true;
            xmsPropertyNames_["XMSC_IC_URL"] = true;

            xmsPropertyNames_["JMSCorrelationID"] = true;
            xmsPropertyNames_["JMSDeliveryMode"] = true;
            xmsPropertyNames_["JMSDestination"] = true;
            xmsPropertyNames_["JMSExpiration"] = true;
            xmsPropertyNames_["JMS_IBM_Character_Set"] = true;
            xmsPropertyNames_["JMS_IBM_Encoding"] = true;
            xmsPropertyNames_["JMS_IBM_Feedback"] = true;
            xmsPropertyNames_["JMS_IBM_Format"] = true;
            xmsPropertyNames_["JMS_IBM_Last_Msg_In_Group"] = true;
            xmsPropertyNames_["JMS_IBM_MsgType"] = true;
            xmsPropertyNames_["JMS_IBM_PutApplType"] = true;
            xmsPropertyNames_["JMS_IBM_PutDate"] = true;
            xmsPropertyNames_["JMS_IBM_PutTime"] = true;
            xmsPropertyNames_["JMS_IBM_Report_COA"] = true;
            xmsPropertyNames_["JMS_IBM_Report_COD"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Discard_Msg"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Exception"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Expiration"] = true;
            xmsPropertyNames_["JMS_IBM_Report_NAN"] = true;
            xmsPropertyNames_["JMS_IBM_Report_PAN"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Pass_Correl_ID"] = true;
            xmsPropertyNames_["JMS_IBM_Report_Pass_Msg_ID"] = true;
            xmsPropertyNames_["JMS_IBM_System_MessageID"] = true;
            xmsPropertyNames_["XMSC_JMS_MAJOR_VERSION"] = true;
            xmsPropertyNames_["JMSMessageID"] = true;
            xmsPropertyNames_["XMSC_JMS_MINOR_VERSION"] = true;
            xmsPropertyNames_["JMSPriority"] = true;
            xmsPropertyNames_["JMSRedelivered"] = true;
            xmsPropertyNames_["JMSReplyto"] = true;
            xmsPropertyNames_["JMSTimestamp"] = true;
            xmsPropertyNames_["JMSType"] = true;
            xmsPropertyNames_["XMSC_JMS_VERSION"] = true;
            xmsPropertyNames_["JMSXAppID"] = true;
            xmsPropertyNames_["JMSXDeliveryCount"] = true;
            xmsPropertyNames_["JMSXGroupID"] = true;
            xmsPropertyNames_["JMSXGroupSeq"] = true;
            xmsPropertyNames_["JMSXUserID"] = true;

            xmsPropertyNames_["XMSC_MAJOR_VERSION"] = true;
            xmsPropertyNames_["XMSC_MINOR_VERSION"] = true;
            xmsPropertyNames_["XMSC_NOLOCAL"] = true;
            xmsPropertyNames_["XMSC_PASSWORD"] = true;
            xmsPropertyNames_["priority"] = true;
            xmsPropertyNames_["XMSC_PROVIDER_NAME"] = true;
            xmsPropertyNames_["timeToLive"] = true;
            xmsPropertyNames_["XMSC_TRANSACTED"] = true;
            xmsPropertyNames_["XMSC_USERID"] = true;
            xmsPropertyNames_["XMSC_VERSION"] = true;
            xmsPropertyNames_["XMSC_WMQ_BROKER_CONTROLQ"] = true;
            xmsPropertyNames_["XMSC_WMQ_BROKER_DUR_SUBQ"] = true;
            xmsPropertyNames_["XMSC_WMQ_BROKER_PUBQ"] = true;
            xmsPropertyNames_["XMSC_WMQ_BROKER_PUBQ_QMGR"] = true;
            xmsPropertyNames_["XMSC_WMQ_BROKER_QMGR"] = true;
            xmsPropertyNames_["XMSC_WMQ_BROKER_SUBQ"] = true;
            xmsPropertyNames_["brokerVersion"] = true;
            xmsPropertyNames_["CCSID"] = true;
            xmsPropertyNames_["XMSC_WMQ_CHANNEL"] = true;
            xmsPropertyNames_["XMSC_WMQ_CLEANUP_INTERVAL"] = true;
            xmsPropertyNames_["XMSC_WMQ_CLEANUP_LEVEL"] = true;
            xmsPropertyNames_["XMSC_WMQ_CONNECTION_MODE"] = true;
            xmsPropertyNames_["brokerDurSubQueue"] = true;
            xmsPropertyNames_["encoding"] = true;
            xmsPropertyNames_["failIfQuiesce"] = true;
            xmsPropertyNames_["XMSC_WMQ_HOST_NAME"] = true;
            xmsPropertyNames_["XMSC_WMQ_LOCAL_ADDRESS"] = true;
            xmsPropertyNames_["XMSC_WMQ_MESSAGE_SELECTION"] = true;
            xmsPropertyNames_["XMSC_WMQ_MSG_BATCH_SIZE"] = true;
            xmsPropertyNames_["XMSC_WMQ_POLLING_INTERVAL"] = true;
            xmsPropertyNames_["XMSC_WMQ_PORT"] = true;
            xmsPropertyNames_["XMSC_WMQ_PUB_ACK_INTERVAL"] = true;
            xmsPropertyNames_["XMSC_WMQ_QMGR_CCSID"] = true;
            xmsPropertyNames_["XMSC_WMQ_QUEUE_MANAGER"] = true;
            xmsPropertyNames_["XMSC_WMQ_QUEUE_NAME"] = true;
            xmsPropertyNames_["XMSC_WMQ_RECEIVE_EXIT"] = true;
            xmsPropertyNames_["XMSC_WMQ_RECEIVE_EXIT_INIT"] = true;
            xmsPropertyNames_["XMSC_WMQ_RESCAN_INTERVAL"] = true;
            xmsPropertyNames_["XMSC_WMQ_SECURITY_EXIT"] = true;
            xmsPropertyNames_["XMSC_WMQ_SECURITY_EXIT_INIT"] = true;
            xmsPropertyNames_["XMSC_WMQ_SEND_EXIT"] = true;
            xmsPropertyNames_["XMSC_WMQ_SEND_EXIT_INIT"] = true;
            xmsPropertyNames_["XMSC_WMQ_SPARSE_SUBSCRIPTIONS"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_CERT_STORES"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_CIPHER_SPEC"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_CIPHER_SUITE"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_CRYPTO_HW"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_FIPS_REQUIRED"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_KEY_REPOSITORY"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_KEY_RESETCOUNT"] = true;
            xmsPropertyNames_["XMSC_WMQ_SSL_PEER_NAME"] = true;
            xmsPropertyNames_["XMSC_WMQ_STATUS_REFRESH_INTERVAL"] = true;
            xmsPropertyNames_["XMSC_WMQ_SUBSCRIPTION_STORE"] = true;
            xmsPropertyNames_["XMSC_WMQ_SYNCPOINT_ALL_GETS"] = true;
            xmsPropertyNames_["targetClient"] = true;
            xmsPropertyNames_["XMSC_WMQ_TEMP_Q_PREFIX"] = true;
            xmsPropertyNames_["XMSC_WMQ_TEMPORARY_MODEL"] = true;
            xmsPropertyNames_["XMSC_WMQ_TOPIC_NAME"] = true;
            xmsPropertyNames_["XMSC_WMQ_USE_CONNECTION_POOLING"] = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Defaults to false, which makes NewBadConvertException produce a plain XMSException; a
        /// subclass returning true gets MessageFormatException instead for every failed conversion.
        /// </summary>
        internal virtual bool IsMessageProperty
        {
            get {
                return false; }
        }

        /// <summary>
        /// Indexer shortcut to the raw accessors: no type conversion and no name check happen here,
        /// so ctx["x"] gives back exactly what GetObjectProperty returns.
        /// </summary>
        internal object this[String name]
        {
            get { return GetObjectProperty(name); } 
            set { SetObjectProperty(name, value); } 
        }
        #endregion

        #region Get Methods

        /// <summary>
        /// Get the byte array property value with the given name,
        /// as a byte[].  Returns null if it doesn't exist.
        /// </summary>
        ///
        /// <param name="name">The name of the byte[] property.</param>
        /// <returns>The byte[] name property value.</returns>
        public virtual byte[] GetBytesProperty(String name)
        {
            // Unlike the other getters, an absent (null) value yields null rather than an error,
            // because ParseBytes passes null through; any non-array value, even a string, raises a
            // conversion error.
            return ParseBytes(GetObjectProperty(name), name);
        }


        /// <summary>
        /// Get the boolean property value with the given name,
        /// as a boolean.
        /// </summary>
        ///
        /// <param name="name">The name of the boolean property.</param>
        /// <returns>The boolean name property value.</returns>
        public virtual bool GetBooleanProperty(String name)
        {
            // Accepts a stored bool or a string (see ParseBoolean for which strings convert); a
            // null value throws rather than defaulting to false.
            return ParseBoolean(GetObjectProperty(name), name);
        }


        /// <summary>
        /// Get the byte property value with the given name,
        /// as a byte.
        /// </summary>
        /// 
        /// <param name="name">The name of the byte property.</param>
        /// <returns>The byte name property value.</returns>
        public virtual byte GetByteProperty(String name)
        {
            // Stored bytes and bools (as 1 or 0) convert directly, and strings are parsed with
            // negative text wrapped into the unsigned range, so "-1" reads back as 255.
            return ParseByte(GetObjectProperty(name), name);
        }

        /// <summary>
        /// Gets the sbyte property value with the given name.
        /// </summary>
        public virtual short GetSignedByteProperty(String name)
        {
            // Reinterprets the stored unsigned byte as signed and widens it to short: a stored 255
            // (0xFF) becomes sbyte -1 and then short -1, while 0 to 127 come back unchanged. The
            // cast relies on the default unchecked context.
            return (SByte)GetByteProperty(name);
        }


        /// <summary>
        /// Get the char property value with the given name,
        /// as a char.
        /// </summary>
        ///
        /// <param name="name">The name of the char property.</param>
        /// <returns>The char name property value.</returns>
        public virtual char GetCharProperty(String name)
        {
            // Accepts a char, a short cast straight to its UTF-16 code unit, or a one-character
            // string.
            return ParseChar(GetObjectProperty(name), name);
        }


        /// <summary>
        /// Get the short property value with the given name,
        /// as a short.
        /// </summary>
        /// 
        /// <param name="name">The name of the short property.</param>
        /// <returns>The short name property value.</returns>
        public virtual short GetShortProperty(String name)
        {
            // Only short, byte, bool and string inputs convert; an int such as 5 is rejected even
            // though it would fit.
            return ParseInt16(GetObjectProperty(name), name);
        }

        /// <summary>
        /// Get the int property value with the given name,
        /// as a int.
        /// </summary>
        ///
        /// <param name="name">The name of the int property.</param>
        /// <returns>The int name property value.</returns>
        public virtual int GetIntProperty(String name)
        {
            // Besides widening from bool, byte and short and parsing strings, ParseInt32 also
            // turns DeliveryMode, AcknowledgeMode and Encoding values into integers.
            return ParseInt32(GetObjectProperty(name), name);
        }


        /// <summary>
        /// Get the long property value with the given name.
        /// </summary>
        /// 
        /// <param name="name">The name of the long property.</param>
        /// <returns>The long name property value.</returns>
        public virtual long GetLongProperty(String name)
        {
            // Widens from bool, byte, short and int and parses strings; the enum and Encoding
            // values that GetIntProperty accepts are rejected here.
            return ParseInt64(GetObjectProperty(name), name);
        }

        /// <summary>
        /// Get the float property value with the given name,
        /// as a float. 
        /// </summary>
        /// 
        /// <param name="name">The name of the float property.</param>
        /// <returns>The float name property value.</returns>
        public virtual float GetFloatProperty(String name)
        {
            // Only a float or a string converts; a stored double is refused even when its value
            // would fit, so no narrowing happens silently.
            return ParseSingle(GetObjectProperty(name), name);
        }

        /// <summary>
        /// Get the double property value with the given name,
        /// as a double.
        /// </summary>
        ///
        /// <param name="name">The name of the double property.</param>
        /// <returns>The double name property value.</returns>
        public virtual double GetDoubleProperty(String name)
        {
            // A stored float is widened, which exposes its binary error: 0.1f reads back as about
            // 0.10000000149. Strings parse with the current culture.
            return ParseDouble(GetObjectProperty(name), name);
        }

        /// <summary>
        /// Get the string property value with the given name,
        /// as a string. Returns null if it doesn't exist.
        /// </summary>
        ///
        /// <param name="name">The name of the string property.</param>
        /// <returns>The string name property value.</returns>
        public virtual string GetStringProperty(String name)
        {
            // Absent values give null, byte arrays give upper-case hex, and any other object gives
            // its ToString text; the only conversion error comes from a byte array too long to
            // hex-encode.
            return ParseString(GetObjectProperty(name), name);
        }

        #endregion

        #region Set Methods

 	    /// <summary>
	    /// Set a byte[] property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the byte[] property.</param>
	    /// <param name="value">The byte[] property value to set.</param>
	    public virtual void SetBytesProperty(String name, byte[] value)
	    {
            // Setters do no conversion or name checking of their own; the value is boxed as its
            // declared type, matching the exact-type first branch of the corresponding Parse
            // method.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a boolean property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the boolean property.</param>
	    /// <param name="value">The boolean property value to set.</param>
	    public virtual void SetBooleanProperty(String name, bool value)
	    {
            // Stored as a boxed bool, which ParseByte, ParseInt16, ParseInt32 and ParseInt64 can
            // also read back as 1 or 0.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a byte property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the byte property.</param>
	    /// <param name="value">The byte property valueto set.</param>
	    public virtual void SetByteProperty(String name, byte value)
	    {
            // A boxed byte is readable by GetByteProperty, GetShortProperty, GetIntProperty and
            // GetLongProperty, but not by GetCharProperty or the float and double getters.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Sets a signed byte property value with the given name, to the given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the sbyte property.</param>
	    /// <param name="value">The sbyte property value to set.</param>
	    public virtual void SetSignedByteProperty(String name, short value)
	    {
            // Keeps only the low 8 bits of value: -1 becomes sbyte -1 and is stored as byte 255,
            // while 200 becomes sbyte -56, stored as byte 200, so GetSignedByteProperty returns
            // -56 for it. Values from -128 to 127 round-trip exactly. The narrowing casts rely on
            // the default unchecked context.
            SetByteProperty(name, (byte)(sbyte)value);
        }

	    /// <summary>
	    /// Set a char property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the char property.</param>
	    /// <param name="value">The char property value to set.</param>
	    public virtual void SetCharProperty(String name, char value)
	    {
            // A boxed char is readable only through GetCharProperty and GetStringProperty; the
            // numeric getters reject it.
            SetObjectProperty(name, value);
        }


	    /// <summary>
	    /// Set a short property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the short property.</param>
	    /// <param name="value">The short property value to set.</param>
	    public virtual void SetShortProperty(String name, short value)
	    {
            // A boxed short is readable as short, int and long, and also as char, since ParseChar
            // casts shorts to code units.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a int property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the int property.</param>
	    /// <param name="value">The int property value to set.</param>
	    public virtual void SetIntProperty(String name, int value)
	    {
            // A boxed int is readable as int and long but not as short or byte, because ParseInt16
            // and ParseByte accept no wider integer types.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a long property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the long property.</param>
	    /// <param name="value">The long property value to set.</param>
	    public virtual void SetLongProperty(String name, long value)
	    {
            // A boxed long is readable only as long or string; ParseInt32 refuses it even when the
            // value is small.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a float property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the float property.</param>
	    /// <param name="value">The float property value to set.</param>
	    public virtual void SetFloatProperty(String name, float value)
	    {
            // A boxed float is readable as float, as a widened double, or as a string.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a double property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the double property.</param>
	    /// <param name="value">The double property value to set.</param>
	    public virtual void SetDoubleProperty(String name, double value)
	    {
            // A boxed double is refused by GetFloatProperty, which accepts no double input.
            SetObjectProperty(name, value);
        }

	    /// <summary>
	    /// Set a string property value with the given name, to the
	    /// given value.
	    /// </summary>
	    ///
	    /// <param name="name">The name of the string property.</param>
	    /// <param name="value">The string property value to set.</param>
	    public virtual void SetStringProperty(String name, string value)
	    {
            // Strings are the most convertible form: every Parse method except ParseBytes accepts
            // a string and parses it with Convert, so "42" can be read back as byte, short, int,
            // long, float or double.
            SetObjectProperty(name, value);
        }
        #endregion

        #region Converters
        /// <summary>
        /// Builds only the localized conversion-failure text, with the same message key and inserts
        /// as NewBadConvertException. obj must be non-null, because its runtime type name is one of
        /// the inserts, e.g. "Int32" for a boxed int; byte arrays are named "Byte[]".
        /// </summary>
        internal string GetBadConvertMessage(Object obj, string propName, string dType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBadConvertMessage");

            string sType = null;
            if (obj is byte[])
                sType = "Byte[]";
            else
                sType = obj.GetType().Name;

            // Inserts, in order: the property name, the source type name and the target type name
            // passed by the caller.
            String msg = XMSErrUtil.NLS.FormatResString("INVALID_TYPE_CONVERSION_CWSMQ0009", propName, sType, dType);

            if (tc.EntryEnabled) Tr.Exit(tc, "GetBadConvertMessage");

            return msg;
        }

        /// <summary>
        /// Creates, but does not throw, the exception for an unsupported source type; each Parse
        /// method throws what it returns. A stored long read through ParseInt32 gives the inserts
        /// name, "Int64", "Int32".
        /// </summary>
        internal XMSException NewBadConvertException(Object obj, string propName, string dType, TraceComponent callerTc, String trcMsg)
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "NewBadConvertException");
            string sType = null;
            if (obj is byte[])
                sType = "Byte[]";
            else
                sType = obj.GetType().Name;

            // The exception class comes from IsMessageProperty, so the same conversion failure
            // surfaces as MessageFormatException where that property is true and as XMSException
            // elsewhere.
            Type exceptionType = typeof(XMSException);
            if (this.IsMessageProperty)
                exceptionType = typeof(MessageFormatException);

            XMSException newException = null;

		    if (tc != null)
		    {
                newException = (XMSException)XMSErrUtil.NewException(exceptionType, "INVALID_TYPE_CONVERSION_CWSMQ0009",
                    new Object[] { propName, sType, dType }, null, this, tc, null);
            }
		    else
		    {
                newException = (XMSException)XMSErrUtil.NewException(exceptionType, "INVALID_TYPE_CONVERSION_CWSMQ0009",
                    new Object[] { propName, sType, dType }, null, null);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "NewBadConvertException");
            return newException;
        }


        #endregion

        #region Protected Methods
        /// <summary>
        /// Checks that given string is a valid identifier.
        /// </summary>
        private void CheckSettablePropertyName(string propertyName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckSettablePropertyName()");
            try
            {
                // Reserved names bypass the character checks entirely. A null name would reach
                // Hashtable.ContainsKey, which throws ArgumentNullException, so CheckPropName runs
                // CheckNotNullPropName first.
                if (!xmsPropertyNames_.ContainsKey(propertyName))
                {
                    // Hasn't got property name and is not one of the 
                    // reserved names.  Perform validity checks on the 
                    // name.

                    int i, n;
                    // Rejects names whose first character cannot begin an identifier, e.g. "1prop"
                    // or "-x"; propertyName[0] needs a non-empty string, which
                    // CheckNotNullPropName ensures on the CheckPropName path.
                    if ((propertyName == null) || !IsJavaIdentifierStart(propertyName[0]))
                        throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_PROPNAME_CWSMQ0133", new Object[] { propertyName }, null, this, tc, null);

                    // Checks every character, including the first again, against the broader part
                    // rule: "my_prop$1" passes, while "my-prop" fails at the dash and "my prop"
                    // fails at the space.
                    for (i = 0, n = propertyName.Length; i < n; i++)
                    {
                        if (!IsJavaIdentifierPart(propertyName[i]))
                            throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_PROPNAME_CWSMQ0133", new Object[] { propertyName }, null, this, tc, null);
                    }
                }
            }
            finally
            {
                // The finally writes the exit trace whether the name passes or an exception is
                // thrown.
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckSettablePropertyName()");
            }
        }

        /// <summary>
        /// Test if c is a valid initial character of a Java identifier.
        /// </summary>
        internal static bool IsJavaIdentifierStart(char c)
        {
            // Letters of any script qualify, so "é" or "Ω" may start a name; digits may not.
            if (Char.IsLetter(c))
                return true;
            // Apart from letters, only currency symbols and connector punctuation may start a
            // name, so "$price" and "_id" are accepted.
            UnicodeCategory cat = Char.GetUnicodeCategory(c);
            if (cat == UnicodeCategory.CurrencySymbol ||        // e.g. $, €
                cat == UnicodeCategory.ConnectorPunctuation)    // e.g. _
                return true;

            return false;
        }

        /// <summary>
        /// Test if c is a valid part character of a Java identifier.
        /// Note that the definition of valid Java characters have been
        /// copied from the Java Language Specification.  This should
        /// approximate other languages as well. 
        /// </summary>
        internal static bool IsJavaIdentifierPart(char c)
        {
            // Every character that may start a name may also continue it; the checks below add
            // digits, letter numbers, combining marks, some control characters and format
            // characters.
            if (Char.IsLetter(c))
                return true;
            UnicodeCategory cat = Char.GetUnicodeCategory(c);

            if (cat == UnicodeCategory.CurrencySymbol)              // e.g. $, £ 
                return true;

            if (cat == UnicodeCategory.ConnectorPunctuation)        // e.g. _
                return true;

            if (cat == UnicodeCategory.DecimalDigitNumber)          // 0-9 etc.
                return true;

            if (cat == UnicodeCategory.LetterNumber)                // e.g. Roman numeral characters
                return true;

            if (cat == UnicodeCategory.SpacingCombiningMark ||
                cat == UnicodeCategory.NonSpacingMark)              // e.g. accent characters
                return true;

            // Tab through carriage return (U+0009 to U+000D) and U+001C to U+001F fall outside
            // these ranges and are rejected.
            if ((c >= '\u0000' && c <= '\u0008') ||                      // Ignorable control characters.
                (c >= '\u000E' && c <= '\u001B') ||            
                (c >= '\u007F' && c <= '\u009F'))
                return true;

            if (cat == UnicodeCategory.Format)                      // e.g. non-printing chars
                return true;
    
            // Anything else, including spaces, hyphens, dots and most other punctuation, fails the
            // check.
            return false;
        }

        /// <summary>
        /// Rejects null and the empty string with different exception classes,
        /// ArgumentNullException for null and ArgumentException for "", both with the invalid-name
        /// message and a literal null or "" insert. Whitespace-only names pass here and are left to
        /// the character checks.
        /// </summary>
        protected virtual void CheckNotNullPropName(String name, String callingMethodName)
        {
            if (name == null || name.Equals(""))
            {
                bool isNull = (name == null);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CheckPropName(): Invalid field name: " + name + 
                        " as parameter to " + callingMethodName);

                Type exceptionType = (isNull) ? typeof(ArgumentNullException) : typeof(ArgumentException);
                throw XMSErrUtil.NewException(exceptionType, "INVALID_PROPNAME_CWSMQ0133", 
                    new Object[] { isNull ? "null" : "\"\"" }, null, this, tc, null);
            }
        }

        /// <summary>
        /// Full name validation: null or empty first, then the identifier rules unless the name is
        /// reserved.
        /// </summary>
        protected virtual void CheckPropName(String name, String callingMethodName)
        {
            // Must run before CheckSettablePropertyName: a null name would otherwise throw from
            // Hashtable.ContainsKey and an empty one from propertyName[0], instead of the
            // ArgumentNullException or ArgumentException raised here.
            CheckNotNullPropName(name, callingMethodName);
            CheckSettablePropertyName(name);
        }
        #endregion

        #region Parse Methods
        /// <summary>
        /// Converts a fetched value to bool: a bool is returned as-is and a string is normalized
        /// and passed to Convert.ToBoolean. Anything else, such as an int 1, raises a conversion
        /// error, and null raises the null-value error rather than returning false.
        /// </summary>
        protected internal bool ParseBoolean(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseBoolean");
			bool boolResult = false;
            try
            {
                if (obj != null)
                {
                    if (obj is bool)
                    {
                        boolResult = (bool)obj;
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            // Case-insensitive "true"/"false" and exactly "1"/"0" are mapped to
                            // the canonical strings first, because Convert.ToBoolean does not
                            // accept "1" or "0"; "TRUE" and "1" both give true.
                            if (String.Compare(objString, "true", true) == 0 || objString == "1")
                            {
                                objString = Boolean.TrueString;
                            }
                            else if (String.Compare(objString, "false", true) == 0 || objString == "0")
                            {
                                objString = Boolean.FalseString;
                            }
                            // Other strings go to Convert.ToBoolean, which trims and ignores case
                            // but throws FormatException for text like "yes"; that exception is
                            // not wrapped.
                            boolResult = Convert.ToBoolean(objString);
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Boolean", null, null);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseBoolean(): Retrieved object is null - " + name);
                    // A missing property is an error here rather than a default of false; the
                    // message names the property.
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return boolResult;
            }
            finally
            {
                // The exit trace runs on every path; after a throw it shows the initial false, not
                // a converted value.
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseBoolean: Result = " + boolResult);
            }
        }

        /// <summary>
        /// Converts to byte from a byte, a bool (true 1, false 0) or a decimal string. Other types,
        /// including short and int, raise a conversion error, and null raises the null-value error.
        /// </summary>
        protected internal byte ParseByte(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseByte");
			byte byteResult = 0;
            try
            {
                if (obj != null)
                {
                    if (obj is byte)
                    {
                        byteResult = (byte)obj;
                    }
                    else if (obj is bool)
                    {
                        byteResult = Convert.ToByte((bool)obj);
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                // Negative text is parsed as sbyte and its bits kept: "-1" gives
                                // 255, "-128" gives 128, and "-129" overflows in Convert.ToSByte.
                                // An empty string fails on this first-character read with
                                // IndexOutOfRangeException.
                                if (objString[0].CompareTo('-') == 0)
                                {
                                    byteResult = unchecked((byte)Convert.ToSByte(objString, 10));
                                }
                                else
                                {
                                    // Non-negative text must be 0 to 255 in base 10: "256" throws
                                    // OverflowException and "0x10" throws FormatException. These
                                    // errors reach the caller with their original types, not as
                                    // XMS conversion exceptions.
                                    byteResult = Convert.ToByte(objString, 10);
                                }
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Byte", null, null);
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ParseByte(): Invalid conversion: " + convException);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return byteResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseByte: Result = " + byteResult);
            }
        }

        /// <summary>
        /// Converts to char from a char, a short or a one-character string; other types raise a
        /// conversion error and null raises the null-value error.
        /// </summary>
        protected internal char ParseChar(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseChar");
            char charResult = '\0';
            try
            {
                if (obj != null)
                {
                    if (obj is char)
                    {
                        charResult = (char)obj;
                    }
                    else if (obj is short)
                    {
                        // A short is reinterpreted as a UTF-16 code unit, so 65 gives 'A' and -1
                        // gives U+FFFF.
                        charResult = (char)((short)obj);
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                // Convert.ToChar accepts only a one-character string: "A" gives
                                // 'A', while "" or "AB" throws a FormatException that is passed on
                                // unchanged.
                                charResult = Convert.ToChar(objString);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Char", null, null);
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ParseChar(): Invalid conversion: " + convException);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseChar(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return charResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseChar: Result = " + charResult);
            }
        }


        /// <summary>
        /// Converts to double from a double, a float or a string; integers of any width are
        /// rejected with a conversion error.
        /// </summary>
        protected internal double ParseDouble(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseDouble");
			double doubleResult = 0.0d;
            try
            {
                if (obj != null)
                {
                    if (obj is double)
                    {
                        doubleResult = (double)obj;
                    }
                    else if (obj is float)
                    {
                        // Implicit float-to-double widening; exact in value, but a float's binary
                        // error becomes visible, e.g. 0.1f gives about 0.10000000149.
                        doubleResult = (float)obj;
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                doubleResult = Convert.ToDouble(objString);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Double", null, null);
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + convException);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return doubleResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseDouble: Result = " + doubleResult);
            }
        }

        /// <summary>
        /// Converts to float only from a float or a string; a double is refused rather than
        /// narrowed, and null raises the null-value error.
        /// </summary>
        protected internal float ParseSingle(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseSingle");
			float singleResult = 0f;
            try
            {
                if (obj != null)
                {
                    if (obj is float)
                    {
                        singleResult = (float)obj;
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                // Parses with the current culture, like ParseDouble; format errors
                                // are passed on unchanged.
                                singleResult = Convert.ToSingle(objString);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Single", null, null);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return singleResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseSingle: Result = " + singleResult);
            }
        }

        /// <summary>
        /// Converts to int from an int, a string, a bool, a byte, a short, a DeliveryMode or
        /// AcknowledgeMode value, or an Encoding. Longs, floats and doubles raise a conversion
        /// error.
        /// </summary>
        protected internal int ParseInt32(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseInt32");
			int intResult = 0;
            try
            {
                if (obj != null)
                {
                    if (obj is int)
                    {
                        intResult = (int)obj;
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                // Convert.ToInt32 accepts "42" or " -7" but throws FormatException
                                // for "4.2" and OverflowException beyond the int range.
                                intResult = Convert.ToInt32(objString);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else if (obj is bool)
                        {
                            intResult = Convert.ToInt32((bool)obj);
                        }
                        else if (obj is byte)
                        {
                            intResult = Convert.ToInt32((byte)obj);
                        }
                        else if (obj is short)
                        {
                            intResult = Convert.ToInt32((short)obj);
                        }
                        else if (obj is DeliveryMode)
                        {
                            // Unboxes the boxed enum directly as int, yielding its numeric value;
                            // the runtime allows this for an int-based enum.
                            intResult = (int)obj;
                        }
                        else if (obj is System.Text.Encoding)
                        {
                            // An Encoding is reported as the number WmqCcsid.GetMqCcsid gives for
                            // it rather than as a conversion error.
                            intResult = WmqCcsid.GetMqCcsid((System.Text.Encoding)obj);
                        }
                        else if (obj is AcknowledgeMode)
                        {
                            // Unboxed as AcknowledgeMode first and then cast to its numeric value.
                            intResult = (int)(AcknowledgeMode)obj;
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Int32", null, null);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return intResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseInt32: Result = " + intResult);
            }
        }

        /// <summary>
        /// Converts to long from a long, a string, a bool, a byte, a short or an int. Unlike
        /// ParseInt32 it has no enum or Encoding branches, so those values raise a conversion error
        /// here.
        /// </summary>
        protected internal long ParseInt64(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseInt64");
			long longResult = 0L;
            try
            {
                if (obj != null)
                {
                    if (obj is long)
                    {
                        longResult = (long)obj;
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                // Parses with the current culture; "9223372036854775808", one past
                                // long.MaxValue, throws OverflowException.
                                longResult = Convert.ToInt64(objString);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else if (obj is bool)
                        {
                            longResult = Convert.ToInt64((bool)obj);
                        }
                        else if (obj is byte)
                        {
                            longResult = Convert.ToInt64((byte)obj);
                        }
                        else if (obj is short)
                        {
                            longResult = Convert.ToInt64((short)obj);
                        }
                        else if (obj is int)
                        {
                            longResult = Convert.ToInt64((int)obj);
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Int64", null, null);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return longResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseInt64: Result = " + longResult);
            }
        }


        /// <summary>
        /// Converts to short from a short, a string, a bool or a byte; an int is rejected even when
        /// it fits, e.g. 5 stored through SetIntProperty.
        /// </summary>
        protected internal short ParseInt16(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseInt16");
			short shortResult = 0;
            try
            {
                if (obj != null)
                {
                    if (obj is short)
                    {
                        shortResult = (short)obj;
                    }
                    else
                    {
                        String objString = obj as String;
                        if (objString != null)
                        {
                            try
                            {
                                // String values must fit -32768 to 32767; "40000" throws
                                // OverflowException.
                                shortResult = Convert.ToInt16(objString);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else if (obj is bool)
                        {
                            shortResult = Convert.ToInt16((bool)obj);
                        }
                        else if (obj is byte)
                        {
                            shortResult = Convert.ToInt16((byte)obj);
                        }
                        else
                        {
                            XMSException convException = NewBadConvertException(obj, name, "Int16", null, null);
                            throw convException;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);
                    throw XMSErrUtil.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200",
                        new Object[] { name }, null, this, tc, null);
                }
                return shortResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseInt16: Result = " + shortResult);
            }
        }

        /// <summary>
        /// Never raises the null-value error: null comes back as null. Byte arrays are hex-encoded
        /// and strings returned unchanged; any other object goes through ToString, e.g. a boxed
        /// true gives "True" and 3.5 gives its culture-formatted text.
        /// </summary>
        protected internal string ParseString(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseString");
            string stringResult = null;
            try
            {
                if (obj is byte[])
                {
                    byte[] byteAr = (byte[])obj;
                    // Each byte becomes two characters, so the capacity Length * 2 would overflow
                    // int for arrays longer than Int32.MaxValue / 2 (1073741823); such arrays
                    // raise a conversion error first.
                    if (byteAr.Length > Int32.MaxValue / 2)
                    {
                        XMSException convException = NewBadConvertException(obj, name, "String", null, null);
                        throw convException;
                    }
                    StringBuilder strBuf = new StringBuilder(byteAr.Length * 2);
                    char[] hexDigit = { '0', '1', '2', '3', '4', '5', '6',
                                         '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
                    // High nibble then low nibble, with upper-case digits: { 0x0A, 0xFF } becomes
                    // "0AFF", and an empty array becomes an empty string.
                    foreach (byte b in byteAr)
                    {
                        strBuf.Append(hexDigit[(b >> 4)]);
                        strBuf.Append(hexDigit[(b & 0x0F)]);
                    }
                    stringResult = strBuf.ToString();
                }
                else
                {
                    stringResult = obj as String;
                    if (stringResult == null && obj != null)
                    {
                        // Only reached for objects that are neither null nor strings.
                        stringResult = obj.ToString();
                    }
                }
                return stringResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseString: Result = " + stringResult);
            }
        }

        /// <summary>
        /// Returns a byte array as-is and null for an absent value; any other type, including a hex
        /// string that ParseString could have produced, raises a conversion error.
        /// </summary>
        protected internal byte[] ParseBytes(Object obj, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseBytes");
			byte[] bytesResult = null;
            try
            {
                if (obj != null)
                {
                    if (obj is byte[])
                    {
                        bytesResult = (byte[])obj;
                    }
                    else
                    {
                        XMSException convException = NewBadConvertException(obj, name, "Byte[]", null, null);
                        throw convException;
                    }
                }
                return bytesResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseBytes: Result = " + bytesResult);
            }
        }

        /// <summary>
        /// Dispatches to the Parse method for the requested type and returns the result boxed. Null
        /// input gives null without calling any parser, so the null-value errors never occur here,
        /// and an unsupported target type also gives null rather than an error.
        /// </summary>
        protected internal Object ParseObjectAsType(Object obj, Type type, String name)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseObjectAsType");
			Object objResult = null;
            try
            {
                if (obj != null)
                {
                    if (type == typeof(String))
                    {
                        // For a string target, byte arrays are decoded as UTF-8 here, unlike
                        // ParseString, which hex-encodes them: { 0x41, 0x42 } gives "AB" here but
                        // "4142" from ParseString.
                        if (obj is byte[])
                        {
                            objResult = System.Text.Encoding.UTF8.GetString((byte[])obj);
                        }
                        else
                        {
                            objResult = ParseString(obj, name);
                        }
                    }
                    else if (type == typeof(Boolean))
                    {
                        objResult = ParseBoolean(obj, name);
                    }
                    else if (type == typeof(Byte))
                    {
                        objResult = ParseByte(obj, name);
                    }
                    else if (type == typeof(Byte[]))
                    {
                        objResult = ParseBytes(obj, name);
                    }
                    else if (type == typeof(Char))
                    {
                        objResult = ParseChar(obj, name);
                    }
                    else if (type == typeof(Int16))
                    {
                        objResult = ParseInt16(obj, name);
                    }
                    else if (type == typeof(Int32))
                    {
                        objResult = ParseInt32(obj, name);
                    }
                    else if (type == typeof(Int64))
                    {
                        objResult = ParseInt64(obj, name);
                    }
                    else if (type == typeof(Single))
                    {
                        objResult = ParseSingle(obj, name);
                    }
                    else if (type == typeof(Double))
                    {
                        objResult = ParseDouble(obj, name);
                    }
                    else
                    {
                        objResult = null;
                    }
                }
                return objResult;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ParseObjectAsType: Result = " + objResult);
            }
        }

        #endregion

        #region Property Existence
        /// <summary>
        /// Indicates whether a property value exists.
        /// </summary>
        /// 
        /// <param name="propertyName"> The name of the property to test.
        /// </param>
        ///
        /// <returns> Boolean indicating property existence.
        /// </returns>
        public virtual bool PropertyExists(String propertyName)
	    {
			if (tc.EntryEnabled) Tr.Entry(tc, "PropertyExists");
			bool propExists = false;
            try
            {
                // A property exists exactly when the raw fetch returns non-null, so a property
                // holding null reports false.
                propExists = (GetObjectProperty(propertyName) != null);
            } 
            catch (IllegalStateException e)
            {
                // IllegalStateException is the only exception passed on; any other exception
                // thrown by the fetch makes the method return false.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PropertyExists(): Illegal State Exception, closing, throwing ");
                throw e;
            }
            catch (Exception) { /* ignore the exception and return false */ }
		    if (tc.EntryEnabled) Tr.Exit(tc, "PropertyExists: Result = " + propExists);
            return propExists;
	    }
        #endregion
	}
}
