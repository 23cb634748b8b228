using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;
namespace IBM.XMS.Client.WMQ
{
    using PCIM = Impl.XmsPropertyContextImpl;
    /// <summary>
    /// Wraps a delegate XmsPropertyContext and forwards every typed get and set to it, adding trace
    /// output. Password values are masked in trace on the string and object paths. The caching,
    /// mapping and validation members are inert here: they return null, false or true and store
    /// nothing.
    /// </summary>
    public class WmqPropertyContext : XmsPropertyContext, XmsReadablePropertyContext, IValidationInterface, IPropertyCache
    {
        protected internal XmsPropertyContext xmsPropertyContext;
        private Hashtable propertyValidators;
        /// <summary>
        /// Leaves xmsPropertyContext null, so any later getter would reach the FFDC path in
        /// CheckNotNullDelegate. Being private, it cannot be reached from outside the class.
        /// </summary>
        private WmqPropertyContext() // Constructor should not ever be invoked without an <code > XmsPropertyContext </code> or <code> Hashtable </code>
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyContext_ctor()");


            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqPropertyContext_ctor()");

        }

        protected internal WmqPropertyContext(XmsPropertyContext xmsProps)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyContext_ctor(XmsPropertyContext)");


            // A null delegate is replaced by a fresh, empty PCIM, so an instance built through
            // this constructor always has a store to forward to.
            if (xmsProps == null)
            {
                xmsPropertyContext = new PCIM();
            }
            else
            {
                xmsPropertyContext = xmsProps;
                // A delegate that implements the callback interface is given a back-reference to
                // this wrapper, which makes the two objects refer to each other.
                if (xmsProps is ProviderPropertyContextCallback)
                {
                    ((ProviderPropertyContextCallback)xmsProps).ProviderPropertyContext = this;

                }

            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqPropertyContext_ctor(XmsPropertyContext)");

        }


        /// <summary>
        /// Behaves the same as the one-argument constructor, and also keeps the validator table.
        /// The table is only stored here; no member shown reads it, and null is accepted.
        /// </summary>
        protected internal WmqPropertyContext(XmsPropertyContext xmsProps, Hashtable propertyValidators)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyContext_ctor(XmsPropertyContext,Hashtable)");


