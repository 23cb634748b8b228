using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Holds the application-set properties of a message in a Hashtable keyed by name. It stores
    /// each value as the type it was set with and converts only on read. A setter replaces any
    /// earlier value with that name, whatever its type.
    /// </summary>
    internal abstract class WmqMessageProps : WmqPropertyContext
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageProps), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Table containing all the appplication defined properties and values
        /// </summary>
        protected Hashtable properties_;

        /// <summary>
        /// Flags indicating whether these properties are read-only
        /// </summary>
        protected bool propertiesReadOnly_;

        /// <summary>
        /// This field is reset to null by every setter and by ClearProperties, so a cached text
        /// form never outlives a change to the properties.
        /// </summary>
        protected String cachedToString_;

        /// <summary>
        /// The base context gets null. This object is itself the holder of the message properties.
        /// </summary>
        public WmqMessageProps() : base(null)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            // The starting capacity of 15 is only a sizing hint; the table grows as properties are
            // added.
            properties_ = new Hashtable(15);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

        // Removing a property is an internal operation only.
        internal void RemoveProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RemoveProperty()");

            // A null name is logged and ignored rather than passed on, because Hashtable.Remove
            // throws on a null key. Removing a name that is absent does nothing.
            if (name != null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "RemoveProperty : name = " + name);

                properties_.Remove(name);
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "RemoveProperty : name is null");
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "RemoveProperty()");
        }

        public void ClearProperties()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearProperties()");

            // Clearing also resets the read-only flag and the cached text, so the object returns
            // to its newly constructed state.
            properties_.Clear();
            propertiesReadOnly_ = false;
            cachedToString_ = null;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ClearProperties()");
        }

        /// <summary>
        /// Enumeration of all the application-set property names.
        /// </summary>
        /// <returns>enumeration of the propertyNames</returns>
        public override IEnumerator PropertyNames
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "PropertyNames.get()");

                // This enumerates the live key collection. Changing the properties while the
                // enumeration is in use makes Hashtable's enumerator throw
                // InvalidOperationException.
                IEnumerator ans = properties_.Keys.GetEnumerator();

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "PropertyNames.get()");

                return ans;
            }
        }

        /// <summary>
        /// Get the number of properties.
        /// </summary>
        /// <returns>property count</returns>
        protected int PropertyCount
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "PropertyCount.get()");

                int count = properties_.Count;

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PropertyCount.get() : count = " + count);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "PropertyCount.get()");

                return count;
            }
        }

        // Return true since this is a message property
        internal override bool IsMessageProperty
        {
            // This property always returns true for this class.
            get { return true; }
        }

        /// <summary>
        /// Read a byte property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>
        public override byte GetByteProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetByteProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetByteProperty(): Name = " + name);

            try
            {
                // The stored value is fetched untyped and then converted. A missing name throws
                // from ParseByte, not from the lookup.
                Object obj = GetObjectProperty(name);
                byte value = ParseByte(obj, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetByteProperty(): Returning byte : " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetByteProperty()");
            }
        }

        /// <summary>
        /// Set a byte property value with the given name, into the message. 
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetByteProperty(String name, byte value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetByteProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetByteProperty(): name = " + name);
                Tr.Debug(tc, "SetByteProperty(): value = " + value);
            }

            try
            {
                // A null name makes the Hashtable throw ArgumentNullException before the cache is
                // reset.
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetByteProperty()");
            }
        }

        // Overriding the  superclass - we do not allow client calls for Char - since there is no datatype available in the mapping spec's data-type matrix
        // Keeping this for any legacies and throw an exception
        public override char GetCharProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetCharProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetCharProperty(): Name = " + name);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetCharProperty()");

            // Char properties are always refused with a format error, whether or not a value
            // exists under this name. The exit trace is written before the throw because there is
            // no finally block here.
            throw XMSErrUtil.NewException(typeof(MessageFormatException),
                "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "Char", name }, null, this, tc, null);
        }

        /// <summary>
        /// Set a char property value with the given name, into the message. 
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        // Overriding the  superclass - we do not allow client calls for Char - since there is no datatype available in the mapping spec's data-type matrix
        // Keeping this for any legacies and throw an exception
        public override void SetCharProperty(String name, char value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetCharProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetCharProperty(): name = " + name);
                Tr.Debug(tc, "SetCharProperty(): value = " + value);
            }

            try
            {
                // The value is never stored. The throw sits inside the try so that the finally
                // block still records the exit trace.
                throw XMSErrUtil.NewException(typeof(MessageFormatException),
                    "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "Char", name }, null, this, tc, null);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetCharProperty()");
            }
        }

        /// <summary>
        /// Read a double property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns> 
        public override double GetDoubleProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetDoubleProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetDoubleProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);
                double value = 0.0;

                // A stored float is accepted and widened. A stored int or long is not, and the
                // conversion error propagates.
                value = ParseDouble(obj, name);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetDoubleProperty()");
            }
        }

        /// <summary>
        /// Set a double property value with the given name, into the message. 
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetDoubleProperty(String name, double value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetDoubleProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetDoubleProperty(): name = " + name);
                Tr.Debug(tc, "SetDoubleProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetDoubleProperty()");
            }
        }

        /// <summary>
        /// Read a int property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>
        public override int GetIntProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetIntProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetIntProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);

                // Conversion errors, including a missing value, propagate to the caller unchanged.
                return ParseInt32(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetIntProperty()");
            }
        }

        /// <summary>
        /// Set a int property value with the given name, into the message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetIntProperty(String name, int value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetIntProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetIntProperty(): name = " + name);
                Tr.Debug(tc, "SetIntProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetIntProperty()");
            }
        }

        /// <summary>
        /// Read a boolean property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>  
        public override bool GetBooleanProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBooleanProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetBooleanProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);

                // A stored string "1" or "0" reads as true or false, as does "true" or "false" in
                // any letter case.
                return ParseBoolean(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetBooleanProperty()");
            }
        }

        /// <summary>
        /// Set a boolean property value with the given name, into the message. 
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetBooleanProperty(String name, bool value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetBooleanProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBooleanProperty(): name = " + name);
                Tr.Debug(tc, "SetBooleanProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetBooleanProperty()");
            }
        }

        /// <summary>
        /// Reads the object property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>
        public override Object GetObjectProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetObjectProperty()");

            // The Hashtable indexer returns null for an absent name, so a missing property and one
            // stored as null look the same. A null name throws ArgumentNullException.
            Object obj = properties_[name];

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetObjectProperty(): Name = " + name + " Obj = " + obj);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetObjectProperty()");

            return obj;
        }

        /// <summary>
        /// Set an object property value with the given name, into the message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetObjectProperty(String name, Object value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetObjectProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetObjectProperty(): name = " + name);
                Tr.Debug(tc, "SetObjectProperty(): value = " + value);
            }

            try
            {
                // Any object is stored as given, including types that no parser accepts, such as
                // char or byte[]. Those can be read back only through GetObjectProperty or
                // GetStringProperty.
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetObjectProperty()");
            }
        }

        // Overriding the  superclass - we do not allow client calls for Bytes - since there is no datatype available in the mapping spec's data-type matrix
        // Keeping this for any legacies and throw an exception
        public override byte[] GetBytesProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBytesProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetBytesProperty(): Name = " + name);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetBytesProperty()");

            // byte[] properties are always refused with a format error, even though ParseString
            // can render byte arrays as hex.
            throw XMSErrUtil.NewException(typeof(MessageFormatException),
                "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "byte[]", name }, null, this, tc, null);
        }

        /// <summary>
        /// Set an bytes property value with the given name, into the message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        // Overriding the  superclass - we do not allow client calls for Bytes - since there is no datatype available in the mapping spec's data-type matrix
        // Keeping this for any legacies and throw an exception
        public override void SetBytesProperty(String name, byte[] value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetBytesProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytesProperty(): name = " + name);
                Tr.Debug(tc, "SetBytesProperty(): value = " + value);
            }

            try
            {
                // The value is never stored. The throw sits inside the try so that the finally
                // block still records the exit trace.
                throw XMSErrUtil.NewException(typeof(MessageFormatException),
                    "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "byte[]", name }, null, this, tc, null);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetBytesProperty()");
            }

        }

        /// <summary>
        /// Read a String property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>   
        public override String GetStringProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetStringProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetStringProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);
                // Unlike the other typed getters, a missing property returns null here instead of
                // throwing.
                string value = ParseString(obj, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetStringProperty(): val = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetStringProperty()");
            }
        }

        /// <summary>
        /// Set an String property value with the given name, into the message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetStringProperty(string name, string value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetStringProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetStringProperty(): name = " + name);
                Tr.Debug(tc, "SetStringProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetStringProperty()");
            }
        }

        /// <summary>
        /// Read a short property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>  
        public override short GetShortProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetShortProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetShortProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);

                try
                {
                    // Only XMSException conversion failures are traced before being rethrown.
                    // Format, overflow and missing-value exceptions pass through without that
                    // trace line.
                    short value = ParseInt16(obj, name);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetShortProperty(): Returns short : " + value);

                    return value;
                }
                catch (XMSException jmse)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetShortProperty(): Exception while parsing object: " + jmse);

                    throw jmse;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetShortProperty()");
            }
        }

        /// <summary>
        /// Set an short property value with the given name, into the message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetShortProperty(String name, short value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetShortProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetShortProperty(): name = " + name);
                Tr.Debug(tc, "SetShortProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetShortProperty()");
            }
        }

        /// <summary>
        ///  Read a float property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>   
        public override float GetFloatProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetFloatProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetFloatProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);

                try
                {
                    // As in GetShortProperty, only XMSException failures get the extra trace
                    // before being rethrown.
                    float value = ParseSingle(obj, name);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetFloatProperty(): Returns float : " + value);

                    return value;
                }
                catch (XMSException jmse)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetFloatProperty(): Exception while parsing object: " + jmse);

                    throw jmse;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetFloatProperty()");
            }
        }

        /// <summary>
        /// Set an float property value with the given name, into the message. 
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetFloatProperty(String name, float value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetFloatProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetFloatProperty(): name = " + name);
                Tr.Debug(tc, "SetFloatProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetFloatProperty()");
            }
        }

        /// <summary>
        /// Read a long property value with the given name, from message.
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <returns>Property value</returns>  
        public override long GetLongProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetLongProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetLongProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);

                try
                {
                    // As in GetShortProperty, only XMSException failures get the extra trace
                    // before being rethrown.
                    long value = ParseInt64(obj, name);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetLongProperty(): Returns long : " + value);

                    return value;
                }
                catch (XMSException jmse)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetLongProperty(): Exception while parsing object: " + jmse);

                    throw jmse;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetLongProperty()");
            }
        }

        /// <summary>
        /// Set an long property value with the given name, into the message.
        /// 
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="value">Property value</param>
        public override void SetLongProperty(String name, long value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetLongProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetLongProperty(): name = " + name);
                Tr.Debug(tc, "SetLongProperty(): value = " + value);
            }

            try
            {
                properties_[name] = value;
                cachedToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetLongProperty()");
            }
        }

        /// <summary> 
        /// Indicates whether a property value exists
        /// </summary>
        /// <param name="name">The name of the property to test.</param>
        /// <returns>true if the property exists.</returns>
        public override bool PropertyExists(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "PropertyExists()");

            // A null name is rejected with an error here, whereas RemoveProperty quietly ignores
            // one.
            if (name == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PropertyExists(): name is <null>");

                throw XMSErrUtil.NewException(typeof(System.Exception),
                  "NULL_PROPERTY_NAME_CWSMQ0300",
                  null, null, this, tc, null);
            }

            // This is true for a name that was set to null, even though reading it through a typed
            // getter then throws.
            bool exists = properties_.ContainsKey(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "PropertyExists(): Property " + name + "exists = " + exists);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "PropertyExists()");

            return exists;
        }

        #region ParsingMethodsFromJava  
        // ParseMethodsFromJava : This region contains parsing methods from the Java UJMS.

        /// <summary>
        /// Parses this Boolean value from the given object.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Boolean ParseBoolean(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseBoolean");

            try
            {
                Boolean value = false;

                if (obj != null)
                {
                    // A boolean converts to true or false directly. Numeric types are not accepted
                    // and fall through to the bad-conversion error below.
                    if (obj is Boolean)
                    {
                        value = (Boolean)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            // "true" and "false" match in any letter case, and "1" and "0" are
                            // also accepted. Any other text reaches Convert.ToBoolean unchanged,
                            // so something like "yes" throws a FormatException rather than
                            // returning false.
                            if (string.Compare(str, "true", true) == 0 || str == "1")
                            {
                                str = Boolean.TrueString;
                            }
                            else if (string.Compare(str, "false", true) == 0 || str == "0")
                            {
                                str = Boolean.FalseString;
                            }
                            value = Convert.ToBoolean(str);
                        }
                        else
                        {
                            // Any type other than boolean or string, including numbers, is
                            // refused.
                            XMSException e = NewBadConvertException(obj, name, "Boolean", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseBoolean(): Retrieved object is null - " + name);

                    // A missing property reaches here as null, because the Hashtable indexer
                    // returns null for an absent key. The exception carries the property name as
                    // its message. Every numeric and boolean parser below follows this same rule.
                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseBoolean(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseBoolean");
            }
        }

        /// <summary>
        /// Parses this byte value from the given object.
        /// 
        /// Conversion of Boolean to byte is defined such that true is
        /// interpreted as one and all other values are interpreted as zero.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal byte ParseByte(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseByte");

            try
            {
                byte value = 0;

                if (obj != null)
                {
                    // Only byte, boolean and string are accepted. Wider integer types are refused,
                    // even when their value would fit.
                    if (obj is byte)
                    {
                        value = (byte)obj;
                    }
                    else if (obj is Boolean)
                    {
                        // true becomes 1 and false becomes 0.
                        value = Convert.ToByte((Boolean)obj);
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                // The text is parsed as base-10. "256" or "-1" overflows a byte
                                // and throws. Text such as "0x10" throws a format error.
                                value = Convert.ToByte(str, 10);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            // Any other type, such as short or int, is refused even when its value
                            // would fit in a byte.
                            XMSException e = NewBadConvertException(obj, name, "Byte", null, null);

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ParseByte(): Invalid conversion: " + e);

                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseByte(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseByte");
            }
        }

        /// <summary>
        /// Parses this Char value from the given object.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Char ParseChar(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseChar");

            try
            {
                Char value = '\0';

                if (obj != null)
                {
                    // A char can also come from a short, which is reinterpreted as a UTF-16 code
                    // unit. For example, (short)65 gives 'A', and a negative short wraps to a high
                    // code unit.
                    if (obj is Char)
                    {
                        value = (Char)obj;
                    }
                    else if (obj is Int16)       // Note : Char can be interpreted as short
                    {
                        value = (char)(Int16)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                // The text must be exactly one character long. Both "" and "ab"
                                // throw.
                                value = Convert.ToChar(str);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Char", null, null);

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ParseChar(): Invalid conversion: " + e);

                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseChar(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseChar(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseChar");
            }
        }

        /// <summary>
        /// Parses this Double value from the given object.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Double ParseDouble(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseDouble");

            try
            {
                double value = 0.0;

                if (obj != null)
                {
                    // A double is returned as is, and a float widens to double. Integer types are
                    // refused, so a property set with SetIntProperty cannot be read back here.
                    if (obj is Double)
                    {
                        value = (Double)obj;
                    }
                    else if (obj is Single)
                    {
                        // Widening a float can show extra digits. For example, 0.1f reads back as
                        // about 0.100000001490116.
                        value = (float)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                // The text is parsed with the current culture, so the decimal
                                // separator depends on the thread's culture. For example, "1,5"
                                // reads as 1.5 only where the comma is the decimal mark.
                                value = Convert.ToDouble(str);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Double", null, null);

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + e);

                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseDouble(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseDouble");
            }
        }

        /// <summary>
        /// Parses this Single value from the given object.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Single ParseSingle(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseSingle");

            try
            {
                Single value = 0.0f;

                if (obj != null)
                {
                    // Only a float or text is accepted. A double is refused rather than narrowed,
                    // even when its value would fit.
                    if (obj is Single)
                    {
                        value = (float)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                value = Convert.ToSingle(str);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            // A double is refused here as well, even though ParseDouble accepts a
                            // float.
                            XMSException e = NewBadConvertException(obj, name, "Single", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseSingle(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseSingle");
            }
        }

        /// <summary>
        /// Parses this Int32 value from the given object.
        /// 
        /// Conversion of Boolean to Int32 is defined such that true is
        /// interpreted as one and all other values are interpreted as zero.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Int32 ParseInt32(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseInt32");

            try
            {
                int value = 0;

                if (obj != null)
                {
                    // Narrower values widen without loss: boolean gives 1 or 0, and byte and short
                    // widen as is. A long is refused even when it is small, for example 5L.
                    if (obj is Int32)
                    {
                        value = (int)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                // The text is parsed with the current culture's number formatting.
                                // Text out of the Int32 range throws an OverflowException and is
                                // not clipped.
                                value = Convert.ToInt32(str);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else if (obj is Boolean)
                        {
                            value = Convert.ToInt32((Boolean)obj);
                        }
                        else if (obj is byte)
                        {
                            value = Convert.ToInt32((byte)obj);
                        }
                        else if (obj is Int16)
                        {
                            value = Convert.ToInt32((Int16)obj);
                        }
                        else
                        {
                            // Types such as long, double or char reach this point and are refused.
                            XMSException e = NewBadConvertException(obj, name, "Int32", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseInt32(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseInt32");
            }
        }

        /// <summary>
        /// Parses this Int64 value from the given object.
        /// 
        /// Conversion of Boolean to Int64 is defined such that true is
        /// interpreted as one and all other values are interpreted as zero.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Int64 ParseInt64(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseInt64");

            try
            {
                Int64 value = 0;

                if (obj != null)
                {
                    // A long is returned as is. Int32, Int16, byte and boolean widen, while
                    // floating-point values are refused.
                    if (obj is Int64)
                    {
                        value = (long)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                // The text follows the same current-culture rules as ParseInt32,
                                // within the Int64 range.
                                value = Convert.ToInt64(str);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else if (obj is Boolean)
                        {
                            value = Convert.ToInt64((Boolean)obj);
                        }
                        else if (obj is byte)
                        {
                            value = Convert.ToInt64((byte)obj);
                        }
                        else if (obj is Int16)
                        {
                            value = Convert.ToInt64((Int16)obj);
                        }
                        else if (obj is Int32)
                        {
                            value = Convert.ToInt64((Int32)obj);
                        }
                        else
                        {
                            // Floating-point and char values reach this point and are refused.
                            XMSException e = NewBadConvertException(obj, name, "Int64", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseInt64(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseInt64");
            }
        }

        /// <summary>
        /// Parses this Int16 value from the given object.
        /// 
        /// Conversion of Boolean to Int16 is defined such that true is
        /// interpreted as one and all other values are interpreted as zero.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal Int16 ParseInt16(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseInt16");

            try
            {
                Int16 value = 0;

                if (obj != null)
                {
                    // A short is returned as is, and only boolean and byte widen. An int value
                    // such as 7 is refused, because it could lose data.
                    if (obj is Int16)
                    {
                        value = (Int16)obj;
                    }
                    else
                    {
                        string str = obj as String;

                        if (str != null)
                        {
                            try
                            {
                                // Text outside -32768..32767 throws an OverflowException.
                                value = Convert.ToInt16(str);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        else if (obj is Boolean)
                        {
                            value = Convert.ToInt16((Boolean)obj);
                        }
                        else if (obj is byte)
                        {
                            value = Convert.ToInt16((byte)obj);
                        }
                        else
                        {
                            // An int, long or floating-point value reaches this point and is
                            // refused.
                            XMSException e = NewBadConvertException(obj, name, "Int16", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseInt16(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseInt16");
            }
        }

        /// <summary>
        /// Parses this String value from the given object.
        /// 
        /// For byte[] objects, neither the standard .NET conversion to a string, nor Java
        /// UJMS conversions is appropriate. Thus this method implements its own conversion,
        /// where each byte in the array is converted into a two-digit hex string
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal string ParseString(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseString");

            try
            {
                String strVal = null;

                // A byte[] value is turned into upper-case hex text, two digits per byte. For
                // example, { 0x0A, 0xFF } becomes "0AFF" and an empty array becomes "". This
                // branch runs before the null check below because `obj is byte[]` is false for
                // null.
                if (obj is byte[])
                {
                    byte[] b = (byte[])obj;
                    // Arrays longer than 1073741823 bytes are refused. At that limit the capacity
                    // b.Length * 2 is 2147483646, which still fits in an int.
                    if (b.Length > 1073741823)  //  Magic number and exception check based off of Java UJMS
                    {
                        XMSException e = NewBadConvertException(obj, name, "String", null, null);
                        throw e;
                    }

                    // The capacity is exactly two characters per byte, so the builder never has to
                    // grow.
                    System.Text.StringBuilder hex = new System.Text.StringBuilder(b.Length * 2);   // each byte is representable by two hex digits
                    char[] hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

                    // Convert each byte in the array into a 2-digit hex value
                    foreach (byte bval in b)
                    {
                        // The shift moves the high nibble down. For 0xA5 it gives 0x0A, so 'A' is
                        // appended, and the next line appends '5'.
                        hex.Append(hexDigits[(bval >> 4) & 0x0F]);   // high order bits. The 0x0F mask is redundant; can't hurt
                        hex.Append(hexDigits[bval & 0x0F]);          // low order bits
                    }

                    strVal = hex.ToString();
                }
                else
                {
                    // A missing (null) value gives null here rather than an exception, unlike the
                    // numeric and boolean parsers. Any non-string, non-array value falls back to
                    // its ToString() text.
                    strVal = (obj as String);
                    if (strVal == null && obj != null)
                    {
                        strVal = obj.ToString();
                    }
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseString(): Result = " + strVal);

                return strVal;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseString");
            }
        }

        /// <summary>
        /// Parses this byte[] value from the given object.
        /// 
        /// Only a byte[] argument is accepted; a null object gives null.
        /// </summary>
        /// <param name="obj">The object from which to parse the value</param>
        /// <param name="name">Name of the retrieved field/property</param>
        /// <returns>Parsed value</returns>
        protected internal byte[] ParseBytes(Object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseBytes");

            try
            {
                byte[] value = null;

                if (obj != null)
                {
                    // Only a byte[] is accepted. A null object returns null, while any other type
                    // throws the bad-conversion error.
                    if (obj is byte[])
                    {
                        value = (byte[])obj;
                    }
                    else
                    {
                        // Note : byte[] is the only legal conversion for the method, so generate exception even if obj is not of type byte[]
                        XMSException e = NewBadConvertException(obj, name, "Byte[]", null, null);
                        throw e;
                    }
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ParseBytes(): Result = " + value);

                return value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseBytes");
            }
        }

        #endregion  // ParsingMethodsFromJava
    }
}
