/*
 * Implements a map message whose body is a set of named primitive values by wrapping a
 * provider-layer map message and passing each read and write through to it. Each typed getter
 * validates the name with CheckPropName, reads the raw entry with the provider's GetObject and
 * hands it to a base-class Parse helper for conversion. Each setter first checks that the body is
 * writeable and that the name is valid, then stores the value through the provider. The field
 * providerMapMessage_ is shared by all accessors and is set by the constructors or by
 * CreateProviderMessage. ToString builds a cached text form of the entries, and the setters drop
 * that cache so the next ToString rebuilds it.
 */
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using IBM.XMS.Util;
using IBM.XMS;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Adds the map body on top of the headers and properties handled by XmsMessageImpl. All body
    /// storage lives in the provider map message; this class only validates, converts, copies byte
    /// arrays, keeps the text cache and traces.
    /// </summary>
    internal class XmsMapMessageImpl : XmsMessageImpl ,IMapMessage
    {
        // trace component
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsMapMessageImpl), "XmsClientImpl",
                                                     "IBM.XMS.NLS.CWSMQMessages");

        //-------------------------------------------------------------
        // member variables
        //-------------------------------------------------------------
        private ProviderMapMessage providerMapMessage_ = null;
        /// <summary>
        /// Text form of the map entries built by ToString and reused on later calls. Null means it
        /// must be rebuilt. Every setter in this class resets it after a successful store, so
        /// changes made through them show up in the next ToString.
        /// </summary>
        private string cachedMapToString_ = null;


        // constructor
        public XmsMapMessageImpl(XmsSessionImpl session) : base(session)
        {
            // Trace calls throughout are guarded by the enabled flags, so no trace strings are
            // built or concatenated while tracing is off.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsMapMessageImpl_ctor(session)");


            // Keeps the provider message held by the base class typed as a ProviderMapMessage, so
            // the accessors below can call map methods without casting each time. The cast throws
            // InvalidCastException if the base holds another kind of provider message.
            providerMapMessage_ = (ProviderMapMessage)ProviderMessage; //CWSMQ0080
            // Records the body kind in the base-class field.
            messageType_ = MESSAGETYPE_MAP;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsMapMessageImpl_ctor(session)");
        }


        // constructor
        public XmsMapMessageImpl(string connectionType) : base(connectionType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsMapMessageImpl_ctor(connectionType)");

            // Sets only the body kind. Unlike the session constructor, it does not read
            // ProviderMessage into providerMapMessage_ here.
            messageType_ = MESSAGETYPE_MAP;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsMapMessageImpl_ctor(connectionType)");
        }


        //internal constructor from a new message created in the provider 
        //layer. For internal use only.
        protected internal XmsMapMessageImpl(ProviderMapMessage newMsg, XmsSessionImpl newSess, string connectionTypeName)
                                       : base(newMsg, newSess, connectionTypeName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsMapMessageImpl_ctor(newMsg,newSess,connectionTypeName)");

            // The provider message is handed in already built, so it is stored directly instead of
            // being cast from ProviderMessage. The same object is also passed to the base
            // constructor.
            providerMapMessage_ = newMsg;
            messageType_ = MESSAGETYPE_MAP;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsMapMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
        }


        // internal constructor. Used for creating a map message that has the
        // same properties and body as another MapMessage. For internal use only.
        internal XmsMapMessageImpl(XmsSessionImpl session, IMapMessage mapMessage)
                                  : base(session, mapMessage)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsMapMessageImpl_ctor(session,mapMessage)");

            // The try/finally makes sure the exit trace is written even when copying an entry
            // throws.
            try
            {
                // Same typed copy of the base-class provider message as in the session
                // constructor; it must be in place before the loop below, because SetObject stores
                // through it.
                providerMapMessage_ = (ProviderMapMessage)ProviderMessage; //CWSMQ0080

                // add the map contents
                IEnumerator enumerator = mapMessage.MapNames;
                // A source whose names enumerator is null yields a message with an empty body
                // instead of an error.
                if (enumerator != null)
                {
                    while (enumerator.MoveNext())
                    {
                        // Each entry is copied by name through the public GetObject and SetObject.
                        // SetObject applies its body-writeable check and its type check to every
                        // copied value, so a source value of a type SetObject rejects ends the
                        // copy with MessageFormatException.
                        string tempName = (string)enumerator.Current;
                        object tempValue = mapMessage.GetObject(tempName);
                        SetObject(tempName, tempValue);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsMapMessageImpl_ctor(session,mapMessage)");
            }
        }


        //-------------------------------------------------------------------------
        // overrides XmsMessageImpl.CreateProviderMessage
        //-------------------------------------------------------------------------
        protected override ProviderMessage CreateProviderMessage(XmsSessionImpl session)
        {
            // Creates the provider map message through the provider message factory, remembers it
            // in providerMapMessage_ and returns the same object. Whenever this override runs, the
            // typed field therefore matches what it returns.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateProviderMessage(session)");

            // With a session, the factory receives that session's provider session. Without one,
            // it receives null, which serves callers that have no session.
            try
            {
//CWSMQ0088  begin
                if (session != null)
                    providerMapMessage_ = providerMessageFactory_.CreateMapMessage(session.ProviderSession);
                else
                    providerMapMessage_ = providerMessageFactory_.CreateMapMessage(null);
//CWSMQ0088  end
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateProviderMessage(session)");
            }

            return providerMapMessage_;
        }



        //-------------------------------------------------------------
        // IBM.XMS.IMapMessage: override get...() methods
        //-------------------------------------------------------------

        // override GetBoolean()
        public virtual bool GetBoolean(string name)
        {
            // All typed getters follow one path: validate the name, read the raw stored object
            // from the provider, then convert it with a base-class Parse helper that also receives
            // the name. The result is only traced and returned.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBoolean()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetBoolean(): name = " + name);
            }

            try
            {
                // The name is validated before the provider is touched, so an invalid name fails
                // in CheckPropName and the provider is never queried.
                CheckPropName(name, "GetBoolean");

                // The raw value comes back as whatever type it was stored as. ParseBoolean decides
                // whether and how that type converts to bool.
                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                bool val = ParseBoolean(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetBoolean():Return Value : ", val);

                return val;
            }
            catch (XMSException xmse)
            {
                // An XMSException from the name check, the provider read or the conversion is
                // traced here and rethrown. Other exception types pass through without this debug
                // trace.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetBoolean(): Error reading object : " + xmse.ToString());

                throw xmse;
            }
            finally
            {
                // The finally block writes the exit trace on both the normal and the exception
                // path.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetBoolean()");
            }
        }


        // override GetByte()
        public virtual byte GetByte(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetByte()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetByte(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetByte");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // Conversion to byte is left to ParseByte, which receives the entry name as well
                // as the raw value.
                byte val = ParseByte(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetByte():Return Value", val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetByte(): Error reading object : " +
                                                                 xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetByte()");
            }
        }


        // override GetBytes()
        public virtual byte[] GetBytes(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBytes()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetBytes(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetBytes");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseBytes decides what is returned for a stored entry. Unlike GetObject below,
                // this method makes no copy of a byte array itself.
                byte[] val = ParseBytes(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetBytes():Return Value :", val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetBytes(): Error reading object : " + xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetBytes()");
            }
        }



        /// <summary>
        /// Reads the entry as an unsigned byte, reinterprets it as signed and widens it to short.
        /// For example, a stored byte 200 becomes sbyte -56 and is returned as -56, while 100 stays
        /// 100. The checks, conversion and tracing all come from GetByte.
        /// </summary>
        public short GetSignedByte(string name)                          // CWSMQ0064
        {
            return (sbyte)this.GetByte(name);
        }



        // override GetShort()
        public virtual short GetShort(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetShort()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetShort(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetShort");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseInt16 decides which stored types convert to short; this getter adds only
                // the name check and tracing.
                short val = ParseInt16(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetShort(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetShort(): Error reading object : " +
                                                                 xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetShort()");
            }
        }


        // override GetChar()
        public virtual char GetChar(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetChar()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetChar(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetChar");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseChar receives the raw stored object and the name and produces the char
                // result.
                char val = ParseChar(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetChar(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetChar(): Error reading object : " + xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetChar()");
            }
        }


        // override GetInt()
        public virtual int GetInt(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetInt()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetInt(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetInt");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // Conversion to int is left entirely to ParseInt32, as with the other typed
                // getters.
                int val = ParseInt32(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetInt(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetInt(): Error reading object : " + xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetInt()");
            }
        }


        // override GetLong()
        public virtual long GetLong(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetLong()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetLong(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetLong");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseInt64 turns the raw stored object into the long result.
                long val = ParseInt64(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetLong(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetLong(): Error reading object : " + xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetLong()");
            }
        }


        // override GetFloat()
        public virtual float GetFloat(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetFloat()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetFloat(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetFloat");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseSingle performs the conversion to float; this method only wraps it with the
                // name check and tracing.
                float val = ParseSingle(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetFloat(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetFloat(): Error reading object : " +
                                                                 xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetFloat()");
            }
        }


        // override GetDouble()
        public virtual double GetDouble(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetDouble()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetDouble(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetDouble");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseDouble turns the raw stored object into the double result.
                double val = ParseDouble(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetDouble(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetDouble(): Error reading object : " +
                                                                 xmse.ToString());

                throw xmse;
            }
            finally
            {
               if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetDouble()");
            }
        }


        // override GetString()
        public virtual string GetString(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetString()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetString(): name = " + name);
            }

            try
            {
                CheckPropName(name, "GetString");

                object value = providerMapMessage_.GetObject(name); // CWSMQ0080
                // ParseString performs the conversion to string, with the same name check and
                // tracing as the other getters.
                string val = ParseString(value, name);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetString(): Return value = " + val);

                return val;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetString(): Error reading object : " +
                                                                 xmse.ToString());

                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetString()");
            }
        }


        // override GetObject()
        public virtual object GetObject(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetObject()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetObject(): name = " + name);
            }

            try
            {
                // Only the name is checked here, and the stored value is returned without any
                // Parse conversion. Unlike the typed getters, there is no catch block, so
                // exceptions pass through with only the exit trace.
                CheckPropName(name, "GetObject");

                object val = providerMapMessage_.GetObject(name); // CWSMQ0080

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetObject():Return Value :", val);

                // A stored byte array is copied before it is returned, so changes the caller makes
                // to the result do not reach the array the provider returned. For a 4-byte entry,
                // the caller gets a separate 4-byte array with the same contents.
                if (val is byte[])
                {
                    Byte[] array = (Byte[])val;
                    Byte[] ImmutableArray = new Byte[array.Length];

                    System.Array.Copy(array,0,ImmutableArray,0,array.Length);

                    val = ImmutableArray;
                }

                return val;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetObject()");
            }
        }


        // override MapNames
        public virtual IEnumerator MapNames
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MapNames.get()");

                // Returns the provider's enumerator unchanged. The copy constructor and ToString
                // walk it with MoveNext and Current and cast each Current to string.
                IEnumerator names = providerMapMessage_.MapNames;

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "MapNames_get:Return Value :", names);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MapNames.get()");

                return names;
            }
        }



        //-------------------------------------------------------------
        // IBM.XMS.IMapMessage: override set...() methods
        //-------------------------------------------------------------

        // override SetBoolean()
        public virtual void SetBoolean(string name, bool value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetBoolean()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBoolean(): name = " + name);
                Tr.Debug(tc, "SetBoolean(): value = " + value);
            }

            try
            {
                // Setters check that the body is writeable before checking the name, so on a
                // read-only body the write error is raised even for a bad name. Nothing is stored
                // if either check throws.
                CheckBodyWriteable("SetBoolean");
                CheckPropName(name, "SetBoolean");

                providerMapMessage_.SetBoolean(name, value);    // CWSMQ0080
                // The cache is cleared only after the provider accepts the value. If the store
                // throws, the previous text stays.
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetBoolean()");
            }
        }


        // override SetByte()
        public virtual void SetByte(string name, byte value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetByte()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetByte(): name = " + name);
                Tr.Debug(tc, "SetByte(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetByte");
                CheckPropName(name, "SetByte");

                // The provider receives the byte as given, with no range check here.
                providerMapMessage_.SetByte(name, value);       // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetByte()");
            }
        }


        // override SetBytes(string, byte[])
        public virtual void SetBytes(string name, byte[] value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetBytes()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytes(): name = " + name);
                Tr.Debug(tc, "SetBytes(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetBytes");
                CheckPropName(name, "SetBytes(String, byte[])");

                // A null array is passed on with length 0, and the four-argument overload then
                // stores null. Otherwise the whole array is sent; for example, a 5-byte array
                // becomes SetBytes(name, value, 0, 5).
                int length = 0;
                if (value != null)
                {
                   length = value.Length;
                }

                // The overload repeats the writeable and name checks and clears the cache itself,
                // so the clear on the next line only repeats that.
                SetBytes(name, value, 0, length);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetBytes()");
            }
        }


        // override SetBytes(string, byte [], int, int)
        public virtual void SetBytes(string name, byte[] value, int start,
                                     int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetBytes()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytes(): name = " + name);
                Tr.Debug(tc, "SetBytes(): value = " + value);
                Tr.Debug(tc, "SetBytes(): offset = " + start);
                Tr.Debug(tc, "SetBytes(): length = " + length);
            }

            try
            {
                CheckBodyWriteable("SetBytes");
                CheckPropName(name, "SetBytes(String, byte[], int, int)");

                // copy the bytes into a temporary array
                byte[] tempArray = null;
                // Only the slice from start through start + length - 1 is copied, into a new array
                // passed to the provider, so later changes to the caller's array do not alter what
                // this call stored. For a 10-byte value with start 2 and length 3, bytes 2, 3 and
                // 4 are stored. A slice outside the array makes the allocation or Array.Copy throw
                // before the provider is called, leaving the entry unchanged.
                if (value != null)
                {
                    tempArray = new byte[length];
                    System.Array.Copy(value, start, tempArray, 0, length);
                }

                // With a null value, the provider receives null and start and length have no
                // effect.
                providerMapMessage_.SetBytes(name, tempArray);  // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetBytes()");
            }
        }




        /// <summary>
        /// Narrows the short to a byte and stores it through SetByte; for example, -56 becomes 200,
        /// which GetSignedByte reads back as -56. In an unchecked context, values outside -128 to
        /// 255 keep only their low 8 bits, so 300 is stored as 44.
        /// </summary>
        public void SetSignedByte(string name, short value)              // CWSMQ0064
        {
            this.SetByte(name, (byte)value);
        }



        // override SetChar()
        public virtual void SetChar(string name, char value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetChar()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetChar(): name = " + name);
                Tr.Debug(tc, "SetChar(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetChar");
                CheckPropName(name, "SetChar");

                // The char is passed to the provider's own SetChar, so the stored type stays char
                // rather than being turned into a number or a string.
                providerMapMessage_.SetChar(name, value);       // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetChar()");
            }
        }


        // override SetDouble()
        public virtual void SetDouble(string name, double value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetDouble()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetDouble(): name = " + name);
                Tr.Debug(tc, "SetDouble(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetDouble");
                CheckPropName(name, "SetDouble");

                // Stored through the provider's typed setter; the cache is cleared only after it
                // returns.
                providerMapMessage_.SetDouble(name, value);     // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetDouble()");
            }
        }


        // override SetFloat()
        public virtual void SetFloat(string name, float value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetFloat()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetFloat(): name = " + name);
                Tr.Debug(tc, "SetFloat(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetFloat");
                CheckPropName(name, "SetFloat");

                // Same two checks, store and cache clear as the other setters, with a float value.
                providerMapMessage_.SetFloat(name, value);      // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetFloat()");
            }
        }


        // override SetInt()
        public virtual void SetInt(string name, int value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetInt()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetInt(): name = " + name);
                Tr.Debug(tc, "SetInt(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetInt");
                CheckPropName(name, "SetInt");

                // The int is passed unchanged to the provider's SetInt.
                providerMapMessage_.SetInt(name, value);  // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetInt()");
            }
        }


        // override SetLong()
        public virtual void SetLong(string name, long value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetLong()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetLong(): name = " + name);
                Tr.Debug(tc, "SetLong(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetLong");
                CheckPropName(name, "SetLong");

                // The long is passed unchanged to the provider's SetLong.
                providerMapMessage_.SetLong(name, value);       // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetLong()");
            }
        }


        // override SetObject()
        public virtual void SetObject(string name, object value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetObject()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetObject(): name = " + name);
                Tr.Debug(tc, "SetObject(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetObject");
                CheckPropName(name, "SetObject");

                // check it is a primitive type
                if (value == null || value is string || value is char || value is bool      // CWSMQ0064
                    || value is byte || value is short
                    || value is int || value is long || value is float
                    || value is double || value is byte[])                                  // CWSMQ0081
                {                                                          
                    // Accepted values are null, string, char, bool, byte, short, int, long, float,
                    // double and byte[], passed on as given. Any other type, such as sbyte or
                    // decimal, takes the else branch and throws MessageFormatException carrying
                    // the value's full type name. The null case is accepted first, so the GetType
                    // call there always has an object.
                    providerMapMessage_.SetObject(name, value); // CWSMQ0080
                }
                else
                    throw XMSErrUtils.NewException(typeof(MessageFormatException)
                        , "BAD_OBJECT_CWSMQ0140"
                        , new object[] { value.GetType().FullName }        // CWSMQ0140
                        , null, this, tc, null);

                // Reached only after the value was stored, because the rejection path throws
                // first.
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetObject()");
            }
        }


        // override SetShort()
        public virtual void SetShort(string name, short value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetShort()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetShort(): name = " + name);
                Tr.Debug(tc, "SetShort(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetShort");
                CheckPropName(name, "SetShort");

                // The short is passed unchanged to the provider's SetShort; the cache is reset
                // afterwards.
                providerMapMessage_.SetShort(name, value);      // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetShort()");
            }
        }


        // override SetString()
        public virtual void SetString(string name, string value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetString()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetString(): name = " + name);
                Tr.Debug(tc, "SetString(): value = " + value);
            }

            try
            {
                CheckBodyWriteable("SetString");
                CheckPropName(name, "SetString");

                // The string, including null, is passed to the provider's SetString without
                // conversion.
                providerMapMessage_.SetString(name, value);     // CWSMQ0080
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetString()");
            }
        }


        //-------------------------------------------------------------
        // IBM.XMS.IMapMessage: override other methods
        //-------------------------------------------------------------

        // override ItemExists()
        public virtual bool ItemExists(string name)
        {
            bool retCode = false;
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ItemExists()");

            // The name is validated, but there is no body-writeable check, since this call changes
            // nothing.
            CheckPropName(name, "ItemExists");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ItemExist(): name = " + name);

            // The answer comes straight from the provider; this class keeps no record of names of
            // its own.
            retCode = providerMapMessage_.ItemExists(name);   // CWSMQ0080

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ItemExist(): exists = " + retCode);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ItemExists()");

            return retCode;
        }


        // override ToString()
        public override string ToString()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ToString()");

            // The base-class text comes first and the map entries are appended after it. With
            // entries a = 1 and b = null, the appended part is a newline, "a = 1", a newline, then
            // "b = <null>".
            string retVal = base.ToString();

            try
            {
                // Get hold of the data and convert it to a (printable) string
                if (cachedMapToString_ == null)
                {
                    StringBuilder temp = new StringBuilder();

                    try
                    {
                        // Entries are read through this class's own MapNames and GetObject, so
                        // byte arrays are rendered from a copy, and each name goes through the
                        // same check a caller's would.
                        IEnumerator mapNames = MapNames;
                        while (mapNames.MoveNext())
                        {
                            string name = (string)mapNames.Current;
                            object values = GetObject(name);

                            // Connecting a null with a string does not give anything in C#
                            if (values == null)
                                values = "<null>";

                            if (values is byte[])
                            {
                                byte[] array = values as byte[];
                                if(array != null)
                                {
                                    temp.Append("\n" + name + " = ");
                                    // Byte arrays are written into the same builder with
                                    // BinToHex.Convert over the whole array, instead of through
                                    // the array's default ToString, which prints only the type
                                    // name.
                                    BinToHex.Convert(array, 0, array.Length, temp);
                                }                             
                                else
                                    temp.Append("\n" + name + " = " + values);
                            }
                            else
                                temp.Append("\n" + name + " = " + values);
                        }
                    }
                    catch (XMSException xe)
                    {
                      // Failures while walking the map are only traced. The text gathered up to
                      // that point is still cached and returned, so a partial listing is kept
                      // until a setter clears the cache.
                      if (tc.DebugEnabled)
                         Tr.Exception(tc, xe); 
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                    }

                    // Cached even when empty, so a map with no entries yields an empty string, and
                    // no rebuild happens until a setter runs.
                    cachedMapToString_ = temp.ToString();
                }

                // Only the map part is cached. base.ToString() is recomputed on every call, so
                // changes that affect the base text still show.
                retVal += cachedMapToString_;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ToString()");
            }

            return retVal;
        }
    }
}
