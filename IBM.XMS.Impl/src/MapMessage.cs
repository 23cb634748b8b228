/*
 * Implements a message whose body is a map of named entries holding primitive, string or
 * byte-array values. The entries live in a typed underlying message (mapMsg_) that this class
 * wraps. The Set methods check that the body is writeable and the name is non-null, pass the value
 * to mapMsg_, and then clear the cached listing of the map. The Get methods read the raw entry
 * with mapMsg_.GetObject and convert it, either through the base class's Parse helpers or through
 * fixed rules for strings, chars and byte arrays. SetBytes, GetBytes and GetObject copy byte
 * arrays, so callers do not share those arrays with the message. ToString adds a cached listing of
 * all entries to the base text.
 */
using IBM.XMS;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Core;
using IBM.XMS.Util;
using System;
using System.Text;
using System.Diagnostics;
using System.Collections;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// 
    /// See javax.jms.MapMessage.
    ///
    /// </summary>
    internal class MapMessage : Message, IMapMessage
    {

        /// <summary>
        /// Trace component used by every method here. Entry and Exit calls are guarded by
        /// EntryEnabled and Debug calls by DebugEnabled, so trace strings are only built when that
        /// tracing is on. GetChar and SetObject also pass it to XMSErrUtil.NewException when they
        /// build their errors.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(MapMessage),
                                                                "XmsExternal",
                                                                "IBM.XMS.NLS.CWSIAXMSMessages");
        /// <summary>
        /// Typed reference to the underlying map message; every entry is read and written through
        /// it. Only the wrapping constructor and InstantiateMessage assign it.
        /// </summary>
        private IJsJmsMapMessage mapMsg_;
        /// <summary>
        /// Listing of the map entries, built lazily by ToString and reused on later calls. Each
        /// successful setter sets it back to null so the next ToString rebuilds it from the current
        /// entries.
        /// </summary>
        private String cachedMapToString_;

        /// <summary>
        /// Constructor used when creating a new MapMessage.
        /// 
        /// Underlying JsJmsMessage is created and properties initialised to 
        /// default values.
        ///</summary>
        /// <exception cref="XMSException" />
        internal MapMessage(ConnectionType connType)
            : base(connType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MapMessage()");
            // Sets the message type for the base class. Only this constructor and the wrapping one
            // set it.
            messageClass_ = "XMS_MESSAGE_TYPE_MAP";
            if (tc.EntryEnabled) Tr.Exit(tc, "MapMessage()");
        }


        /// <summary>
        ///  Constructor used when wrapping a JsJmsMapMessage into  
        ///  MapMessage
        ///
        /// </summary>
        /// <exception cref="Exception" />
        internal MapMessage(IJsJmsMapMessage newMsg,
                            Session newSess)
            : base(newMsg, newSess)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MapMessage(JsJmsMessage, Session)");
            // Keeps a typed reference to the same message object handed to the base constructor,
            // so map calls and base-class calls act on one message.
            mapMsg_ = newMsg;
            messageClass_ = "XMS_MESSAGE_TYPE_MAP";
            if (tc.EntryEnabled) Tr.Exit(tc, "MapMessage(JsJmsMessage, Session)");
        }


        /// <summary>
        /// Constructor used when copying the entries of another
        /// IMapMessage into a new MapMessage
        ///
        /// <exception cref="Exception" />
        ///</summary>
        internal MapMessage(IMapMessage mapMessage)
            : base(((MapMessage)mapMessage).ConnectionType)
        {
            // The cast in the base call is needed only to read ConnectionType. Any IMapMessage
            // that is not a MapMessage fails that cast with InvalidCastException before this body
            // runs.
            if (tc.EntryEnabled) Tr.Entry(tc, "MapMessage(IMapMessage)");
            // Entries are copied one by one through the source's GetObject and this object's
            // SetObject. Byte arrays therefore arrive as fresh copies, and every value goes
            // through SetObject's type and writeability checks. A null enumerator leaves the new
            // map empty.
            IEnumerator myEnum = mapMessage.MapNames;

            if (myEnum != null)
            {
                while (myEnum.MoveNext())
                {
                    String myKey = (String)myEnum.Current;
                    
                    Object value = mapMessage.GetObject(myKey);
                    SetObject(myKey, value);
                }
            }
            
            if (tc.EntryEnabled) Tr.Exit(tc, "MapMessage(IMapMessage)");
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public Int64 GetLong(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetLong()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetLong(): name = " + name);
            }
            // The name goes straight to the lookup without CheckNotNullPropName. ParseInt64 in the
            // base class decides which stored types convert, and how a null value is handled.
            Object value = mapMsg_.GetObject(name);

            // Only XMSException is caught, so it can be traced before it is rethrown. The Exit
            // trace is not in a finally, so it runs only when the parse succeeds.
            Int64 result = 0;
            try
            {
                result = ParseInt64(value, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetLong(): Error parsing object : " + e.ToString());
                }
                throw e;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetLong()");
            return result;
        }
        
        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetInt(String name, int value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetInt()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetInt(): name = " + name);
                Tr.Debug(tc, "SetInt(): value = " + value);
            }
            try
            {
                // Writeability is checked before the name, so a read-only body is reported even
                // when the name is null. Nothing reaches mapMsg_ unless both checks pass.
                CheckBodyWriteable("SetInt");
                CheckNotNullPropName(name, "SetInt");
                mapMsg_.SetInt(name, value);
                // The cache is cleared only after the store succeeds, so a failed check leaves the
                // cached listing as it was.
                cachedMapToString_ = null;
            }
            finally
            {
                // The finally keeps Entry and Exit trace paired when a check or the store throws.
                // Every setter in this class follows the same shape.
                if (tc.EntryEnabled) Tr.Exit(tc, "SetInt()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetLong(String name, Int64 value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetLong()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetLong(): name = " + name);
                Tr.Debug(tc, "SetLong(): value = " + value);
            }
            try
            {
                // Same check order as SetInt. The value is stored as a 64-bit entry, which GetLong
                // reads back through ParseInt64.
                CheckBodyWriteable("SetLong");
                CheckNotNullPropName(name, "SetLong");
                mapMsg_.SetLong(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetLong()");
            }
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetByte(String name, byte value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetByte()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetByte(): name = " + name);
                Tr.Debug(tc, "SetByte(): value = " + value);
            }
            try
            {
                // Same check order as the other setters. The byte is stored unsigned, so GetByte
                // returns it unchanged.
                CheckBodyWriteable("SetByte");
                CheckNotNullPropName(name, "SetByte");
                mapMsg_.SetByte(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetByte()");
            }
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetSignedByte(String name, short value)
        {
            // Keeps only the low eight bits of the short in an unchecked conversion. For example,
            // -1 is stored as 255 and 300 as 44. SetByte then applies the usual checks and clears
            // the cache.
            SetByte(name, (byte)value);
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public byte[] GetBytes(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBytes()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetBytes(): name = " + name);                
            }
            // The name is not checked here. Only the stored object's type decides the outcome
            // below.
            Object value = mapMsg_.GetObject(name);


            byte[] result = null;
            // A null entry returns null rather than throwing. A stored byte[] is returned as a
            // fresh copy, so changes the caller makes to the result do not reach the message.
            if (value != null)
            {
                // Not null so parse - return copy of byte[]
                if (value is byte[])
                {
                    byte[] valAsByte = (byte[])value;
                    result = new byte[valAsByte.Length];
                    Array.Copy(valAsByte, 0, result, 0, valAsByte.Length);
                }
                else
                {
                    // Any other stored type is a format error, even a String. No conversion is
                    // attempted.
                    XMSException e =
                            new MessageFormatException(GetBadConvertMessage(value, name, "Byte[]"));
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetBytes(): " + e.ToString());
                    }
                    throw e;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetBytes()");
            return result;
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public Int16 GetShort(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetShort()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetShort(): name = " + name);
            }
            Object value = mapMsg_.GetObject(name);

            Int16 result = 0;
            try
            {
                // ParseInt16 in the base class decides which stored types convert to Int16, and
                // how a null value is handled.
                result = ParseInt16(value, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetShort(): Error parsing object: " + e.ToString());
                }
                throw e;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetShort()");
            return result;
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public byte GetByte(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetByte()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetByte(): name = " + name);
            }
            Object value = mapMsg_.GetObject(name);

            byte result = 0;
            try
            {
                // ParseByte in the base class decides the conversion. The error is traced and
                // rethrown, and Exit is traced only on success.
                result = ParseByte(value, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetByte(): Error parsing object: " + e.ToString());
                }
                throw e;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetByte()");
            return result;
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public short GetSignedByte(String name)
        {
            // Reads the stored byte as signed before widening it to short. For example, 255 gives
            // -1 and 127 stays 127, which undoes SetSignedByte for values from -128 to 127.
            return (sbyte)GetByte(name);
        }
        
        
        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public System.Boolean ItemExists(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ItemExists()");
            // Unlike the getters, this rejects a null name before the lookup, and before the debug
            // trace runs.
            CheckNotNullPropName(name, "ItemExists");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ItemExist(): name = " + name);
            }
            // Answers from mapMsg_ only; the value is neither read nor converted.
            bool result = mapMsg_.ItemExists(name);

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ItemExist(): exists = " + result);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ItemExists()");
            return result;
        }

        /// <summary>
        /// Returns the underlying enumerator of entry names as it is. ToString and the copy
        /// constructor walk it and cast each item to String.
        /// </summary>
        public IEnumerator MapNames
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "MapNames.get()");
                IEnumerator result = mapMsg_.MapNames;
                if (tc.EntryEnabled) Tr.Exit(tc, "MapNames.get()");
                return result;
            }
            
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />

        public void SetDouble(String name, Double value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetDouble()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetDouble(): name = " + name);
                Tr.Debug(tc, "SetDouble(): value = " + value);
            }
            try
            {
                // Same check order as the other setters. GetDouble reads the value back through
                // ParseDouble.
                CheckBodyWriteable("SetDouble");
                CheckNotNullPropName(name,"SetDouble");
                mapMsg_.SetDouble(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetDouble()");
            }
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public Double GetDouble(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetDouble()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetDouble(): name = " + name);
            }

            Object value = mapMsg_.GetObject(name);

            Double result = 0;
            try
            {
                // ParseDouble in the base class decides the conversion from the stored type,
                // including the null case.
                result = ParseDouble(value, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetDouble(): Error parsing object : " + e.ToString());
                }
                throw e;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetDouble()");
            return result;
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public bool GetBoolean(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBoolean()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetBoolean(): name = " + name);
            }

            Object value = mapMsg_.GetObject(name);
            // The return sits inside try and finally, so the Exit trace runs on both the success
            // path and the error path.
            try
            {
                bool result = false;
                try
                {
                    // ParseBoolean in the base class decides which stored values become true or
                    // false.
                    result = ParseBoolean(value, name);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetBoolean(): Return bool : " + result);
                    }
                    return result;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetBoolean(): Error parsing object : " + e.ToString());
                    }

                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetBoolean()");
            }
        }

        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetBytes(String name, byte[] value, int offset, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytes(): name = " + name);
                Tr.Debug(tc, "SetBytes(): value = " + value);
                Tr.Debug(tc, "SetBytes(): offset = " + offset);
                Tr.Debug(tc, "SetBytes(): length = " + length);
            }
            try
            {
                // Both checks run before any copying, so a read-only body or a null name stores
                // nothing.
                CheckBodyWriteable("SetBytes");
                CheckNotNullPropName(name,"SetBytes(String, byte[], int, int)");

                // Take copy of byte array so that end user can't change it.                
                byte[] valueCopy;
                // A non-null array is copied slice by slice. For a 10-byte value with offset 2 and
                // length 5, valueCopy gets bytes 2 to 6. Array.Copy throws if the range falls
                // outside the array, and nothing is stored then. A null value stores null and
                // ignores offset and length.
                if (value != null) {
                    valueCopy = new byte[length];
                    System.Array.Copy(value, offset, valueCopy, 0, length);
                }
                else {
                    valueCopy = null;
                }
                
                // Only the private copy is handed to mapMsg_, so later changes to the caller's
                // array do not alter the message.
                mapMsg_.SetBytes(name, valueCopy);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetFloat(String name, float value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetFloat()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetFloat(): name = " + name);
                Tr.Debug(tc, "SetFloat(): value = " + value);
            }
            try
            {
                CheckBodyWriteable("SetFloat");
                CheckNotNullPropName(name,"SetFloat");
                mapMsg_.SetFloat(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetFloat()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetString(String name, String value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetString()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetString(): name = " + name);
                Tr.Debug(tc, "SetString(): value = " + value);
            }
            try
            {
                CheckBodyWriteable("SetString");
                CheckNotNullPropName(name, "SetString");
                // The value is passed on without conversion. GetString returns a stored String as
                // it is.
                mapMsg_.SetString(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetString()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public float GetFloat(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetFloat()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetFloat(): name = " + name);
            }

            try
            {
                Object value = mapMsg_.GetObject(name);

                float result = 0;
                try
                {
                    // ParseSingle in the base class decides which stored types convert to float.
                    // The result is traced before it is returned from inside the try.
                    result = ParseSingle(value, name);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetFloat(): Returns float : " + result);
                    }
                    return result;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetFloat(): Error parsing object : " + e.ToString());
                    }
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetFloat()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetChar(String name, Char value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetChar()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetChar(): name = " + name);
                Tr.Debug(tc, "SetChar(): value = " + value);
            }
            try
            {
                CheckBodyWriteable("SetChar");
                CheckNotNullPropName(name,"SetChar");
                // GetChar accepts only values stored as Char, whether set here or through
                // SetObject.
                mapMsg_.SetChar(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetChar()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetBoolean(String name, bool value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBoolean()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBoolean(): name = " + name);
                Tr.Debug(tc, "SetBoolean(): value = " + value);
            }
            try
            {
                CheckBodyWriteable("SetBoolean");
                CheckNotNullPropName(name,"SetBoolean");
                // Stored as a Boolean entry, which GetBoolean reads back through ParseBoolean.
                mapMsg_.SetBoolean(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBoolean()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetBytes(String name, byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytes(): name = " + name);
                Tr.Debug(tc, "SetBytes(): value = " + value);
            }
            try
            {
                // The checks run here and again in the four-argument overload, which also makes
                // the copy.
                CheckBodyWriteable("SetBytes(String, byte[])");
                CheckNotNullPropName(name, "SetBytes(String, byte[])");

                // Set length of new byte array to old one.
                int newLength;
                // A null array gets length 0 only so the call below is well formed. That overload
                // stores null, not an empty array, when the value is null.
                if (value != null)
                {
                    newLength = value.Length;
                }
                else
                {
                    newLength = 0;
                }

                // Take a copy using SetBytes
                this.SetBytes(name, value, 0, newLength);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
            }
        }

        /// <summary>
        /// SeeIMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public Object GetObject(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetObject()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetObject(): name = " + name);
            }
            Object result;
            // Byte arrays are returned as copies. Every other value is returned exactly as the
            // lookup gave it, null included, with no conversion.
            Object mObj = mapMsg_.GetObject(name);
            if (mObj is byte[])
            {
                byte[] mObjByteA = (byte[])mObj;
                byte[] copy = new byte[mObjByteA.Length];
                Array.Copy(mObjByteA, 0, copy, 0, mObjByteA.Length);
                result = copy;
            }
            else
            {
                result = mObj;
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetObject(): Obj = " + result);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetObject()");
            return result;
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public int GetInt(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetInt()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetInt(): name = " + name);
            }

            try
            {
                Object value = mapMsg_.GetObject(name);

                int result = 0;
                try
                {
                    // ParseInt32 in the base class decides which stored types convert to int. The
                    // finally traces Exit on both paths.
                    result = ParseInt32(value, name);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetInt(): Returns int : " + result);
                    }
                    return result;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetInt(): Error parsing object : " + e.ToString());
                    }
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetInt()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public String GetString(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetString()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetString(): name = " + name);
            }

            Object value = mapMsg_.GetObject(name);
            String result = null;
            // The rules run in order. Null stays null, and a String is returned as it is. A byte[]
            // is a format error. Any other value uses its ToString, so a stored Int32 42 gives
            // "42" and a Boolean true gives "True".
            if (value != null)
            {
                // Not null so parse
                result = value as String;

                if (result == null)
                {
                    // Its not a string. What is it?
                    if (value is byte[])
                    {
                        // Cant convert this so throw exception
                        XMSException e =
                                new MessageFormatException(GetBadConvertMessage(value, name, "String"));
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "GetString(): " + e.ToString());
                        }
                        throw e;
                    }

                    // Got something else, so convert it via its toString method.
                    result = value.ToString();
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetString()");
            return result;
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public Char GetChar(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetChar()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetChar(): name = " + name);
            }

            try
            {
                Object value = mapMsg_.GetObject(name);

                // Only a stored Char is accepted. There is no conversion from a one-character
                // string or from a number.
                if (value is Char)
                {
                    Char result = (Char)value;
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetChar(): Returns char : " + result);
                    }
                    return result;
                }

                // A null value does not return a default char. Instead it raises an error that
                // XMSErrUtil builds from the NullReferenceException type and a message key, with
                // the entry name as the insert.
                if (value == null)
                {
                    Type t = typeof(System.NullReferenceException);
                    String key = "FIELD_NOT_SET_CWSIA0105";
                    Object[] inserts = new Object[1];
                    inserts[0] = name;
                    throw XMSErrUtil.NewException(t, key, inserts, null, this, tc, null);
                }

                // Any other stored type, such as a String or an Int32, is a
                // MessageFormatException.
                XMSException e =
                    new MessageFormatException(GetBadConvertMessage(value, name, "Character"));
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetChar(): " + e.ToString());
                }
                throw e;

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetChar()");
            }
        }


        /// <summary>
        /// See IMapMessage interface.
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetObject(String name, Object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetObject()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetObject(): name = " + name);
                Tr.Debug(tc, "SetObject(): value = " + value);
            }
            try
            {

                // Same check order as the typed setters, before the value's type is examined.
                CheckBodyWriteable("SetObject");
                CheckNotNullPropName(name, "SetObject");
                // Only null, String, Char, Boolean, byte, Int16, Int32, Int64, float, Double and
                // byte[] are accepted; any other type, such as sbyte, UInt32 or decimal, is
                // rejected. A byte[] is passed on as given here, unlike SetBytes, which stores a
                // copy.
                if (value == null ||
                    value is String ||
                    value is Char ||
                    value is Boolean ||
                    value is byte ||
                    value is Int16 ||
                    value is Int32 ||
                    value is Int64 ||
                    value is float ||
                    value is Double ||
                    value is byte[])
                {
                    // Set property
                    mapMsg_.SetObject(name, value);
                    cachedMapToString_ = null;
                }
                else
                { 
                    // The error carries the rejected value's full type name, for example
                    // System.Decimal for a decimal. The value cannot be null here because null is
                    // accepted above.
                    Type t = typeof(MessageFormatException);
                    String key = "BAD_OBJECT_CWSIA0188";
                    Object[] inserts = new Object[1];
                    inserts[0] = value.GetType().FullName;
                    throw XMSErrUtil.NewException(t, key, inserts, null, this, tc, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetObject()");
            }
        }


        /// <summary>
        /// See IMapMessage interface
        /// </summary>
        /// <exception cref="XMSException" />
        public void SetShort(String name, Int16 value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetShort()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetShort(): name = " + name);
                Tr.Debug(tc, "SetShort(): value = " + value);
            }
            try
            {
                // Same check order as the other setters. GetShort reads the value back through
                // ParseInt16.
                CheckBodyWriteable("SetShort");
                CheckNotNullPropName(name, "SetShort");
                mapMsg_.SetShort(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetShort()");
            }
        }


        /// <summary>
        /// See Message interface.
        /// </summary>
        public override String ToString()
        {
            // The base text is rebuilt on every call; only the map part is cached.
            String result = base.ToString();

            if (cachedMapToString_ == null)
            {
                StringBuilder myMapString = new StringBuilder();
                try
                {
                    // Each entry becomes one line that starts with a newline. For example, entries
                    // a holding 1 and b holding null give a newline, "a = 1", a newline and "b =
                    // <null>". Values come through GetObject and string concatenation, so a byte
                    // array shows its type name, not its contents.
                    IEnumerator myEnum = MapNames;
                    while (myEnum.MoveNext())
                    {
                        String key = (String)myEnum.Current;
                        Object value = GetObject(key);
                        if(value == null) {
                            value = "<null>";
                        }
                        myMapString.Append("\n" + key + " = " + value);
                    }
                }
                    
                catch (XMSException)
                {
                }

                // Cached even when the walk stopped on an XMSException, so any partial listing is
                // reused until a setter clears it.
                cachedMapToString_ = myMapString.ToString();
            }
            result += cachedMapToString_;

            return result;
        }


        /// <summary>
        ///  Implementation of InstantiateMessage. See Message class
        /// </summary>       
        protected override IJsJmsMessage
            InstantiateMessage(ConnectionType connType)
        {


            if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateMessage()");
            IJsJmsMapMessage result;

            try
            {
                // Asks the factory for this connection type to create a map-bodied message. A
                // MessageCreateFailedException is traced and rethrown, and no field is changed.
                result = GetJmsMessageFactory(connType).
                            CreateJmsMapMessage();
            }
            catch (MessageCreateFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "InstantiateMessage(): Caught exception : " + e.ToString());
                }
                throw e;
            }

            // Apart from the wrapping constructor, this is the only place mapMsg_ is assigned. The
            // same object is returned as IJsJmsMessage, so map calls and base-class calls share
            // one message.
            mapMsg_ = result;

            if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateMessage()");

            return result;
        }

    }
}
