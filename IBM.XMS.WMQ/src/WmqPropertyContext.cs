/*
 * Wraps a generic XMS property context and forwards every typed property get and set to it, adding
 * trace dumps that hide the password property's value. The constructor either adopts a supplied
 * delegate or creates a local context when none is given. When the supplied delegate asks for a
 * back reference, the constructor registers itself as that delegate's provider context. Derived
 * classes use the name checks, which accept any name in a shared static table of known property
 * names and otherwise require Java identifier syntax. They also use the bad-conversion helpers,
 * whose exception type depends on IsMessageProperty. The caching and validation members are
 * overridable defaults that do nothing here.
 */
namespace IBM.XMS.WMQ
{
    using System;
    using System.Collections;
    using System.Globalization;
    using IBM.XMS.Client.Impl;
    using IBM.XMS.Util;
    using IBM.XMS.Provider;


    /// <summary>
    /// Wmq implementation of the XMS property context.
    /// </summary>
    /// <remarks>
    /// <para><B>Purpose:</B></para>
    ///
    /// <para>This class is the WebSphere MQ base Property Context implementation class.
    ///  If a generic delegate (i.e. a provider delegate) is passed
    ///  in on the constructor, the <code>WMQ</code> methods are delegated
    ///  to it. Otherwise, a local property context is created and used.</para>
    ///
    /// <para>Message and Destination classes delegate much of their interface to this class</para>
    ///
    /// </remarks>
    internal class WmqPropertyContext : XmsPropertyContext,
            XmsReadablePropertyContext, IValidationInterface,
            IPropertyCache
    {
        #region Internal Members

        /// <summary>
        /// Base answer is false; a derived class that returns true makes NewBadConvertException
        /// build a MessageFormatException instead of a plain XMSException.
        /// </summary>
        internal virtual bool IsMessageProperty
        {
            get { return false; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Direct getter/setter interface to properties into underlying instance.
        ///
        /// We do not catch any exceptions, allows C# compiler to report correct signature
        /// of the call.
        /// </summary>
        internal object this[string name]
        {
            set
            {
                // Routing through SetObjectProperty keeps the trace dump and the password masking
                // that the typed setter applies.
                SetObjectProperty(name, value);
            }
            get
            {
                // Reads go through GetObjectProperty, so they get the same null-delegate check,
                // trace dump and password masking as that getter.
                return GetObjectProperty(name);
            }
        }

		#region JMS Interface (methods of XmsReadablePropertyContext)
		/// <summary>
		/// Each typed getter follows the same steps: diagnostic check, call on the delegate through
		/// the readable interface, optional trace dump, then return.
		/// </summary>
		public virtual byte[] GetBytesProperty(string name)
		{
			// CheckNotNullDelegate only writes a diagnostic record when the delegate is missing;
			// it does not throw, so the cast and call below still run against the field.
			CheckNotNullDelegate();
			// The field is declared as XmsPropertyContext, so the cast to the readable interface
			// is needed to reach the getters; a delegate that does not implement it makes the cast
			// throw InvalidCastException.
			byte[] retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetBytesProperty(name);
			// The dump runs only when trace dumping is on and after the value has been fetched, so
			// a get that throws leaves no dump entry.
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetBytesProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual bool GetBooleanProperty(string name)
		{
			CheckNotNullDelegate();
			bool retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetBooleanProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetBooleanProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual byte GetByteProperty(string name)
		{
			CheckNotNullDelegate();
			byte retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetByteProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetByteProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual short GetSignedByteProperty(string name)
        {
            // The unsigned byte is reinterpreted as signed and widened to short, so a stored 0xFF
            // comes back as -1 and 0x7F as 127; results always fall in -128 to 127.
            return (sbyte)GetByteProperty(name);
        }

        public virtual char GetCharProperty(string name)
		{
			CheckNotNullDelegate();
			char retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetCharProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetCharProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual short GetShortProperty(string name)
		{
			CheckNotNullDelegate();
			short retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetShortProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetShortProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual int GetIntProperty(string name)
		{
			CheckNotNullDelegate();
			int retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetIntProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetIntProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual long GetLongProperty(string name)
		{
			CheckNotNullDelegate();
			long retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetLongProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetLongProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual float GetFloatProperty(string name)
		{
			CheckNotNullDelegate();
			float retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetFloatProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetFloatProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual double GetDoubleProperty(string name)
		{
			CheckNotNullDelegate();
			double retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetDoubleProperty(name);
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "GetDoubleProperty(String)", retVal);
			}
			return retVal;
		}

		public virtual object GetObjectProperty(string name)
		{
			CheckNotNullDelegate();
			object retVal =((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetObjectProperty(name);
			if (tc.DumpEnabled)
			{
                // Only the exact, case-sensitive name XMSC_PASSWORD is masked, and only in the
                // trace; the value itself is returned unchanged.
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Dump(tc, "GetObjectProperty(String)", "*******");
                else
				    Tr.Dump(tc, "GetObjectProperty(String)", retVal);
			}
			return retVal;
		}


		public virtual string GetStringProperty(string name)
		{
			CheckNotNullDelegate();
			string retVal = ((XmsReadablePropertyContext)xmsPropertyContextInstance_).GetStringProperty(name);
			if (tc.DumpEnabled)
			{
                // Same masking as in GetObjectProperty, keyed on the exact name.
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Dump(tc, "GetStringProperty(String)", "*******");
                else
				    Tr.Dump(tc, "GetStringProperty(String)", retVal);
			}
			return retVal;
		}

		/// <summary>
		/// Setters dump the value first and then forward it to the delegate; this class does no
		/// name checking on the set path itself.
		/// </summary>
		public virtual void SetBytesProperty(string name, byte[] value)
		{
            if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetBytesProperty(String,Byte[])", value);
			}
			xmsPropertyContextInstance_.SetBytesProperty(name, value);
		}

		public virtual void SetBooleanProperty(string name, bool value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetBooleanProperty(String,Boolean)", value);
			}
			xmsPropertyContextInstance_.SetBooleanProperty(name, value);
		}

		public virtual void SetByteProperty(string name, byte value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetByteProperty(String,Byte)", value);
			}
			xmsPropertyContextInstance_.SetByteProperty(name, value);
		}

		public virtual void SetSignedByteProperty(string name, short value)
		{
			// In an unchecked context the short keeps its low eight bits as an sbyte and is then
			// reinterpreted as byte, so -1 is stored as 255 and -128 as 128; for values in -128 to
			// 127 this is the inverse of GetSignedByteProperty.
			SetByteProperty(name, (byte)(sbyte)value);
		}

		public virtual void SetCharProperty(string name, char value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetCharProperty(String,Char)", value);
			}
			xmsPropertyContextInstance_.SetCharProperty(name, value);
		}

		public virtual void SetShortProperty(string name, short value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetShortProperty(String,Int16)", value);
			}
			xmsPropertyContextInstance_.SetShortProperty(name, value);
		}

		public virtual void SetIntProperty(string name, int value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetIntProperty(String,Int32)", value);
			}
			xmsPropertyContextInstance_.SetIntProperty(name, value);
		}

		public virtual void SetLongProperty(string name, long value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetLongProperty(String,Int64)", value);
			}
			xmsPropertyContextInstance_.SetLongProperty(name, value);
		}

		public virtual void SetFloatProperty(string name, float value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetFloatProperty(String,Single)", value);
			}
			xmsPropertyContextInstance_.SetFloatProperty(name, value);
		}

		public virtual void SetDoubleProperty(string name, double value)
		{
			if (tc.DumpEnabled)
			{
				Tr.Dump(tc, "SetDoubleProperty(String,Double)", value);
			}
			xmsPropertyContextInstance_.SetDoubleProperty(name, value);
		}

		public virtual void SetObjectProperty(string name, object value)
		{
			if (tc.DumpEnabled)
			{
                // The masked dump mirrors the getters, so a password set through this method or
                // through the indexer shows only asterisks in the trace.
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Dump(tc, "SetObjectProperty(String,Object)", "*******");
                else
				    Tr.Dump(tc, "SetObjectProperty(String,Object)", value);
			}
			xmsPropertyContextInstance_.SetObjectProperty(name, value);
		}

		public virtual void SetStringProperty(string name, string value)
		{
			if (tc.DumpEnabled)
			{
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Dump(tc, "SetStringProperty(String,String)", "*******");
                else
				    Tr.Dump(tc, "SetStringProperty(String,String)", value);
			}
			xmsPropertyContextInstance_.SetStringProperty(name, value);
		}
		#endregion

        #endregion

        #region Methods for use by derived classes

		/// <summary>
		/// Builds only the localized text for a failed type conversion, without creating an
		/// exception; obj must be non-null because its runtime type is read.
		/// </summary>
		internal string GetBadConvertMessage(object obj, string propName, string dType)
		{
			if (tc.EntryEnabled) {Tr.Entry(tc, "GetBadConvertMessage");}
			string typeName = null;
			// Byte arrays get the fixed name Byte[]; any other value is named by the short name of
			// its runtime type, such as Int32 for a boxed int.
			if (obj is byte[])
			{
				typeName = "Byte[]";
			}
			else
			{
				typeName = obj.GetType().Name;
			}
			// The message takes three inserts in this order: property name, actual type name,
			// requested type; for example, property count holding a String and requested as Int32.
			string errMsg = XMSErrUtil.NLS.FormatResString("INVALID_TYPE_CONVERSION_CWSMQ0009", propName, typeName, dType);
			if (tc.EntryEnabled) {Tr.Exit(tc, "GetBadConvertMessage");}
			return errMsg;
		}

		/// <summary>
		/// Creates the conversion error but does not throw it, leaving the throw to the caller; it
		/// uses the same three inserts as GetBadConvertMessage.
		/// </summary>
		internal XMSException NewBadConvertException(object obj, string propName, string dType, TraceComponent callerTc, string trcMsg)
		{
			if (tc.EntryEnabled) {Tr.Entry(tc, "NewBadConvertException");}

			string typeName = null;
			if (obj is byte[])
			{
				typeName = "Byte[]";
			}
			else
			{
				typeName = obj.GetType().Name;
			}

			Type excType = typeof(XMSException);
			// Message properties report conversion failures as MessageFormatException, all other
			// contexts as XMSException.
			if (IsMessageProperty)
			{
				excType = typeof(MessageFormatException);
			}

			XMSException xmse = null;
			if ((object)tc != null)
			{
                xmse = (XMSException)XMSErrUtil.NewException(excType,
                        "INVALID_TYPE_CONVERSION_CWSMQ0009",
                        new Object[] { propName, typeName, dType }, null,
                        this, tc, null);
			}
			else
			{
				xmse = (XMSException)XMSErrUtil.NewException(excType,
						"INVALID_TYPE_CONVERSION_CWSMQ0009",
						new Object[] { propName, typeName, dType}, null, null);
			}

			if (tc.EntryEnabled) {Tr.Exit(tc, "NewBadConvertException");}

			return xmse;
		}

        /// <summary>
        /// Names found in the known-name table are accepted with no further checks. Any other name
        /// must have Java identifier syntax, or an XMSException with INVALID_PROPNAME_CWSMQ0133 is
        /// thrown. The name must be non-empty, which CheckPropName ensures by running
        /// CheckNotNullPropName first.
        /// </summary>
        private void CheckSettablePropertyName(string propertyName)
		{
			if (tc.EntryEnabled) {Tr.Entry(tc, "CheckSettablePropertyName()");}
			try
			{
				// The lookup uses the Hashtable's default comparer, which is exact and
				// case-sensitive, so jmsType is not treated as the known JMSType.
				if (! xmsPropertyNames_.ContainsKey(propertyName))
				{
                    // compliment of java implementation, for lowspeed sanity checking, properties are
                    // java identifiers.
				    if (propertyName == null || !IsJavaIdentifierStart(propertyName[0]))
                    {
					    // The first character must be a valid identifier start; for example, 1abc
					    // fails here.
					    throw XMSErrUtil.NewException(typeof(XMSException),
						    				"INVALID_PROPNAME_CWSMQ0133",
							    			new Object[] {propertyName}, null,
								    		this, tc, null);
                    }

				    // Every character, the first included, must also be a valid identifier part;
				    // my-prop fails at the hyphen, while my_prop$2 passes.
				    for (int i = 0, e = propertyName.Length; i < e; ++i)
                    {
						if (!IsJavaIdentifierPart(propertyName[i]))
                        {
							throw XMSErrUtil.NewException(typeof(XMSException),
								    "INVALID_PROPNAME_CWSMQ0133",
									new Object[] {propertyName}, null,
									this, tc, null);
                        }
				    }
                }
			}
			finally
			{
				if (tc.EntryEnabled) {Tr.Exit(tc, "CheckSettablePropertyName()");}
			}
        }

        /// <summary>
        /// Accepts letters, currency symbols such as $ and connector punctuation such as _; digits
        /// are rejected, so a name cannot begin with one.
        /// </summary>
        internal static bool IsJavaIdentifierStart(char c)
		{
            // Char.IsLetter covers every letter category, so the category lookup below is only
            // reached for non-letters.
            if (Char.IsLetter(c))
			{
				return true;
			}

		    UnicodeCategory cat = Char.GetUnicodeCategory(c);

			if (cat == UnicodeCategory.CurrencySymbol ||
				cat == UnicodeCategory.ConnectorPunctuation)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Mirrors the java identifier part rules.
        /// Note that although a .Net char is not the same as java char of 16-bits
        /// we are making a conscious decision to make the same checks function
        /// identical between WMQ and JMS.
		/// </summary>
		internal static bool IsJavaIdentifierPart(char c)
		{
			// Besides letters, accepts currency and connector characters, decimal digits, letter
			// numbers and both kinds of combining mark, plus the control and format characters
			// that Java treats as identifier-ignorable. Space is in the SpaceSeparator category
			// and is rejected.
			if (Char.IsLetter(c))
			{
				return true;
			}

			UnicodeCategory cat = Char.GetUnicodeCategory(c);

			if (cat == UnicodeCategory.CurrencySymbol)
			{
				return true;
			}

			if (cat == UnicodeCategory.ConnectorPunctuation)
			{
				return true;
			}

			if (cat == UnicodeCategory.DecimalDigitNumber)
			{
				return true;
			}

			if (cat == UnicodeCategory.LetterNumber)
			{
				return true;
			}

			if (cat == UnicodeCategory.SpacingCombiningMark)
			{
				return true;
			}

			if (cat == UnicodeCategory.NonSpacingMark)
			{
				return true;
			}

			// These three ranges hold control characters, which no category test above accepts, so
			// they need explicit range checks; 0x09 to 0x0D and 0x1C to 0x1F fall outside them and
			// are rejected.
			if (c >= '\u0000' && c <= '\u0008')
			{
				return true;
			}

			if (c >= '\u000E' && c <= '\u001B')
			{
				return true;
			}

			if (c >= '\u007f' && c <= '\u009f')
			{
				return true;
			}

			// Format characters such as the zero-width joiner U+200D are accepted anywhere after
			// the first character.
			if (cat == UnicodeCategory.Format)
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// Rejects null with ArgumentNullException and the empty string with ArgumentException,
        /// both carrying INVALID_PROPNAME_CWSMQ0133. The insert is the word null or a pair of quote
        /// marks, so the message shows which case occurred. Whitespace-only names pass here and are
        /// left to CheckSettablePropertyName.
        /// </summary>
        protected virtual void CheckNotNullPropName(string name, string callingMethodName)
        {
			bool nameIsNull = (name == null);
		    // The two flags never both hold, so exactly one exception type is chosen when the name
		    // is rejected.
		    bool emptyString = nameIsNull ? false : name == "";

            if (nameIsNull || emptyString)
			{
        		if (tc.DebugEnabled) {Tr.Debug(tc, "CheckPropName(): Invalid field name: " + name +
						" as parameter to " + callingMethodName);}
				throw XMSErrUtil.NewException((nameIsNull ? typeof (System.ArgumentNullException) : typeof (System.ArgumentException)),
													"INVALID_PROPNAME_CWSMQ0133",
													new object[] { ( emptyString ? "\"\"" : "null")}, null,
													this, tc, null);
			}
        }

        /// <summary>
        /// Order matters here. CheckSettablePropertyName looks the name up in a Hashtable and reads
        /// its first character, which fails on null or empty input with runtime exceptions instead
        /// of the property-name error.
        /// </summary>
        protected virtual void CheckPropName(string name, string callingMethodName)
        {
            CheckNotNullPropName(name, callingMethodName);
            CheckSettablePropertyName(name);
        }

		#endregion Methods for use by derived classes

		#region XMSPropertyContext additional interfaces

		/// <summary>
		/// A property counts as present when GetObjectProperty returns non-null, so a property
		/// whose value is null reports false.
		/// </summary>
		public virtual bool PropertyExists(string propertyName)
		{
			if (tc.EntryEnabled) {Tr.Entry(tc, "PropertyExists");}
			bool Result = false;
			try
			{
				// Any failure other than IllegalStateException is swallowed and reported as
				// absence, so a lookup that throws returns false; IllegalStateException is logged
				// and rethrown to the caller.
				Result = (GetObjectProperty(propertyName) != null);
			}
			catch(IllegalStateException ise)
			{
				// Print a message and rethrow the exception
        		if (tc.DebugEnabled) {Tr.Debug(tc, "PropertyExists(): Illegal State Exception, closing, throwing ");}
				throw ise;
			}
			catch(Exception)
			{

			}
			if (tc.EntryEnabled) {Tr.Exit(tc, "PropertyExists: Result = " + Result);}
            return Result;
		}



		#endregion XMSPropertyContext additional interfaces

		#region Methods overriden by derived classes

		// By default, this class does not participate in the client managed properties mechanism

		public virtual Hashtable BatchProperties
		{
			// The table is handed straight to the delegate; this class keeps no reference to it,
			// and the property has no getter.
			set
			{
				xmsPropertyContextInstance_.BatchProperties = value;
			}
		}

		/// <summary>
		/// These mapping hooks return null for every input; derived classes that take part in
		/// canonical mapping override them.
		/// </summary>
		public virtual ArrayList MapToCanonical(string keyIn, object valueIn)
		{
			return null;
		}

		public virtual string GetCanonicalKey(string keyIn)
		{
			return null;
		}

		public virtual object MapFromCanonical(string keyIn, object valueIn)
		{
			return null;
		}

		/// <summary>
		/// Accepts every name and value; CrossPropertyValidate below likewise returns null for any
		/// state.
		/// </summary>
		public virtual bool ValidateProperty(string name, object  value)
		{
			return true;
		}

		public virtual string CrossPropertyValidate()
		{
			return null;
		}

		/// <summary>
		/// This class holds no cache: lookups return null, SetCachedValue and ContainsCachedValue
		/// return false, and the bulk fill and clear methods do nothing.
		/// </summary>
		public virtual object GetCachedValue(string key)
		{
			return null;
		}

		public virtual void GetCachedValueAll(Hashtable props)
		{
		}

		public virtual bool SetCachedValue(string key, object value)
		{
			return false;
  		}

		public virtual void ClearCachedValue(string key)
		{
		}

		public virtual void ClearCachedValueAll()
		{
		}

		public virtual bool ContainsCachedValue(string key)
		{
			return false;
		}

		/// <summary>
		/// Enumerates the names known to the delegate, after the same null-delegate diagnostic as
		/// the getters.
		/// </summary>
		public virtual IEnumerator PropertyNames
		{
				get
				{
				        CheckNotNullDelegate();
				        return ((XmsReadablePropertyContext)xmsPropertyContextInstance_).PropertyNames;
                }
		}

		#endregion

        #region Protected Methods and Constructor private
        /// <summary>
        /// Private, so no instance can be built without going through a constructor that sets the
        /// delegate.
        /// </summary>
        private WmqPropertyContext()
        {
        }

		/// <summary>
		/// A null propContext gives the instance its own XmsPropertyContextImpl; otherwise the
		/// supplied context is used directly, so any other holder of that context shares its
		/// contents.
		/// </summary>
		protected WmqPropertyContext(XmsPropertyContext propContext)
		{
			if (tc.EntryEnabled) {Tr.Entry(tc, "<Init>(XMSPropertyContext)");}
			if (propContext == null)
			{
				// Create a local XMS Property Context.
				xmsPropertyContextInstance_ = new XmsPropertyContextImpl();
			}
			else
			{
				xmsPropertyContextInstance_ = propContext;
				// A delegate that implements the callback interface receives a reference back to
				// this wrapper, so after construction the two objects refer to each other.
				if(propContext is ProviderPropertyContextCallback)
				{
					// Sets the provider property context
					((ProviderPropertyContextCallback)propContext).ProviderPropertyContext = this;
				}
			}
			if (tc.EntryEnabled) {Tr.Exit(tc, "<Init>(XMSPropertyContext)");}
		}

		/// <summary>
		/// Chooses the delegate exactly as the single-argument constructor does, and also stores
		/// the validator table.
		/// </summary>
		protected WmqPropertyContext(XmsPropertyContext propContext, Hashtable propValidators)
		{
			if (tc.EntryEnabled) {Tr.Entry(tc, "<Init>(XMSPropertyContext,Hashtable)");}
			if (propContext == null)
			{
				// Create a local XMS Property Context.
				xmsPropertyContextInstance_ = new XmsPropertyContextImpl();
			}
			else
			{
				xmsPropertyContextInstance_ = propContext;
				if(propContext is ProviderPropertyContextCallback)
				{
					// Sets the provider property context
					((ProviderPropertyContextCallback)propContext).ProviderPropertyContext = this;
				}
			}
			// The table is kept by reference, so later changes the caller makes to it are visible
			// here.
			propertyValidators_ = propValidators;
			if (tc.EntryEnabled) {Tr.Exit(tc, "<Init>(XMSPropertyContext)");}
		}

        /// <summary>
        /// When the delegate is null, this only records a diagnostic through FFDCFilter under probe
        /// id XM003003; the caller continues afterwards.
        /// </summary>
        private void CheckNotNullDelegate()
        {
            if (xmsPropertyContextInstance_ == null)
            {
				Hashtable debugMap = new Hashtable();
        		debugMap["message"] = "jmsPropertyContext delegate is null";
        		debugMap["object"] = this;

				FFDCFilter.WriteFFST("checkNotNullDelegate()", "XM003003", tc, debugMap);
            }
        }
        #endregion

		#region Protected Data

		/// <summary>
		/// Set once by a constructor; every accessor in this class forwards to it.
		/// </summary>
		protected XmsPropertyContext xmsPropertyContextInstance_;

		/// <summary>
		/// Runs once, before the first instance is created or any static member is used,
		/// registering the trace component and filling the known-name table.
		/// </summary>
		static WmqPropertyContext()
		{
			tc = Tr.Register(typeof(WmqPropertyContext),"WMQClient", "IBM.XMS.NLS.CWSMQMessages");

			// Each key maps to true, and only the presence of a key is consulted, by
			// CheckSettablePropertyName. Names listed here bypass the identifier syntax check, so
			// their spelling and case must match exactly.
			xmsPropertyNames_ = new Hashtable(100);
			xmsPropertyNames_["XMSC_ACKNOWLEDGE_MODE"] = true;
			xmsPropertyNames_["XMSC_CLIENT_ID"] = true;
			xmsPropertyNames_["XMSC_CONNECTION_TYPE"] = true;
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

		/// <summary>
		/// Shared by all instances and derived classes; within this class it is filled only by the
		/// static constructor.
		/// </summary>
		protected static Hashtable xmsPropertyNames_;

		/// <summary>
		/// Assigned only by the two-argument constructor, so it stays null when the single-argument
		/// one is used.
		/// </summary>
		private Hashtable      propertyValidators_;

		/// <summary>
		/// Trace component shared by all instances; each Entry, Exit, Debug and Dump call in this
		/// class first checks the matching enabled flag.
		/// </summary>
		private static readonly TraceComponent tc;

		#endregion Protected Data

    }
}
