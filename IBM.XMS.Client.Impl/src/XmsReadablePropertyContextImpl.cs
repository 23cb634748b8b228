/*
 * Holds named property values in a hashtable and reads them back as typed values. Each
 * Get…Property method fetches the raw object through GetObjectProperty, which locks the table. It
 * then decides what a missing value means and passes the object to the matching Parse… converter.
 * The converters accept a fixed set of source types, usually the target type, a string and a few
 * narrower types. Anything else goes to NewBadConvertException, whose exception type depends on
 * IsMessageProperty. Equals compares two contexts by the string form of every value, and ToString
 * lists the entries while masking the password property.
 */
using System;
using System.IO;
using System.Text;
using IBM.XMS.Util;
using System.Collections;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Summary description for XMSReadablePropertyContextImpl.
    /// </summary>
    public class XmsReadablePropertyContextImpl : IBM.XMS.XmsReadablePropertyContext
    {
        #region Private variables
        /// <summary>
        /// Shared trace component for every instance. Each method checks EntryEnabled or
        /// DebugEnabled before building trace arguments, so when tracing is off the only cost is a
        /// flag test.
        /// </summary>
        private static readonly IBM.XMS.Util.TraceComponent tc =
            IBM.XMS.Util.Tr.Register(typeof(XmsReadablePropertyContextImpl),
                                     "XmsClientImpl",
                                     "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// The three name prefixes that IsDefaultProperty recognises. A missing property whose name
        /// starts with one of them is treated as a default rather than an error by some getters.
        /// </summary>
        private const string XMSC_PREFIX = "XMSC_";
        private const string JMSX_PREFIX = "JMSX";
        private const string JMS_IBM_PREFIX = "JMS_IBM_";
        /// <summary>
        /// Property name whose value is replaced by asterisks in debug trace and in ToString
        /// output.
        /// </summary>
        private const string PASSWORD_PROPERTY = "XMSC_PASSWORD";

        //Holds the Properties in <PropName, PropValue> pairs stored in a Hashtable
        private Hashtable properties_ = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with an empty table wrapped by Hashtable.Synchronized, so single reads and writes
        /// on it are serialised. Multi-step operations here still take an explicit lock on it.
        /// </summary>
        public XmsReadablePropertyContextImpl()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "XmsReadablePropertyContextImpl_ctor()");
            properties_ = Hashtable.Synchronized(new Hashtable());
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "XmsReadablePropertyContextImpl_ctor()");
        }

        /// <summary>
        /// Runs the default constructor first. With doCopy true the synchronized table is filled
        /// from propsTable; with doCopy false that new table is discarded and replaced by
        /// propsTable itself.
        /// </summary>
        public XmsReadablePropertyContextImpl(Hashtable propsTable, Boolean doCopy)
            : this()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "XmsReadablePropertyContextImpl_ctor(propsTable, doCopy)");

            try
            {
                // Locking the source table while enumerating keeps other code that locks the same
                // object from changing it mid-copy. Enumerating a Hashtable while it is modified
                // would throw.
                lock (propsTable)
                {
                    if (doCopy == true)
                    {
                        IEnumerator keys = propsTable.Keys.GetEnumerator();

                        while (keys.MoveNext())
                        {
                            Object k = keys.Current;
                            // The copy is shallow: each value is stored by reference, so a mutable
                            // value such as a byte array is shared with the source table.
                            properties_[k] = propsTable[k];
                        }
                    }
                    else
                    {
                        // The context now owns no table of its own. Later changes made through
                        // either the caller's table or this context are visible to both, and the
                        // table is only synchronized if the caller's was.
                        properties_ = propsTable;
                    }
                }
            }
            finally
            {
                // The exit trace runs in finally so it is written even if locking or copying
                // throws.
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "XmsReadablePropertyContextImpl_ctor(propsTable, doCopy)");
            }
        }

        /// <summary>
        /// Duplicates another context through its table. With doCopy false both contexts end up
        /// reading and writing one shared Hashtable.
        /// </summary>
        public XmsReadablePropertyContextImpl(XmsReadablePropertyContextImpl other, Boolean doCopy)
            : this(other.properties_, doCopy)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns false here. When a derived type returns true, NewBadConvertException raises
        /// MessageFormatException instead of plain XMSException for failed conversions.
        /// </summary>
        virtual internal bool IsMessageProperty
        {
            get { return false; }
        }

        /**
         *	Returns the internal Hashtable of the ReadablePropertyContext.
         *
         *  @return The Hashtable  member holding the name-value pairs.
         */

        protected internal virtual Hashtable Properties
        {
            // Hands out the live table, not a copy, so changes made by the caller go straight into
            // this context.
            get
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Properties.get()");
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Properties.get()");
                return properties_;
            }
        }

        /**
         *	Check if the property name is any of the known property name prefixes
         *  before. If it is one of the known prefix values then it returns true, else
         *  returns false.
         *
         *	@param String (containing the name of the property to be retrived
         *  @return true if the name starts with one of the known prefixes.
         */

        public virtual Boolean IsDefaultProperty(String name)
        {
            // The check is case-sensitive and compares only the prefix length. For example,
            // "JMSXDeliveryCount" matches "JMSX" and returns true, while "jmsx..." or a name
            // shorter than a prefix, such as "JMS", does not match. A null name returns false.
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "IsDefaultProperty(String)");
            Boolean result = false;
            if (name != null)
            {
                // String.Compare with an offset and a length compares at most the first Length
                // characters of each string. A name shorter than the prefix compares unequal, so
                // it cannot match.
                if (String.Compare(name, 0, XMSC_PREFIX, 0, XMSC_PREFIX.Length) == 0 ||
                    String.Compare(name, 0, JMSX_PREFIX, 0, JMSX_PREFIX.Length) == 0 ||
                    String.Compare(name, 0, JMS_IBM_PREFIX, 0, JMS_IBM_PREFIX.Length) == 0)
                {
                    result = true;
                }
            }
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "IsDefaultProperty(String)");
            return result;
        }

        /**
         *	Return the value of the named property as an object.
         *
         *	@return An object containing the new value of the property or null if no
         *  such property exists.
         */

        public virtual Object GetObjectProperty(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetObjectProperty(String)");
            Object obj = null;
            // The lock makes the read consistent with writers that also lock the table. A name
            // that is absent and a name stored with a null value both come back as null.
            lock (properties_)
            {
                obj = properties_[name];
            }
            // The value is logged only when debug is on, with the password property masked so its
            // value never reaches the trace.
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetObjectProperty(String)", name, name == PASSWORD_PROPERTY ? "********" : obj);
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetObjectProperty(String)");
            return obj;
        }

        /**
         *	Return the Byte Array value of the named property.
         *
         *	@return A new byte array with the converted bytes from the object retrived
         *  for the named property.
         */

        public virtual byte[] GetBytesProperty(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetBytesProperty(String)");
            Object obj = null;
            byte[] val = null;
            try
            {
                // Unlike the numeric getters, a missing property is not an error here: null is
                // returned for both an absent name and a null value.
                obj = GetObjectProperty(name);

                if (obj == null)
                {
                    val = null;
                }
                else if (obj is byte[])
                {
                    byte[] temp = (byte[])obj;
                    // Returns a fresh copy of the stored array, so a caller that modifies the
                    // result leaves the stored property unchanged.
                    val = new byte[temp.Length];
                    Buffer.BlockCopy(temp, 0, val, 0, temp.Length);
                }
                else
                {
                    // No conversion is attempted for a stored byte array alone. A string or number
                    // stored under this name raises the conversion exception instead of being
                    // encoded to bytes.
                    throw NewBadConvertException(obj, name, null, null, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetBytesProperty(String)");
            }
            return val;
        }

        /**
         *	Return the boolean value of the named property.
         *
         *	@return The boolean value of the property.
         */

        public virtual Boolean GetBooleanProperty(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetBooleanProperty(String)");
            // The property is fetched before the try block, so the exit trace in finally covers
            // only the checks and the parse below.
            Object obj = GetObjectProperty(name);
            Boolean val = false;

            try
            {
                // A missing value for an ordinary name raises NullReferenceException built from
                // message XMSCC0084 with the name as its insert.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }
                else if (obj == null && IsDefaultProperty(name))
                {
                    // A missing value whose name has a known prefix yields false instead of an
                    // error, for example an unset "JMS_IBM_..." property. Returning from inside
                    // try still runs the finally exit trace.
                    return false;
                }

                // Non-null values are converted by ParseBoolean, which accepts a Boolean or a
                // recognised string.
                val = ParseBoolean(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetBooleanProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetBooleanProperty(String)");
            }
            return val;
        }

        /**
         *	Return the byte value of the named property.
         *
         *	@return The byte value of the property.
         */

        public virtual Byte GetByteProperty(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetByteProperty(String)");
            Byte val = 0;
            try
            {
                Object obj = GetObjectProperty(name);
                // This getter has no early return for prefixed names. A null value with a known
                // prefix reaches ParseByte, which then raises its own null-value exception
                // (INVALID_NULL_VALUE_CWSMQ0200).
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // ParseByte accepts Byte, SByte, Boolean or a decimal string. For example, the
                // string "7" gives 7.
                val = ParseByte(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetByteProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetByteProperty(String)");
            }
            return val;
        }

        /**
         *	Return the char value of the named property.
         *
         *	@return The char value of the named property.
         */

        public virtual Char GetCharProperty(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetCharProperty(String)");
            Char val;
            try
            {
                Object obj = GetObjectProperty(name);
                // As with the byte getter, a null value with a known prefix still reaches the
                // parser, which rejects null.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // ParseChar accepts a Char, an Int16 code or a one-character string.
                val = ParseChar(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetCharProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetCharProperty(String)");
            }
            return val;
        }

        /**
         *	Return the short value of the named property.
         *
         *	@return The short value of the named property.
         */

        public virtual short GetShortProperty(string name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetShortProperty(String)");
            short val = 0;
            try
            {
                Object obj = GetObjectProperty(name);
                // Missing ordinary names raise XMSCC0084; prefixed names fall through to
                // ParseInt16, which rejects null.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // ParseInt16 widens Byte and Boolean values, so a stored true yields 1.
                val = ParseInt16(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetShortProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetShortProperty(String)");
            }
            return val;
        }

        /**
         *	Return the int value of the named property.
         *
         *	@return The int value of the named property.
         */

        public virtual int GetIntProperty(string name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetIntProperty(String)");
            Object obj = GetObjectProperty(name);
            int val = 0;
            try
            {
                // The same missing-value rule as the boolean getter: an error for ordinary names
                // and a default of 0 for prefixed ones.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }
                else if (obj == null && IsDefaultProperty(name))
                {
                    // A prefixed name with no value yields 0 without calling the parser.
                    return 0;
                }

                // ParseInt32 accepts Int32, strings and several narrower or enum types. A stored
                // Int64 is not narrowed and raises the conversion exception.
                val = ParseInt32(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetIntProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetIntProperty(String)");
            }
            return val;
        }

        /**
         *	Return the long value of the named property.
         *
         *	@return The long value of the named property.
         */

        public virtual long GetLongProperty(string name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetLongProperty(String)");
            long val = 0;
            try
            {
                Object obj = GetObjectProperty(name);
                // A prefixed name with a null value is passed on to ParseInt64, which raises the
                // null-value exception.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // ParseInt64 widens Boolean, Byte, Int16 and Int32, so a stored Int32 of 5 returns
                // 5L.
                val = ParseInt64(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetLongProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetLongProperty(String)");
            }
            return val;
        }

        /**
         *	Return the float value of the named property.
         *
         *	@return The float value of the named property.
         */

        public virtual float GetFloatProperty(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetFloatProperty(String)");
            float val;
            try
            {
                Object obj = GetObjectProperty(name);
                // A null value always ends in an exception: XMSCC0084 here for ordinary names, or
                // the parser's null-value error for prefixed ones.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // Only Single and string values are accepted. A stored Double or Int32 raises the
                // conversion exception rather than being narrowed or converted.
                val = ParseSingle(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetFloatProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetFloatProperty(String)");
            }
            return val;
        }

        /**
         *	Return the double value of the named property.
         *
         *	@return The double value of the named property.
         */

        public virtual double GetDoubleProperty(string name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, " GetDoubleProperty(String)");
            double val;
            try
            {
                Object obj = GetObjectProperty(name);
                // The missing-value rule matches the other getters without a default.
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // ParseDouble also accepts a Single, which widens exactly, so a stored 1.5f
                // returns 1.5.
                val = ParseDouble(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, " GetDoubleProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, " GetDoubleProperty(String)");
            }
            return val;
        }

        /**
         *	Return the signed byte value of the named property.
         *
         *	@return The signed byte value of the named property.
         */

        public virtual short GetSignedByteProperty(string name)
        {
            // The result type is short, so the SByte from ParseSignedByte is widened, keeping its
            // sign: -5 stays -5.
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetSignedByteProperty(String)");
            short val = 0;
            try
            {
                Object obj = GetObjectProperty(name);
                if (obj == null && !IsDefaultProperty(name))
                {
                    throw ExceptionHelper.Create(typeof(NullReferenceException),
                                                 "XMSCC0084",
                                                 new object[] { name },
                                                 tc.NLSHelper,
                                                 null);
                }

                // ParseSignedByte accepts SByte, Byte, Boolean or a decimal string in the range
                // -128 to 127.
                val = ParseSignedByte(obj, name);
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetSignedByteProperty(String)", name, val);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetSignedByteProperty(String)");
            }
            return val;
        }

        /**
         *	Return the string value of the named property.
         *
         *	@return The string value of the named property.
         */

        public virtual String GetStringProperty(string name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "GetStringProperty(String)");
            string str = null;
            try
            {
                Object obj = GetObjectProperty(name);
                // A missing or null property gives null with no exception, even for names without
                // a known prefix.
                if (obj == null)
                {
                    str = null;
                }
                else if (obj is string)
                {
                    str = Convert.ToString(obj);
                }
                else
                {
                    // Non-string values are rendered by ParseString. A byte array becomes
                    // uppercase hex, and any other type uses its ToString.
                    str = ParseString(obj, name);
                }

                // The password property is masked in debug trace.
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "GetStringProperty(String)", name, name == PASSWORD_PROPERTY ? "********" : str);
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "GetStringProperty(String)");
            }
            return str;
        }

        /**
         *	Return the property existence flag.
         *
         *	@return The property existence flag.
         */

        public virtual Boolean PropertyExists(String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "PropertyExists(String)");
            Boolean propertyExists = false;
            lock (properties_)
            {
                // Contains tests keys only, so a property stored with a null value still counts as
                // existing.
                propertyExists = properties_.Contains(name);
            }
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "PropertyExists(String)");
            return propertyExists;
        }

        /**
         *	Retrieve an <code>Enumeration</code> of all the property names.
         *  This includes all the properties including the JMS-defined ones for
         *  messages.
         *
         *	@return A list of all the property names.
         */

        public virtual IEnumerator PropertyNames
        {
            get
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "PropertyNames.get()");
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "PropertyNames.get()");
                IEnumerator keys = null;
                lock (properties_)
                {
                    // The enumerator is created under the lock but the caller walks it afterwards.
                    // Modifying the table before the walk ends makes Hashtable enumerators throw
                    // on the next step.
                    keys = properties_.Keys.GetEnumerator();
                }
                return keys;
            }
        }
        #endregion

        #region Parsing Methods

        /// <summary>
        /// Builds, but does not throw, the exception for a value that cannot become the requested
        /// type. Inserts are the property name, the stored value's type name and the target type
        /// name; callers throw the result themselves.
        /// </summary>
        internal XMSException NewBadConvertException(Object obj,
                                                   String propName,
                                                   String dType,
                                                   object callerTc,
                                                   string trcMsg)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "NewBadConvertException");
            String objType = null;
            // Byte arrays are reported as "Byte[]"; every other value reports its runtime type's
            // short Name. A null obj would fail here, and the callers shown only pass non-null
            // values.
            if (!(obj is Byte[]))
                objType = obj.GetType().Name;
            else
                objType = "Byte[]";


            Type exType = typeof(XMSException);
            // A derived type that returns true from IsMessageProperty gets MessageFormatException,
            // otherwise a plain XMSException is created.
            if (IsMessageProperty)
                exType = typeof(MessageFormatException);

            XMSException e = null;
            // The two NewException overloads differ only in whether the trace component and this
            // instance are passed along.
            if (tc != null)
                e = (XMSException)XMSErrUtils.NewException(exType,
                                                           "INVALID_TYPE_CONVERSION_CWSMQ0009",
                                                           new object[] { propName, objType, dType },
                                                           null, this, tc, null);
            else
                e = (XMSException)XMSErrUtils.NewException(exType,
                                                           "INVALID_TYPE_CONVERSION_CWSMQ0009",
                                                           new object[] { propName, objType, dType },
                                                           null, null);

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "NewBadConvertException");
            return e;
        }

        //Return the value obj interpreted as a boolean value
        protected internal Boolean ParseBoolean(Object obj, String name)
        {
            // Accepts a Boolean as is, or a string. Any other non-null type raises the conversion
            // exception, and null raises the null-value exception.
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseBoolean(obj, name)");
            try
            {
                Boolean val = false;

                if (obj != null)
                {
                    if (obj is Boolean)
                    {
                        val = (Boolean)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            // Case-insensitive "true" and the exact string "1" become "True", and
                            // "false" and "0" become "False". For example, "TRUE" gives true and
                            // "0" gives false.
                            if (String.Compare(tempS, "true", true) == 0 || tempS.Equals("1"))
                                tempS = Boolean.TrueString;
                            else if (String.Compare(tempS, "false", true) == 0 || tempS.Equals("0"))
                                tempS = Boolean.FalseString;

                            // Strings not rewritten above go to Convert.ToBoolean unchanged, so a
                            // value such as "yes" or "2" raises a FormatException from the
                            // framework.
                            val = Convert.ToBoolean(tempS);
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Boolean", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseBoolean(): Retrieved object is null - " + name);
                    // A null value is reported as INVALID_NULL_VALUE_CWSMQ0200 with the property
                    // name. The exception type is NullReferenceException, not an XMS conversion
                    // error.
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseBoolean(obj, name)");
            }
        }

        //Return the value as an byte 
        protected internal Byte ParseByte(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseByte(obj,name)");
            try
            {
                Byte val = 0;
                if (obj != null)
                {
                    if (obj is Byte)
                    {
                        val = (Byte)obj;
                    }
                    else if (obj is SByte)
                    {
                        // SByte is cast to Byte bit for bit, so -1 becomes 255 when arithmetic is
                        // unchecked.
                        val = (Byte)(SByte)obj;
                    }
                    else if (obj is Boolean)
                    {
                        // Convert.ToByte maps true to 1 and false to 0.
                        val = Convert.ToByte((Boolean)obj);
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // Parses in base 10. Any failure is rethrown to the caller, for
                                // example an OverflowException for "256" or a FormatException for
                                // "abc".
                                val = Convert.ToByte(tempS, 10);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Byte", null, null);
                            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseByte(): Invalid conversion: " + e);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseByte(obj,name)");
            }
        }

        //Return the incoming value as a signed byte
        protected internal SByte ParseSignedByte(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseSignedByte(obj,name)");
            try
            {
                SByte val = 0;

                if (obj != null)
                {
                    if (obj is SByte)
                    {
                        val = (SByte)obj;
                    }
                    else if (obj is Byte)
                    {
                        // Byte values are reinterpreted as signed when arithmetic is unchecked,
                        // for example 200 becomes -56.
                        val = (SByte)(Byte)obj;
                    }
                    else if (obj is Boolean)
                    {
                        // true becomes 1 and false becomes 0.
                        val = Convert.ToSByte((Boolean)obj);
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // Base-10 parse limited to -128..127. For example, "-128" succeeds
                                // and "128" raises an OverflowException that is rethrown.
                                val = Convert.ToSByte(tempS, 10);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "SignedByte", null, null);
                            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseSignedByte(): Invalid conversion: " + e);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseSignedByte(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseSignedByte(obj,name)");
            }
        }

        //Return the value as a char
        protected internal Char ParseChar(object obj, string name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseChar(obj,name)");
            try
            {
                Char val = '\0';

                if (obj != null)
                {
                    if (obj is Char)
                    {
                        val = (Char)obj;
                    }
                    else if (obj is Int16)
                    {
                        // An Int16 is taken as a UTF-16 code unit, so 65 becomes 'A'. A negative
                        // short maps to a high code unit when arithmetic is unchecked.
                        val = (Char)(Int16)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // Convert.ToChar needs a string of exactly one character; "" or
                                // "AB" raise a FormatException, which is rethrown.
                                val = Convert.ToChar(tempS);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Char", null, null);
                            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseChar(): Invalid conversion: " + e);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseChar(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseChar(obj,name)");
            }
        }

        //Return the value as a double
        protected internal Double ParseDouble(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseDouble(obj,name)");
            try
            {
                Double val = 0.0;
                if (obj != null)
                {
                    if (obj is Double)
                    {
                        val = (Double)obj;
                    }
                    else if (obj is Single)
                    {
                        // A Single widens implicitly to Double without loss.
                        val = (Single)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                val = Convert.ToDouble(tempS);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Double", null, null);
                            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + e);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseDouble(obj,name)");
            }
        }

        //Return the value as a float
        protected internal Single ParseSingle(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseSingle(obj,name)");
            try
            {
                Single val = 0.0f;
                if (obj != null)
                {
                    // Only an exact float is accepted directly. Double, Int32 and other numeric
                    // types fall to the string test and then to the conversion exception.
                    if (obj is float)
                    {
                        val = (Single)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // The current culture governs parsing, as in ParseDouble, and
                                // parse failures are rethrown.
                                val = Convert.ToSingle(tempS);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Single", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseSingle(obj,name)");
            }
        }

        //Return the value as an integer
        protected internal Int32 ParseInt32(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseInt32(obj,name)");
            try
            {
                Int32 val = 0;
                if (obj != null)
                {
                    // An exact Int32 is unboxed directly. The string case comes next so text is
                    // parsed before any other type test.
                    if (obj is Int32)
                    {
                        val = (Int32)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // Convert.ToInt32 on a string parses decimal text. For example,
                                // "42" gives 42, and "3000000000" overflows and is rethrown.
                                val = Convert.ToInt32(tempS);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        // The following checks happen only if we do not have a string.
                        else if (obj is Boolean)
                        {
                            // true becomes 1 and false becomes 0.
                            val = Convert.ToInt32((Boolean)obj);
                        }
                        else if (obj is Byte)
                        {
                            // Byte and Int16 always fit in Int32, so these widenings cannot
                            // overflow.
                            val = Convert.ToInt32((Byte)obj);
                        }
                        else if (obj is Int16)
                        {
                            val = Convert.ToInt32((Int16)obj);
                        }
                        else if (obj is DeliveryMode)
                        {
                            val = (Int32)obj;
                        }
                        else if (obj is System.Text.Encoding)
                        {
                            val = (Int32)obj;
                        }
                        else if (obj is AcknowledgeMode)
                        {
                            // The enum is cast to its integer value.
                            val = (Int32)(AcknowledgeMode)obj;
                        }
                        else
                        {
                            // Types not listed, including Int64, Single and Double, are refused
                            // rather than truncated.
                            XMSException e = NewBadConvertException(obj, name, "Int32", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseInt32(obj,name)");
            }
        }

        //Return the value as a long
        protected internal Int64 ParseInt64(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseInt64(obj,name)");
            try
            {
                Int64 val = 0;
                if (obj != null)
                {
                    if (obj is Int64)
                    {
                        // An exact Int64 is unboxed directly. Other integral types are widened
                        // below, after the string check.
                        val = (Int64)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // Decimal text is parsed; for example, "-9" gives -9, and a value
                                // out of the Int64 range rethrows OverflowException.
                                val = Convert.ToInt64(tempS);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        // The following checks happen only if we do not have a string.
                        else if (obj is Boolean)
                        {
                            val = Convert.ToInt64((Boolean)obj);
                        }
                        else if (obj is Byte)
                        {
                            val = Convert.ToInt64((Byte)obj);
                        }
                        else if (obj is Int16)
                        {
                            val = Convert.ToInt64((Int16)obj);
                        }
                        else if (obj is Int32)
                        {
                            // Every accepted source type fits in Int64, so none of these widenings
                            // can lose information.
                            val = Convert.ToInt64((Int32)obj);
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Int64", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseInt64(obj,name)");
            }
        }

        //Return the value as a short
        protected internal Int16 ParseInt16(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseInt16(obj,name)");
            try
            {
                Int16 val = 0;
                if (obj != null)
                {
                    if (obj is Int16)
                    {
                        val = (Int16)obj;
                    }
                    else
                    {
                        string tempS = obj as string;
                        if (tempS != null)
                        {
                            try
                            {
                                // Strings outside -32768..32767 raise an OverflowException, for
                                // example "40000", which is rethrown.
                                val = Convert.ToInt16(tempS);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        else if (obj is Boolean)
                        {
                            // Only Boolean and Byte are widened. An Int32 is refused even when its
                            // value would fit in a short.
                            val = Convert.ToInt16((Boolean)obj);
                        }
                        else if (obj is Byte)
                        {
                            val = Convert.ToInt16((Byte)obj);
                        }
                        else
                        {
                            XMSException e = NewBadConvertException(obj, name, "Int16", null, null);
                            throw e;
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                   "INVALID_NULL_VALUE_CWSMQ0200",
                                                   new object[] { name }, null, this, tc, null);
                }
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseInt16(obj,name)");
            }
        }

        //Converts the incoming value to a proper String value.
        protected internal String ParseString(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseString(obj,name)");
            try
            {
                String s = null;
                // A byte array becomes two uppercase hex digits per byte, for example {0x0A, 0xFF}
                // gives "0AFF".
                if (obj is Byte[])
                {
                    Byte[] ba = (Byte[])obj;
                    // The builder capacity is twice the array length, so arrays over
                    // Int32.MaxValue / 2 bytes would overflow that product and are refused with
                    // the conversion exception.
                    if (ba.Length > Int32.MaxValue / 2)
                    {
                        XMSException e = NewBadConvertException(obj, name, "String", null, null);
                        throw e;
                    }
                    StringBuilder hs = new StringBuilder(ba.Length * 2);
                    char[] HEX_CHAR_TABLE = {
                                                '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
                                                'A', 'B', 'C', 'D', 'E', 'F'
                                              };
                    foreach (byte b in ba)
                    {
                        // The high nibble is emitted first, then the low nibble. For 0xFF both
                        // index 15, giving "FF".
                        hs.Append(HEX_CHAR_TABLE[(b >> 4) & 0xf]);
                        hs.Append(HEX_CHAR_TABLE[b & 0xf]);

                    }
                    s = hs.ToString();
                }
                else
                {
                    // Strings pass through unchanged, other objects use their own ToString (an
                    // Int32 42 gives "42"), and null stays null without an exception.
                    s = obj as string;
                    if (s == null && obj != null)
                        s = obj.ToString();
                }

                return s;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseString(obj,name)");
            }
        }

        //Converts the incoming value to a byte array
        protected internal Byte[] ParseBytes(Object obj, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseBytes(obj,name)");
            try
            {
                Byte[] retValue = null;

                if (obj != null)
                {
                    if (obj is Byte[])
                    {
                        // The stored array is returned itself, not copied, unlike
                        // GetBytesProperty, so callers share it with the table.
                        retValue = (Byte[])obj;
                    }
                    else
                    {
                        XMSException e = NewBadConvertException(obj, name, "Byte[]", null, null);
                        throw e;
                    }
                }

                return retValue;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseBytes(obj,name)");
            }
        }

        //Converts the incoming value to a proper value containing the given “type”
        protected internal Object ParseObjectAsType(Object obj, Type type, String name)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ParseObjectAsType(obj,name)");
            try
            {
                Object retValue = null;

                // A null obj returns null for every requested type, so the null-value exceptions
                // of the individual parsers are never reached from here.
                if (obj != null)
                {
                    if (type == typeof(String))
                    {
                        if (obj is Byte[])
                        {
                            // For a String target a byte array is decoded as UTF-8 text, whereas
                            // ParseString would render the same bytes as hex.
                            retValue = System.Text.Encoding.UTF8.GetString((Byte[])obj);
                        }
                        else
                        {
                            retValue = ParseString(obj, name);
                        }
                    }
                    else if (type == typeof(Boolean))
                    {
                        retValue = ParseBoolean(obj, name);
                    }
                    else if (type == typeof(Byte))
                    {
                        retValue = ParseByte(obj, name);
                    }
                    else if (type == typeof(Byte[]))
                    {
                        retValue = ParseBytes(obj, name);
                    }
                    else if (type == typeof(Char))
                    {
                        retValue = ParseChar(obj, name);
                    }
                    else if (type == typeof(Int16))
                    {
                        retValue = ParseInt16(obj, name);
                    }
                    else if (type == typeof(Int32))
                    {
                        retValue = ParseInt32(obj, name);
                    }
                    else if (type == typeof(Int64))
                    {
                        retValue = ParseInt64(obj, name);
                    }
                    else if (type == typeof(Single))
                    {
                        retValue = ParseSingle(obj, name);
                    }
                    else if (type == typeof(Double))
                    {
                        retValue = ParseDouble(obj, name);
                    }
                    else
                    {
                        // Types with no converter, for example Decimal or SByte, raise the
                        // conversion exception naming the full type.
                        XMSException e = NewBadConvertException(obj, name, type.ToString(), null, null);
                        throw e;
                    }
                }

                // Value-type results come back boxed as Object, so callers must unbox to the
                // requested type.
                return retValue;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ParseObjectAsType(obj,name)");
            }
        }
        #endregion

        #region overriden Object class methods
        public override Boolean Equals(Object obj)
        {
            Boolean isEqual = true;
            if (obj == null)
            {
                // A null argument is never equal.
                return false;
            }

            // Compare type names
            if (!this.GetType().FullName.Equals(obj.GetType().FullName))
            {
                // Full runtime type names must match exactly, so a derived context is never equal
                // to a base-class context holding the same values.
                isEqual = false;
            }
            else
            {
                try
                {
                    // The cast cannot fail after the type name check, but any exception raised
                    // while comparing values also makes the contexts unequal.
                    isEqual = CompareContexts(this, (XmsReadablePropertyContextImpl)obj);
                }
                catch (Exception)
                {
                    // Exceptions from parsing or casting, such as a non-string key, are caught
                    // here and turned into false.
                    isEqual = false;
                }
            }
            return isEqual;
        }

        private Boolean CompareContexts(XmsReadablePropertyContextImpl a,
                                        XmsReadablePropertyContextImpl b)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "CompareContexts(XmsReadablePropertyContextImpl a, XmsReadablePropertyContextImpl b)");
            try
            {
                // The same instance is always equal to itself, so the per-key walk is skipped.
                if (b == a)
                {
                    return true;
                }
                // Get the properties hashtable
                Hashtable aHash = a.properties_;
                Hashtable bHash = b.properties_;

                // Differing entry counts settle the result early. With equal counts, checking
                // every key of a against b is enough to compare the key sets.
                if (aHash.Count != bHash.Count)
                {
                    return false;
                }
                try
                {
                    IEnumerator keys = aHash.Keys.GetEnumerator();
                    while (keys.MoveNext())
                    {
                        Object k = keys.Current;
                        // Values are compared by their string form, so an Int32 1 and the string
                        // "1" stored under the same key compare equal, and a byte array compares
                        // by its hex text.
                        String pA = a.GetStringProperty((String)k);
                        if (pA == null)
                        {
                            // A null value in a matches only if b holds the same key with a null
                            // value. A key missing from b makes the contexts unequal.
                            if (b.GetStringProperty((String)k) == null && bHash.Contains(k))
                                continue;
                            else
                                return false;
                        }
                        else if (!pA.Equals(b.GetStringProperty((String)k)))
                        {
                            // A value present in a but different or absent in b ends the
                            // comparison with false.
                            return false;
                        }
                    }
                }
                // NPE will be thrown if there is a name mismatch on the two contexts.
                // This is a good way to return false, when the props are meant to differ.
                catch (NullReferenceException)
                {
                    // A null-reference failure during the walk is treated as unequal.
                    return false;
                }
                return true;
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "CompareContexts(XmsReadablePropertyContextImpl a, XmsReadablePropertyContextImpl b)");
            }
        }

        public override String ToString()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ToString()");
            StringBuilder res = new StringBuilder();

            try
            {
                String key;
                Object propVal = null;

                lock (properties_)
                {

                    // Enumeration happens under the table's lock, so writers that also lock it
                    // cannot change the table while the output is built.
                    foreach (Object o in properties_)
                    {
                        // The entry's key text decides masking. The password value is never looked
                        // up or printed.
                        key = ((DictionaryEntry)o).Key.ToString();
                        // Dont print out the password..
                        if (key == PASSWORD_PROPERTY)
                        {
                            res.Append(key + " : " + "********" + Environment.NewLine);
                            continue;
                        }
                        // The value is looked up again by the key's string form rather than taken
                        // from the entry.
                        propVal = properties_[key];
                        // Entries whose value is null are left out, so the output lists only
                        // non-null properties, one "key : value" per line.
                        if (propVal != null)
                        {
                            res.Append(key + " : " + propVal.ToString() + Environment.NewLine);
                        }
                    } // End foreach
                } // End lock
            }
            finally
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ToString()");
            }
            return res.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }

}