            if (xmsProps == null)
            {
                xmsPropertyContext = new PCIM();
            }
            else
            {
                xmsPropertyContext = xmsProps;
                if (xmsProps is ProviderPropertyContextCallback)
                {
                    ((ProviderPropertyContextCallback)xmsProps).ProviderPropertyContext = this;

                }

            }
            // Stored as given, with no copy, so later changes the caller makes to the table are
            // visible through this field.
            this.propertyValidators = propertyValidators;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqPropertyContext_ctor(XmsPropertyContext,Hashtable)");



        }



        /// <summary> Returns the list of valid property names.
        /// 
        /// </summary>
        /// <returns> Enumeration of property names.
        /// </returns>
        public virtual IEnumerator PropertyNames
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "PropertyNames.get()");

                // Check that xmsPropertyContext instance variable is non-null.
                CheckNotNullDelegate();

                // The cast assumes that the delegate also implements XmsReadablePropertyContext.
                // If it does not, an InvalidCastException is thrown here, and every getter below
                // relies on the same cast.
                IEnumerator propertyNames = xmsPropertyContext.PropertyNames;

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PropertyNames.Get() via WmqPropertyContext", propertyNames);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "PropertyNames.get()");

                return propertyNames;
            }

        }


        /// <summary> Set the batch properties.
        /// 
        /// </summary>
        /// <param name="batchProperties">
        /// </param>
        public virtual Hashtable BatchProperties
        {
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "BatchProperties.get()");

                // No null check is made here, so a null delegate raises NullReferenceException
                // rather than going through the FFDC report.
                xmsPropertyContext.BatchProperties = value;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "BatchProperties.get()");

            }

        }


        /// <summary> Sets the property context.
        /// 
        /// </summary>
        /// <param name="xmsPropertyContextParameter">
        /// </param>
        public virtual XmsPropertyContext PropertyContext
        {
            set
            {

                if (tc.EntryEnabled)
                    Tr.Entry(tc, "PropertyContext.set()");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "setPropertyContext(XmsPropertyContext)", value);

                // Unlike the constructors, a null value is stored as is and not replaced. The
                // getters will then report through FFDC before dereferencing it.
                xmsPropertyContext = value;
                // The back-reference is set again for each new delegate. The previous delegate
                // keeps its reference to this wrapper.
                if (value is ProviderPropertyContextCallback)
                {
                    ((ProviderPropertyContextCallback)value).ProviderPropertyContext = this;

                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "PropertyContext.set()");

            }

        }


        /// <summary> Check if instance variable is non-null.
        /// </summary>
        private void CheckNotNullDelegate()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckNotNullDelegate()");

            // Only writes an FFDC record and does not throw. The caller carries on and fails with
            // NullReferenceException when it calls the null delegate.
            if (xmsPropertyContext == null)
            {
                Hashtable info = new Hashtable();
                info["message"] = "XmsPropertyContext delegate is null";
                info["object"] = this;

                FFDCFilter.WriteFFST("CheckNotNullDelegate()", "XM003003",
                    tc, info);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CheckNotNullDelegate()");

        }


        /// <summary> Clears a cached value.
        /// 
        /// </summary>
        /// <param name="key">
        /// </param>
        public virtual void ClearCachedValue(string key)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearCachedValue(String)");


            if (tc.EntryEnabled)
                Tr.Exit(tc, "ClearCachedValue(String)");

        }


        /// <summary> Compares this WmqPropertyContext with an object for equality.
        /// 
        /// </summary>
        /// <param name="o">
        /// </param>
        public override bool Equals(System.Object o)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Equals(Object)");

            // Two contexts are equal only when both enumerate the same number of names and every
            // name in this one exists in the other with an equal value. For example, names {A,B}
            // against {B,A} with the same values are equal, while {A} against {A,B} is unequal
            // because the second enumerator still has an element after the loop.
            if (o == null)
                return (false);

            if (!(o is WmqPropertyContext))
                return (false);

            WmqPropertyContext other = (WmqPropertyContext)o;
            try
            {
                IEnumerator propNames1 = this.PropertyNames;
                IEnumerator propNames2 = other.PropertyNames;

                while (propNames1.MoveNext())
                {
                    // Advancing the other enumerator once per step compares only the counts; which
                    // names it yields is never inspected, so order does not matter.
                    if (!propNames2.MoveNext())
                        return (false);

                    string key = (string)propNames1.Current;

                    if (!other.PropertyExists(key))
                        return (false);

                    Object value1 = this.GetObjectProperty(key);
                    Object value2 = other.GetObjectProperty(key);

                    // Two nulls count as a match. A null on only one side is a mismatch.
                    if ((value1 == null && value2 != null) || (value1 != null && value2 == null))
                        return (false);

                    // Uses the value's own Equals, so byte[] values are compared by reference and
                    // two arrays with equal contents still count as different.
                    if (value1 != null && !value1.Equals(value2))
                        return (false);

                }



                // Catches the case where the other context has extra names beyond all of ours.
                if (propNames2.MoveNext())
                    return (false);

            }
            catch (System.Exception e) //catch any runtime exceptions like NullPointerException etc
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                // Any exception during comparison, such as a failed cast of a name to string or a
                // null delegate, makes the result false instead of escaping from Equals.
                return (false);
            }
            finally
            {


                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Equals(Object)");

            }

            return (true);


        }


        /// <summary> Returns the value of the cached value for the same configuration
        /// item as the supplied key name. If no value is cached, or the supplier
        /// was unable to cache a value, then null is returned.
        /// 
        /// </summary>
        /// <param name="key">
        /// </param>
        public virtual System.Object GetCachedValue(string key)
        {
            return (null);

        }


        /// <summary> Gets all the cached values from all the Valid properties</summary>
        public virtual void GetCachedValueAll(Hashtable props)
        {
            return;

        }


        /// <summary> Maps a canonical property name to the provider property name.
        /// 
        /// </summary>
        /// <param name="keyIn">
        /// </param>
        public virtual string GetCanonicalKey(string keyIn)
        {
            return (null);

        }


        /// <summary> Maps a canonical value to a provider value for a property</summary>
        public virtual System.Object MapFromCanonical(string keyIn, object valueIn)
        {
            return (null);

        }


        /// <summary> Maps a provider value to a canonical value for a property</summary>
        public virtual ArrayList MapToCanonical(string keyIn, object valueIn)
        {
            return (null);

        }


        /// <summary> Sets a cached value for the supplied key.
        /// 
        /// </summary>
        /// <param name="key">
        /// </param>
        public virtual bool SetCachedValue(string key, System.Object value)
        {
            return (false);

        }



        /// <summary> Throws a validation exception.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        /// <exception cref= "XMSException">
        /// </exception>
        protected internal virtual void ThrowValidationException(System.String name, System.Object value, System.Exception linkedException)
        {
            if (tc.DebugEnabled)
            {
                // The password value is replaced by asterisks in trace; every other property name
                // is traced with its real value.
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Debug(tc, "ThrowValidationException(String,Object,Exception) via WMQPropertyContext", name, "********", linkedException);
                else
                    Tr.Debug(tc, "ThrowValidationException(String,Object,Exception) via WMQPropertyContext", name, value, linkedException);
            }
            Exception newException = linkedException;
            XMSException xmsEx = null;

            // An XMSException is rethrown unchanged. Any other exception, including null, is
            // wrapped in an INVALID_VALUE exception that names the property, with the password
            // value masked, and links the original as the cause.
            if (!(linkedException is XMSException))
            {

                xmsEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { name, "XMSC_PASSWORD".Equals(name) ? "********" : value }, null, null);
                xmsEx.LinkedException = linkedException;
                newException = xmsEx;
            }

            // The cast always succeeds, because newException is either the original XMSException
            // or the newly built wrapper.
            XMSException validationException = (XMSException)newException;
            if (tc.DebugEnabled)
                Tr.Exception(tc, validationException);
            throw validationException;

        }


        /// <summary> Validates the supplied property.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual bool ValidateProperty(System.String name, System.Object value)
        {
            return true;
        }

        /// <summary> Cross Property Validation.
        /// </summary>
        public virtual System.String CrossPropertyValidate()
        {
            return null;
        }


        /// <summary> Clears all cached values.</summary>
        public virtual void ClearCachedValueAll()
        {
            return;

        }


        /// <summary> Checks if a particular key is cached or not
        /// </summary>
        public virtual bool ContainsCachedValue(String key)
        {
            return (false);

        }


        /// <summary> Returns the hash code for this WmqPropertyContext.
        /// 
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the identity hash, which is not derived from the property values that Equals
            // compares. Two contexts that compare equal can therefore have different hash codes.
            return (base.GetHashCode());
        }


        /// <summary> Returns the value of a boolean property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual bool GetBooleanProperty(string name)
        {
            CheckNotNullDelegate();
            bool returnValue = xmsPropertyContext.GetBooleanProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetBooleanProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of a byte property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual byte GetByteProperty(string name)
        {
            CheckNotNullDelegate();
            byte returnValue = xmsPropertyContext.GetByteProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetByteProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of a byt[ ] property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
		public virtual byte[] GetBytesProperty(string name)
		{
            CheckNotNullDelegate();
            byte[] returnValue = xmsPropertyContext.GetBytesProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetBytesProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;

        }


        /// <summary> Returns the value of a byte property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual short GetSignedByteProperty(string name)
        {
            CheckNotNullDelegate();
            short returnValue = xmsPropertyContext.GetSignedByteProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetSignedByteProperty(String) via WMQPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of a char property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual char GetCharProperty(string name)
        {
            CheckNotNullDelegate();
            char returnValue = xmsPropertyContext.GetCharProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetCharProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of a double property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual double GetDoubleProperty(string name)
        {
            CheckNotNullDelegate();
            double returnValue = xmsPropertyContext.GetDoubleProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetDoubleProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of a float property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual float GetFloatProperty(string name)
        {
            CheckNotNullDelegate();
            float returnValue = xmsPropertyContext.GetFloatProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetFloatProperty(String)  via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of an int property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual int GetIntProperty(string name)
        {
            CheckNotNullDelegate();
            int returnValue = xmsPropertyContext.GetIntProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetIntProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of a long property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual long GetLongProperty(string name)
        {
            CheckNotNullDelegate();
            long returnValue = xmsPropertyContext.GetLongProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetLongProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Returns the value of an object property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual object GetObjectProperty(string name)
        {
            CheckNotNullDelegate();
            System.Object returnValue = xmsPropertyContext.GetObjectProperty(name);

            if (tc.DebugEnabled)
            {
                // Only the object and string getters mask the password. The other typed getters
                // trace their values without checking the name.
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Debug(tc, "GetObjectProperty(String) via WmqPropertyContext", "********");
                else
                    Tr.Debug(tc, "GetObjectProperty(String) via WmqPropertyContext", returnValue);
            }

            return returnValue;
        }


        /// <summary> Returns the value of a short property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual short GetShortProperty(string name)
        {
            CheckNotNullDelegate();
            short returnValue = xmsPropertyContext.GetShortProperty(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetShortProperty(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> GetStringProperty
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        public virtual string GetStringProperty(string name)
        {
            CheckNotNullDelegate();
            String returnValue = xmsPropertyContext.GetStringProperty(name);

            if (tc.DebugEnabled)
            {
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Debug(tc, "GetStringProperty(String) via WmqPropertyContext", "********");
                else
                    Tr.Debug(tc, "GetStringProperty(String)via WmqPropertyContext", returnValue);
            }

            return returnValue;
        }


        /// <summary> Checks if the specified property is set in this context.
        /// 
        /// </summary>
        public virtual bool PropertyExists(string name)
        {
            CheckNotNullDelegate();
            bool returnValue = xmsPropertyContext.PropertyExists(name);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "PropertyExists(String) via WmqPropertyContext", returnValue);

            return returnValue;
        }


        /// <summary> Sets a boolean property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetBooleanProperty(string name, bool value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetBooleanProperty(String,boolean) via WmqPropertyContext", name, value);

            // The typed setters only add trace output. Conversion and storage are left to the
            // delegate through SetObjectProperty.
            SetObjectProperty(name, value);
        }


        /// <summary> Sets a byte property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetByteProperty(string name, byte value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "setByteProperty(String,byte) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a byte[ ] property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
		public virtual void SetBytesProperty(string name, byte[] value)
		{
            if (tc.DebugEnabled)
                Tr.Debug(tc, "setBytesProperty(String,byte [ ]) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a byte property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetSignedByteProperty(string name, short value)
        {
            // The trace text names SetBytesProperty even though this method stores a signed-byte
            // value held as short.
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetBytesProperty(String,byte [ ]) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a char property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetCharProperty(string name, char value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetCharProperty(String,char) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a double property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetDoubleProperty(string name, double value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetDoubleProperty(String,double) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a float property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetFloatProperty(string name, float value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetFloatProperty(String,float) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a short property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetShortProperty(string name, short value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetShortProperty(String,short) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets an int property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetIntProperty(string name, int value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetIntProperty(String,int) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a long property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetLongProperty(string name, long value)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetLongProperty(String,long) via WmqPropertyContext", name, value);

            SetObjectProperty(name, value);
        }


        /// <summary> Sets a string property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetStringProperty(string name, string value)
        {
            if (tc.DebugEnabled)
            {
                if ("XMSC_PASSWORD".Equals(name))
                    Tr.Debug(tc, "setStringProperty(String,String) via WmqPropertyContext", name, "*********");
                else
                    Tr.Debug(tc, "setStringProperty(String,String) via WmqPropertyContext", name, value);
            }

            SetObjectProperty(name, value);
        }


        /// <summary> Sets an object property with a given name.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// </param>
        public virtual void SetObjectProperty(string name, object value)
        {
            // Traces the value, with the password value replaced by asterisks.
            if (tc.DebugEnabled)
                Tr.Debug(tc, "setObjectProperty(String,Object) via WmqPropertyContext", name, "XMSC_PASSWORD".Equals(name) ? "********" : value);

            // Every typed setter ends here. There is no null check on the delegate and no
            // validation, and values are passed on boxed.
            xmsPropertyContext.SetObjectProperty(name, value);
        }

        /// <summary>
        /// Registered once per type; every Entry, Exit and Debug call in this class is gated on
        /// this component's flags, so no trace work is done unless tracing is enabled.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqPropertyContext), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");
    }
}
