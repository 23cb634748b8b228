using System;
using System.Collections;
using System.Text;

using IBM.XMS;
using IBM.XMS.Util;

using IBM.XMS.Client.Impl;


namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// WmqMessageProps provides a set of methods for getting and setting message properties.
	/// This class is the base for all message properties for the WebSphere MQ provider.
	/// </summary>
	///
    public abstract class WmqMessageProps : IBM.XMS.XmsPropertyContext, XmsReadablePropertyContext
	{
		/// <summary>
		/// Gets the trace component.
		/// </summary>
        private static readonly IBM.XMS.Util.TraceComponent tc = Tr.Register(typeof(WmqMessageProps), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Gets or sets the properties.
		/// </summary>
		protected System.Collections.Hashtable properties_ = new System.Collections.Hashtable(15);

		/// <summary>
		/// Constructor
		/// </summary>
		protected WmqMessageProps()
		{
		}

		/// <summary>
		/// Sets a Boolean property value.
		/// Uses default trace component if none is provided
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetBooleanProperty
        public void SetBooleanProperty( String name, bool value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetBooleanProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetBooleanProperty(): name = " + name );
                Tr.Debug( tc, "SetBooleanProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetBooleanProperty()");
            }
        }


		/// <summary>
		/// Sets a signed byte (short) property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetSignedByteProperty
        public void SetSignedByteProperty( String name, short value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetSignedByteProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetSignedByteProperty(): name = " + name );
                Tr.Debug( tc, "SetSignedByteProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetSignedByteProperty()");
            }
        }


		/// <summary>
		/// Sets a byte property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetByteProperty
        public void SetByteProperty( String name, byte value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetByteProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetByteProperty(): name = " + name );
                Tr.Debug( tc, "SetByteProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetByteProperty()");
            }
        }


		/// <summary>
		/// Sets bytes property value.
		/// </summary>
		/// <exception cref="MessageFormatException">Always, as byte array properties are not supported.</exception>
        //~SetBytesProperty
        public void SetBytesProperty( String name, byte[] value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetBytesProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetBytesProperty(): name = " + name );
                Tr.Debug( tc, "SetBytesProperty(): value = " + value );
            }
            try
            {
                // Byte-array properties are refused on both set and get. The throw sits inside try
                // so the finally still writes the exit trace.
                throw WmqXmsErrUtil.NewException(typeof(MessageFormatException),
                                                 "INVALID_OBJECT_TYPE_CWSMQ0104",
                                                 new Object[] { "byte[]", name },
                                                 null,
                                                 this,
                                                 tc, null);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetBytesProperty()");
            }
        }


		/// <summary>
		/// Sets a char property value.
		/// </summary>
		/// <exception cref="MessageFormatException">Always, as char properties are not supported.</exception>
        //~SetCharProperty
        public void SetCharProperty( String name, char value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetCharProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetCharProperty(): name = " + name );
                Tr.Debug( tc, "SetCharProperty(): value = " + value );
            }
            try
            {
                // Char properties are refused like byte arrays, and the type name "Char" goes into
                // the message.
                throw WmqXmsErrUtil.NewException(typeof(MessageFormatException),
                                                 "INVALID_OBJECT_TYPE_CWSMQ0104",
                                                 new Object[] { "Char", name },
                                                 null,
                                                 this,
                                                 tc, null);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetCharProperty()");
            }
        }


		/// <summary>
		/// Sets a Double property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetDoubleProperty
        public void SetDoubleProperty( String name, double value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetDoubleProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetDoubleProperty(): name = " + name );
                Tr.Debug( tc, "SetDoubleProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetDoubleProperty()");
            }
        }


		/// <summary>
		/// Sets a float property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetFloatProperty
        public void SetFloatProperty( String name, float value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetFloatProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetFloatProperty(): name = " + name );
                Tr.Debug( tc, "SetFloatProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetFloatProperty()");
            }
        }


		/// <summary>
		/// Sets a Int property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetIntProperty
        public void SetIntProperty( String name, int value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetIntProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetIntProperty(): name = " + name );
                Tr.Debug( tc, "SetIntProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetIntProperty()");
            }
        }


		/// <summary>
		/// Sets a long property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetLongProperty
        public void SetLongProperty( String name, long value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetLongProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetLongProperty(): name = " + name );
                Tr.Debug( tc, "SetLongProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetLongProperty()");
            }
        }


		/// <summary>
		/// Sets an Object property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetObjectProperty
        public void SetObjectProperty( String name, Object value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetObjectProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetObjectProperty(): name = " + name );
                Tr.Debug( tc, "SetObjectProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetObjectProperty()");
            }
        }


		/// <summary>
		/// Sets a short property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetShortProperty
        public void SetShortProperty( String name, short value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetShortProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetShortProperty(): name = " + name );
                Tr.Debug( tc, "SetShortProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetShortProperty()");
            }
        }


		/// <summary>
		/// Sets a String property value.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
        //~SetStringProperty
        public void SetStringProperty( String name, String value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "SetStringProperty()");
            if (tc.DebugEnabled)
            {
                Tr.Debug( tc, "SetStringProperty(): name = " + name );
                Tr.Debug( tc, "SetStringProperty(): value = " + value );
            }
            try
            {
                // 157027
                if (!this.properties_.ContainsKey(name))
                    this.properties_.Add(name, value);
                else
                    this.properties_[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "SetStringProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the Boolean property with the specified name.
		/// </summary>
		/// <exception cref="NullReferenceException">If the retrieved property is a null.</exception>
		/// <exception cref="XMSException">If the retrieved property could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetBooleanProperty
        public bool GetBooleanProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetBooleanProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetBooleanProperty(): Name = " + name );

            try
            {
                Object obj = GetObjectProperty( name );
                return ParseBoolean( obj, name );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetBooleanProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the byte property with the specified name.
		/// </summary>
		/// <exception cref="NullReferenceException">If the retrieved property is a null.</exception>
		/// <exception cref="XMSException">If the retrieved property could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetByteProperty
        public byte GetByteProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetByteProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetByteProperty(): Name = " + name );

            try
            {
                Object obj = GetObjectProperty( name );
                byte byteValue = ParseByte( obj, name );
                if (tc.DebugEnabled)
                    Tr.Debug( tc, "GetByteProperty(): Returning byte : " + byteValue );
                return byteValue;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetByteProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the bytes property with the specified name.
		/// </summary>
		/// <exception cref="MessageFormatException">Always, as byte array properties are not supported.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetBytesProperty
        public byte[] GetBytesProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetBytesProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetBytesProperty(): Name = " + name );

            // The exit trace is written before the throw because this method has no try/finally.
            if (tc.EntryEnabled)
                Tr.Exit( tc, "GetBytesProperty()");
            throw WmqXmsErrUtil.NewException(typeof(MessageFormatException),
                                             "INVALID_OBJECT_TYPE_CWSMQ0104",
                                             new Object[] { "byte[]", name },
                                             null,
                                             this,
                                             tc, null);
        }


		/// <summary>
		/// Returns the value of the char property with the specified name.
		/// </summary>
		/// <exception cref="MessageFormatException">Always, as char properties are not supported.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetCharProperty
        public char GetCharProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetCharProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetCharProperty(): Name = " + name );

            if (tc.EntryEnabled)
                Tr.Exit( tc, "GetCharProperty()");
            throw WmqXmsErrUtil.NewException(typeof(MessageFormatException),
                                             "INVALID_OBJECT_TYPE_CWSMQ0104",
                                             new Object[] { "Char", name },
                                             null,
                                             this,
                                             tc, null);
        }


		/// <summary>
		/// Returns the value of the double property with the specified name.
		/// </summary>
		/// <exception cref="NullReferenceException">If the retrieved property is a null.</exception>
		/// <exception cref="XMSException">If the retrieved property could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetDoubleProperty
        public double GetDoubleProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetDoubleProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetDoubleProperty(): Name = " + name );

            // The result is held outside try so it is returned after the finally has written the
            // exit trace.
            double doubleValue = 0;
            try
            {
                Object obj = GetObjectProperty( name );
                doubleValue = ParseDouble( obj, name );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetDoubleProperty()");
            }
            return doubleValue;
        }


		/// <summary>
		/// Returns the value of the float property with the specified name.
		/// </summary>
		/// <exception cref="NullReferenceException">If the retrieved property is a null.</exception>
		/// <exception cref="XMSException">If the retrieved property could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetFloatProperty
        public float GetFloatProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetFloatProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetFloatProperty(): Name = " + name );

            try
            {
                Object obj = GetObjectProperty( name );
                float floatValue = ParseSingle( obj, name );
                if (tc.DebugEnabled)
                    Tr.Debug( tc, "GetFloatProperty(): Returns float : " + floatValue );
                return floatValue;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetFloatProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the int property with the specified name.
		/// </summary>
		/// <exception cref="NullReferenceException">If the retrieved property is a null.</exception>
		/// <exception cref="XMSException">If the retrieved property could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetIntProperty
        public int GetIntProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetIntProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetIntProperty(): Name = " + name );

            try
            {
                Object obj = GetObjectProperty( name );
                return ParseInt32( obj, name );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetIntProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the long property with the specified name.
		/// </summary>
		/// <exception cref="NullReferenceException">If the retrieved property is a null.</exception>
		/// <exception cref="XMSException">If the retrieved property could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetLongProperty
        public long GetLongProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetLongProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetLongProperty(): Name = " + name );
            try
            {
                Object obj = GetObjectProperty( name );
                long longValue = ParseInt64( obj, name );
                if (tc.DebugEnabled)
                    Tr.Debug( tc, "GetLongProperty(): Returns long : " + longValue );
                return longValue;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetLongProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the Object property with the specified name.
		/// </summary>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetObjectProperty
        public Object GetObjectProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetObjectProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetObjectProperty(): Name = " + name );
            // The Hashtable indexer returns null for an absent name, so a caller cannot tell a
            // missing property from one stored as null. Use PropertyExists for that.
            Object obj = properties_[name];
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetObjectProperty(): Obj = " + obj );
            if (tc.EntryEnabled)
                Tr.Exit( tc, "GetObjectProperty()");
            return obj;
        }


        //~GetSignedByteProperty
        public virtual short GetSignedByteProperty(String name)
        {
            // The trace points reuse the GetByteProperty labels, so trace output from this method
            // looks like GetByteProperty.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetByteProperty()");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetByteProperty(): Name = " + name);

            try
            {
                Object obj = GetObjectProperty(name);
                // The stored object goes through Convert.ToSByte before ParseSignedByte sees it,
                // so the Boolean and String branches there only ever receive an sbyte.
                // Convert.ToSByte on a null object returns 0, so a missing property reads as 0
                // here and does not throw NullReferenceException. An out-of-range value throws
                // OverflowException from Convert, not an XMSException.
                sbyte sbyteValue = ParseSignedByte(Convert.ToSByte(obj), name);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetByteProperty(): Returning byte : " + sbyteValue);
                return sbyteValue;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetByteProperty()");
            }
        }

        /// <summary>
		/// Returns the value of the short property with the specified name.
		/// </summary>
		/// <exception cref="XMSException">If the retrieved property is a null or could not
		/// be converted to a valid value.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetShortProperty
        public short GetShortProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetShortProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetShortProperty(): Name = " + name );

            try
            {
                Object obj = GetObjectProperty( name );
                short shortValue = ParseInt16( obj, name );
                if (tc.DebugEnabled)
                    Tr.Debug( tc, "GetShortProperty(): Returns short : " + shortValue );
                return shortValue;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetShortProperty()");
            }
        }


		/// <summary>
		/// Returns the value of the String property with the specified name.
		/// </summary>
		/// <exception cref="XMSException">If an internal error occurs.</exception>
		/// <seealso cref="IMessageProps.GetObjectProperty"/>
        //~GetStringProperty
        public String GetStringProperty( String name )
        {
            Object obj = null;
            String stringValue = null;
            if (tc.EntryEnabled)
                Tr.Entry( tc, "GetStringProperty()");
            if (tc.DebugEnabled)
                Tr.Debug( tc, "GetStringProperty(): Name = " + name );
            try
            {
                obj = GetObjectProperty( name );
                stringValue = ParseString( obj, name );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "GetStringProperty()");
            }
            return stringValue;
        }


		/// <summary>
		/// Checks whether a particular property exists. In other words, checks
		/// whether the provided property name is contained in PropertyContext.
		/// </summary>
		/// <param name="name">The name of the property to check if exists.</param>
        //~PropertyExists
        public bool PropertyExists( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "PropertyExists()");
            bool exists = properties_.ContainsKey( name );
            if (tc.DebugEnabled)
                Tr.Debug( tc, "PropertyExists(): Property " + name + "exists = " + exists );
            if (tc.EntryEnabled)
                Tr.Exit( tc, "PropertyExists()");
            return exists;
        }


		/// <summary>
		/// Removes a property by name. A null name is ignored.
		/// </summary>
		/// <param name="name">The name of the property to remove.</param>
        //~RemoveProperty
        public void RemoveProperty( String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "RemoveProperty()");
            // A null name is skipped because Hashtable.Remove throws ArgumentNullException on a
            // null key. Removing an absent name does nothing.
            if (name != null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug( tc, "RemoveProperty : name = " + name );
                properties_.Remove( name );
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug( tc, "RemoveProperty : name is null" );
            }
            if (tc.EntryEnabled)
                Tr.Exit( tc, "RemoveProperty()");
        }


		/// <summary>
		/// Removes all properties from the PropertyContext.
		/// </summary>
        //~ClearProperties
        public void ClearProperties()
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ClearProperties()");
            properties_.Clear();
            if (tc.EntryEnabled)
                Tr.Exit( tc, "ClearProperties()");
        }
        /// <summary>
		/// Retrieves an enumeration of all the property names currently in the PropertyContext.
		/// </summary>
		/// <returns>An enumeration of all property names in the PropertyContext.</returns>
        //~PropertyNames
        public System.Collections.IEnumerator PropertyNames
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry( tc, "PropertyNames.get()");
                // The enumerator is live over the table. Adding or removing a property while it is
                // in use makes the next MoveNext throw InvalidOperationException.
                System.Collections.IEnumerator enn = properties_.Keys.GetEnumerator();
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "PropertyNames.get()");
                return enn;
            }
        }



		/// <summary>
		/// Adds a hashtable to PropertyContext object.
		/// </summary>
		/// <value>A hashtable to be added.</value>
        //~BatchProperties
        public virtual System.Collections.Hashtable BatchProperties
        {
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry( tc, "BatchProperties.set()");
                try
                {
                    // Entries are copied one at a time through SetObjectProperty, so they merge
                    // with existing properties and overwrite same-named ones. A non-string key
                    // fails the cast, and entries copied before it stay in place. A null table
                    // throws before anything is copied.
                    IEnumerator en = value.Keys.GetEnumerator();
                    while (en.MoveNext())
                    {
                        Object obj = en.Current;
                        SetObjectProperty( (String)obj, value[obj] );
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit( tc, "BatchProperties.set()");
                }
            }
        }


		/// <summary>
		/// Parses given object to a Boolean value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object cannot be
		/// converted into a valid Boolean value.</exception>
		/// <exception cref="NullReferenceException">If the given object is null.</exception>
        //~ParseBoolean
        protected internal bool ParseBoolean( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseBoolean" );
            bool returnValue = false;

            try
            {
                if (obj != null)
                {
                    // Only Boolean and String values are accepted. A stored number such as an
                    // Int32 of 1 is refused with a conversion exception rather than read as true.
                    if (obj is Boolean)
                        returnValue = (Boolean)obj;
                    else if (obj is String)
                    {
                        String tmp = ((String)obj).ToString();
                        // "true"/"false" are matched without regard to case, and "1"/"0" are
                        // mapped to them, before Convert.ToBoolean runs. Any other text, such as
                        // "yes", reaches Convert.ToBoolean and raises a FormatException, not an
                        // XMSException.
                        if (String.Compare( tmp, "true", true ) == 0 || tmp == "1")
                            tmp = Boolean.TrueString;
                        else if (String.Compare( tmp, "false", true ) == 0 || tmp == "0")
                            tmp = Boolean.FalseString;
                        returnValue = Convert.ToBoolean( tmp );
                    }
                    else
                    {
                        XMSException ex = NewBadConvertException( obj, name, "Boolean", null, null );
                        throw ex;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseBoolean(): Retrieved object is null - " + name );
                    // A missing property and one stored as null both reach this point, because
                    // Hashtable returns null for an absent key.
                    throw new NullReferenceException( name );
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseBoolean: Result = " + returnValue);
            }
            return returnValue;
        }


		/// <summary>
		/// Parses given object to a byte value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object cannot be
		/// converted into a valid byte value.</exception>
		/// <exception cref="NullReferenceException">If the given object is null.</exception>
        //~ParseByte
        protected internal byte ParseByte( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseByte" );
            byte returnValue = 0;

            try
            {
                if (obj != null)
                {
                    if (obj is Byte)
                        returnValue = (Byte)obj;
                    else if (obj is Boolean)
                        returnValue = Convert.ToByte( (bool)obj );
                    else if (obj is String)
                    {
                        try
                        {
                            String data = obj as String;
                            // A leading minus sign is parsed as a signed byte and then cast, so
                            // "-1" gives 255 and "-128" gives 128. An empty string makes data[0]
                            // throw IndexOutOfRangeException before any conversion is tried.
                            if (data[0].CompareTo( '-' ) == 0)
                            {
                                returnValue = (Byte)Convert.ToSByte( data, 10 );
                            }
                            else
                            {
                                // Without a sign the text must lie in 0..255; anything else raises
                                // the Convert overflow or format exception unchanged.
                                returnValue = Convert.ToByte( data, 10 );
                            }
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "Byte", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug( tc, "ParseByte(): Invalid conversion: " + ex );
                        throw ex;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseByte(): Retrieved object is null - " + name );
                    throw new NullReferenceException( name );
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseByte: Result = " + returnValue);
            }
            return returnValue;
        }
        //~ParseSignedByte
        protected internal sbyte ParseSignedByte(object obj, String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ParseSignedByte(obj,name)");
            try
            {
                sbyte retSByte = 0;
                if (obj != null)
                {
                    if (obj is sbyte)
                        retSByte = (sbyte)obj;
                    else if (obj is Boolean)
                        retSByte = Convert.ToSByte((Boolean)obj);
                    else if (obj is String)
                    {
                        try
                        {
                            String data = obj as String;
                            retSByte = System.Convert.ToSByte(data, 10);
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "SignedByte", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseByte(): Invalid conversion: " + ex);

                        throw ex ;
                    }

                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseSignedByte(): Retrieved object is null - " + name);

                    throw new NullReferenceException(name);
                }
                return retSByte;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseSignedByte(obj,name)");
            }
        }
        /// <summary>
		/// Parses given object to a double value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object cannot be
		/// converted into a valid double value.</exception>
		/// <exception cref="NullReferenceException">If the given object is null.</exception>
        //~ParseDouble
        protected internal double ParseDouble( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseDouble" );
            double returnValue = 0;

            try
            {
                if (obj != null)
                {
                    // A stored float widens to double here, but ParseSingle has no matching branch
                    // for a stored double, so a double property cannot be read back as float.
                    if (obj is Double)
                        returnValue = (Double)obj;
                    else if (obj is Single)
                        returnValue = (Single)obj;
                    else if (obj is String)
                    {
                        try
                        {
                            returnValue = Convert.ToDouble( obj as String );
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "Double", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug( tc, "ParseDouble(): Invalid conversion: " + ex );

                        throw ex ;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseDouble(): Retrieved object is null - " + name );

                    throw new NullReferenceException( name );
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseDouble: Result = " + returnValue);
            }
            return returnValue;
        }


		/// <summary>
		/// Parses given object to a float value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object cannot be
		/// converted into a valid float value.</exception>
		/// <exception cref="NullReferenceException">If the given object is null.</exception>
        //~ParseSingle
        protected internal float ParseSingle( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseSingle" );
            float returnValue = 0;
            try
            {
                if (obj != null)
                {
                    if (obj is Single)
                        returnValue = (Single)obj;
                    else if (obj is String)
                    {
                        try
                        {
                            returnValue = Convert.ToSingle( obj as String );
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "Single", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseSingle(): Invalid conversion: " + ex);

                        throw ex ;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseSingle(): Retrieved object is null - " + name );
                    throw new NullReferenceException( name );
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                Tr.Exit( tc, "ParseSingle: Result = " + returnValue);
            }
            return returnValue;
        }


		/// <summary>
		/// Parses given object to a int value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object is null or cannot be
		/// converted into a valid int value.</exception>
        //~ParseInt32
        protected internal int ParseInt32( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseInt32" );
            int returnValue = 0;

            try
            {
                if (obj != null)
                {
                    // Exact Int32 is tested first. Narrower integers, Booleans (true gives 1) and
                    // the enums widen without loss. A stored Int64 or Double is refused, not
                    // truncated.
                    if (obj is Int32)
                        returnValue = (Int32)obj;
                    else if (obj is String)
                    {
                        try
                        {
                            returnValue = Convert.ToInt32( obj as String );
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else if (obj is Boolean)
                        returnValue = Convert.ToInt32( (Boolean)obj );
                    else if (obj is Byte)
                        returnValue = Convert.ToInt32( (Byte)obj );
                    else if (obj is Int16)
                        returnValue = Convert.ToInt32( (Int16)obj );
                    else if (obj is DeliveryMode)
                        returnValue = (Int32)(DeliveryMode)obj;
                    else if (obj is Encoding)
                        returnValue = WmqCcsid.GetMqCcsid( (Encoding)obj );
                    else if (obj is AcknowledgeMode)
                        returnValue = (Int32)((AcknowledgeMode)obj);
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "Int32", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug( tc, "ParseInt32(): Invalid conversion: " + ex );

                        throw ex ;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseInt32(): Retrieved object is null - " + name );
                    // Unlike ParseBoolean and the floating-point parsers, the integer parsers
                    // build the null error through XMSErrUtils, so the message text comes from the
                    // message catalogue under this key.
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                      "INVALID_NULL_VALUE_CWSMQ0200",
                                                      new String[] { name },
                                                      null,
                                                      this,
                                                      tc, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseInt32: Result = " + returnValue);
            }
            return returnValue;
        }


		/// <summary>
		/// Parses given object to a long value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object is null or cannot be
		/// converted into a valid long value.</exception>
        //~ParseInt64
        protected internal long ParseInt64( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseInt64" );
            long returnValue = 0;

            try
            {
                if (obj != null)
                {
                    // Any integer type narrower than Int64 is accepted and widened, and so is a
                    // Boolean. Floating-point values are refused.
                    if (obj is Int64)
                        returnValue = (Int64)obj;
                    else if (obj is String)
                    {
                        try
                        {
                            returnValue = Convert.ToInt64( obj as String );
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else if (obj is Boolean)
                        returnValue = Convert.ToInt64( (Boolean)obj );
                    else if (obj is Byte)
                        returnValue = Convert.ToInt64( (Byte)obj );
                    else if (obj is Int16)
                        returnValue = Convert.ToInt64( (Int16)obj );
                    else if (obj is Int32)
                        returnValue = Convert.ToInt64( (Int32)obj );
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "Int64", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug( tc, "ParseInt34(): Invalid conversion: " + ex );

                        throw ex ;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseInt64(): Retrieved object is null - " + name );
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                    "INVALID_NULL_VALUE_CWSMQ0200",
                                                    new String[] { name },
                                                    null,
                                                    this,
                                                    tc, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseInt64: Result = " + returnValue);
            }
            return returnValue;
        }


		/// <summary>
		/// Parses given object to a short value. If the conversion is not possible
		/// an XMSException is thrown.
		/// </summary>
		/// <exception cref="XMSException">If the given object is null or cannot be
		/// converted into a valid short value.</exception>
        //~ParseInt16
        protected internal short ParseInt16( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseInt16" );
            short returnValue = 0;

            try
            {
                if (obj != null)
                {
                    // Only Int16, numeric text, Boolean and Byte are accepted. Int32 is refused
                    // even when its value would fit.
                    if (obj is Int16)
                        returnValue = (Int16)obj;
                    else if (obj is String)
                    {
                        try
                        {
                            returnValue = Convert.ToInt16( obj as String );
                        }
                        catch (Exception eds)
                        {
                            throw eds;
                        }
                    }
                    else if (obj is Boolean)
                        returnValue = Convert.ToInt16( (bool)obj );
                    else if (obj is Byte)
                        returnValue = Convert.ToInt16( (byte)obj );
                    else
                    {
                        XMSException ex = NewBadConvertException(obj, name, "Int16", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseInt16(): Invalid conversion: " + ex);
                        throw ex ;
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug( tc, "ParseInt16(): Retrieved object is null - " + name );

                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                                      "INVALID_NULL_VALUE_CWSMQ0200",
                                                      new String[] { name },
                                                      null,
                                                      this,
                                                      tc, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseInt16: Result = " + returnValue);
            }
            return returnValue;
        }


		/// <summary>
		/// Parses given object to a String value. Byte arrays are rendered as hexadecimal text.
		/// </summary>
		/// <exception cref="XMSException">If the given byte array is too long to be
		/// converted into a String value.</exception>
        //~ParseString
        protected internal String ParseString( Object obj, String name )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ParseString" );
            String returnValue = null;
            try
            {
                // Byte arrays are checked first because their ToString() would give only the type
                // name, not the content.
                if (obj is byte[])
                {
                    byte[] bytev = ((byte[])(obj));
                    // A byte array becomes two hex characters per byte, so anything longer than
                    // Int32.MaxValue / 2 bytes would overflow the StringBuilder capacity computed
                    // below. Such arrays are refused with a conversion exception instead.
                    if (bytev.Length > Int32.MaxValue / 2)
                    {
                        XMSException ex = NewBadConvertException(obj, name, "String", null, null);
                        if (tc.DebugEnabled)
                            Tr.Debug( tc, "ParseInt16(): Invalid conversion: " + ex );
                        throw ex;
                    }
                    StringBuilder tStr = new StringBuilder( bytev.Length * 2 );
                    char[] hVals = { '0', '1', '2', '3',
						                '4', '5', '6', '7', '8', '9',
						                'A', 'B', 'C', 'D', 'E', 'F'};
                    foreach (byte valb in bytev)
                    {
                        // Each byte is written high nibble first, in upper case. For example, the
                        // bytes 0x0A, 0xFF give "0AFF", and an empty array gives an empty string.
                        tStr.Append( hVals[valb >> 4] ); // high 4-bits
                        tStr.Append( hVals[valb & 0x0F] );  // low 4-bits
                    } // end each loop
                    returnValue = tStr.ToString();

                }
                else
                {
                    // A string is returned as it is. Any other non-null object falls back to its
                    // ToString(). A null object (including a missing property) returns null rather
                    // than throwing, unlike the numeric and Boolean parsers.
                    returnValue = obj as System.String;
                    if (returnValue == null && obj != null)
                    {
                        returnValue = obj.ToString();
                    }
                }

                return returnValue;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "ParseString: Result = "+returnValue );
            }
        }


		/// <summary>
		/// Validates a property value by type; this implementation accepts every value.
		/// </summary>
		public virtual bool ValidateProperty(String name ,Object value)
		{
			// Every value is accepted here. Subclasses override this to restrict types.
			return true;
		}


		/// <summary>
		/// Checks whether the PropertyContext contains the specified key.
		/// </summary>
        //~Contains
        public virtual bool Contains( Object key )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "Contains(Object)" );
            // This checks keys, the same as PropertyExists, but it accepts any object as the key.
            bool retVal = properties_.Contains( key );
            if (tc.EntryEnabled)
                Tr.Exit( tc, "Contains(Object)" );
            return retVal;
        }


		/// <summary>
		/// Checks whether The PropertyContext contains an element with the specified value.
		/// </summary>
        //~ContainsValue
        public virtual bool ContainsValue( Object value )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "ContainsValue(Object)" );
            bool retVal = properties_.ContainsValue( value );
            if (tc.EntryEnabled)
                Tr.Exit( tc, "ContainsValue(Object)" );
            return retVal;
        }
        /// <summary>
        /// Checks whether any name/value pairs are stored in the PropertyContext.
        /// </summary>
        /// <return>
        /// True if the PropertyContext contains no entries, otherwise false.
        /// </return>
        //~IsEmpty
        public virtual bool IsEmpty()
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "IsEmpty()");
            bool retVal = (properties_.Count == 0);
            if (tc.EntryEnabled)
                Tr.Exit( tc, "IsEmpty()");
            return retVal;
        }


		/// <summary>
		/// Retrieves the number of properties stored in the PropertyContext.
		/// </summary>
        //~Count
        public virtual int Count
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry( tc, "Count.get()");
                int retVal = properties_.Count;
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "Count.get()");
                return retVal;
            }
        }


		/// <summary>
		/// Retrieves a collection containing all the values in the PropertyContext.
		/// </summary>
        //~Values
        public virtual System.Collections.ICollection Values
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry( tc, "Values.get()");
                // The collection returned is the table's live view, so it reflects later changes.
                ICollection values = properties_.Values;
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "Values.get()");
                return values;
            }
        }


		/// <summary>
		/// Form the standard XMS object conversion exception.
		/// </summary>
		/// <param name="obj">The object that caused problems.</param>
		/// <param name="propName">The name of the property we were trying to find.</param>
		/// <param name="dType">The data type that we couldn't convery it to.</param>
		/// <param name="callerTc">The TraceComponent used by the caller.</param>
		/// <param name="trcMsg">The message key.</param>
		/// <returns>An XMSException to be thrown.</returns>
        //~NewBadConvertException
        internal XMSException NewBadConvertException( Object obj, String propName,  String dType,  IBM.XMS.Util.TraceComponent callerTc,  String trcMsg )
        {
            if (tc.EntryEnabled)
                Tr.Entry( tc, "NewBadConvertException(obj, propName, dType, callerTc,trcMsg)" );

            XMSException ex;
            try
            {
                String objType = null;
                Boolean isMFE = false;

                // The byte[] case is named explicitly so the message shows "Byte[]" rather than
                // the runtime name "Byte[]" obtained by reflection. For any other obj, GetType()
                // would throw NullReferenceException if obj were null, so callers only pass
                // non-null objects.
                if (!(obj is byte[]))
                {
                    objType = obj.GetType().Name;
                }
                else
                {
                    objType = "Byte[]";
                }
                Type exType = typeof(XMSException);
                // isMFE is never set to true here, so the exception type is always XMSException.
                if (isMFE)
                    exType = typeof(MessageFormatException);
                // Every caller in this class passes a null callerTc, so the second branch, with no
                // trace component, is the one taken.
                if (callerTc != null)
                {
                    ex = (XMSException) XMSErrUtils.NewException(exType,
                                                                  "INVALID_TYPE_CONVERSION_CWSMQ0105",
                                                                  new Object[] { propName, objType, dType },
                                                                  null,
                                                                  this,
                                                                  callerTc, null);
                }
                else
                {
                    ex = (XMSException)XMSErrUtils.NewException(exType,
                                                                  "INVALID_TYPE_CONVERSION_CWSMQ0105",
                                                                  new Object[] { propName, objType, dType },
                                                                  null,
                                                                  null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit( tc, "NewBadConvertException(obj, propName, dType, callerTc,trcMsg)" );
            }
            return ex;
        }
	}
}
