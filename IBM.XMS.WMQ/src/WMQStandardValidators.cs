namespace IBM.XMS.WMQ
{
    using System;
    using IBM.XMS;
    using System.Collections;


    /// <summary>Contains common validation code for WMQ XMS</summary>
    public class WMQStandardValidators
    {
        /// <summary>Constructor for Validation functions </summary>
        public WMQStandardValidators()
        { }

        /// <summary>
        /// WMQ PropertyValidator class for .NET
        /// </summary>
        [Serializable]
        public abstract class WMQPropertyValidator : WMQValidationInterface
        {
            /// <summary>
            /// Maps a domain constant to the property key name used in that domain; wrapped for
            /// synchronized access, unlike the two mapping tables below.
            /// </summary>
            protected internal System.Collections.Hashtable domainNames = Hashtable.Synchronized(new System.Collections.Hashtable());


            /// <summary>
            /// An hashtable containing hashtable of mappings between property values and canonical values
            /// </summary>
            protected internal System.Collections.Hashtable valueToCanMappings = new System.Collections.Hashtable();
            /// <summary>
            /// An hashtable containing hashtable of mappings between  canonical values and property values
            /// </summary>
            protected internal System.Collections.Hashtable valueFromCanMappings = new System.Collections.Hashtable();

            /// <summary>
            /// The integer constant indicating the mapping domain in use
            /// </summary>
            protected internal int mapperDomain;

            /// <summary>
            /// Base Constructor, sets the mapping domain by which the contained mappings are identified
            /// </summary>
            /// <param name="domain">integer constant denoting the domain</param>
            public WMQPropertyValidator(int domain)
            {
                mapperDomain = domain;

            }

            /// <summary>
            /// Encapsulates the method that has to be overidden by derived implementations providing specific validation code
            /// </summary>
            /// <param name="value">the object to be validated</param>
            /// <param name="parent">the XMS standard context containing the list being updated </param>
            /// <returns>true if the value is valid, false otherwise</returns>
            public abstract bool Validate(object value, object parent);

            /// <summary>
            /// copies the mappings of the form <propvalue, cannonicalvalue> to the form <cannonicalvalue, propvalue> as 
            /// this judicious copy will save on considerable processing time later
            /// </summary>
            protected internal virtual void ReverseValueMappings()
            {
                // Each domain's value-to-canonical table is inverted and stored under the same
                // domain key in valueFromCanMappings, so FromCanonical can look up by canonical
                // value instead of scanning. Run this after valueToCanMappings is filled; mappings
                // added later are not reflected until it runs again.
                IEnumerator valueCanMapIterator = valueToCanMappings.Keys.GetEnumerator();
                while (valueCanMapIterator.MoveNext())
                {
                    // Keys of valueToCanMappings must be boxed ints and values must be Hashtables,
                    // or these casts throw InvalidCastException.
                    int currentDomain = ((int)(valueCanMapIterator.Current));
                    System.Collections.Hashtable toCanonicalMapping = ((System.Collections.Hashtable)(valueToCanMappings[currentDomain]));
                    IEnumerator canValueIterator = toCanonicalMapping.Keys.GetEnumerator();
                    Hashtable fromCanonicalMapping = new System.Collections.Hashtable();
                    while (canValueIterator.MoveNext())
                    {
                        Object orgValue = canValueIterator.Current;
                        Object newValue = toCanonicalMapping[orgValue];
                        // If two property values map to the same canonical value, the later one
                        // enumerated wins, and Hashtable order is not defined, so the reverse
                        // lookup for that canonical value is not predictable.
                        fromCanonicalMapping[newValue] = orgValue;
                    }
                    valueFromCanMappings[currentDomain] = fromCanonicalMapping;
                }

            }

            /// <summary>
            /// takes in a key-Value pair in the canonical domain and converts it appropriately to the current domain
            /// </summary>
            /// <param name="keyIn">the property key in the canonical domain</param>
            /// <param name="valueIn">the property value in the canonical domain</param>
            /// <returns>the tuple of <currentdomain, converted key, converted value></returns>
            public virtual WMQPropertyValidatorDataType FromCanonical(string keyIn, Object valueIn)
            {
                // The key returned is the name registered for this instance's domain, not keyIn;
                // if no name is registered for the domain the key is null.
                string newPropKeyName = ((string)(domainNames[mapperDomain]));
                Object newPropValue;


                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL)
                {
                    newPropValue = valueIn;
                }
                else
                {
                    // With no table for this domain the value passes through unchanged, but with a
                    // table a value that has no entry comes back as null, not as the input.
                    System.Collections.Hashtable fromCanMap = ((System.Collections.Hashtable)(valueFromCanMappings[mapperDomain]));
                    if (fromCanMap == null)
                    {
                        newPropValue = valueIn;
                    }
                    else
                    {
                        // A null valueIn makes the Hashtable indexer throw ArgumentNullException.
                        newPropValue = fromCanMap[valueIn];
                    }
                }


                return new WMQPropertyValidatorDataType(newPropKeyName, newPropValue);
            }


            /// <summary>
            /// Gets the domain name to which this instance maps
            /// </summary>
            /// <param name="domain">indicates which domainName you require</param>
            /// <returns>the string name of the domain</returns>
            public virtual string GetDomainName(int domain)
            {
                try
                {

                    // A missing domain gives null from the Hashtable indexer, and a string cast of
                    // null does not throw, so the catch does not affect that case.
                    return ((string)(domainNames[domain]));

                }
                catch (System.NullReferenceException)
                {
                    return null;
                }

            }



            /// <summary>
            /// takes in a key-Value pair in the current domain and converts it appropriately to the canonical domain
            /// </summary>
            /// <param name="keyIn">the property key in this current domain</param>
            /// <param name="valueIn">the property value in the current domain</param>
            /// <returns>the tuple of <currentdomain, converted key, converted value></returns>
            public virtual WMQPropertyValidatorDataType ToCanonical(string keyIn, Object valueIn)
            {
                // The result key is always the canonical domain's registered name, whatever keyIn
                // was.
                string newPropKeyName = ((string)(domainNames[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL]));
                Object newPropValue;

                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL)
                {
                    newPropValue = valueIn;
                }
                else
                {
                    // Same rules as FromCanonical: no table means the value is passed through, a
                    // table with no entry for the value yields null, and a null value throws.
                    System.Collections.Hashtable toCanMap = ((System.Collections.Hashtable)(valueToCanMappings[mapperDomain]));
                    if (toCanMap == null)
                    {
                        newPropValue = valueIn;
                    }
                    else
                    {
                        newPropValue = toCanMap[valueIn];
                    }
                }


                return new WMQPropertyValidatorDataType(newPropKeyName, newPropValue);

            }

            /// <summary>
            /// default implmentation of CrossPropertyValidate always returns true, override this to do 
            /// rolled up checks on the Property Context as a whole
            /// </summary>
            /// <param name="parent"> the parent XMSPc</param>
            /// <returns>Always true</returns>
            public virtual bool CrossPropertyValidate(Object parent)
            {

                return true;
            }
        }




        /// <summary>
        /// A WMQ Property validator for string property values
        /// </summary>
        [Serializable]
        public abstract class WMQStringPropertyValidator : WMQPropertyValidator
        {
            /// <summary>
            /// Base Constructor, Derived from base clase WMQPropertyValidator, sets the Domain ID for this instance
            /// </summary>
            /// <param name="domain">integer constant denoting the domain ID</param>
            public WMQStringPropertyValidator(int domain)
                : base(domain)
            {

            }
            /// <summary>
            /// Validate that the value being stored is a String, or null
            /// </summary>
            /// <param name="value">the object to be validated</param>
            /// <param name="parent">the parent containing this validatorInstance, usually the PCPc or the name of the WMQDestination if this is being allocated to a queue  </param>
            /// <returns>true if the value being stored is a String, or null</returns>
            public override bool Validate(Object value, Object parent)
            {
                // Null counts as a valid string value here, unlike the queue and channel name
                // validators, which reject it.
                if (!(value is String) && value != null)
                {
                    return false;
                }
                return true;
            }
        }


        /// <summary>
        /// A WMQ Property validator for Int property values
        /// </summary>
        [Serializable]
        public abstract class WMQIntPropertyValidator : WMQPropertyValidator
        {
            /// <summary>
            /// Base Constructor, Derived from base clase WMQPropertyValidator, sets the Domain ID for this instance
            /// </summary>
            /// <param name="domain">integer constant denoting the domain ID</param>
            public WMQIntPropertyValidator(int domain)
                : base(domain)
            {

            }
            /// <summary>
            /// a function to perform property specific validations if any on the Property being verfied
            /// </summary>
            /// <param name="value">the object to be validated</param>
            /// <param name="parent">the parent containing this validatorInstance, usually the PCPc or the name of the WMQDestination if this is being allocated to a queue  </param>
            /// <returns>boolean if the validation resulted in a positive or negative conclusion</returns>
            public override bool Validate(Object value, Object parent)
            {
                // A numeric string is accepted when Int32.Parse succeeds, e.g. "42" passes and
                // "4.2" fails. The parsed value only decides the result and is not handed back to
                // the caller.
                if (value is String)
                {
                    try
                    {
                        // A string outside the Int32 range throws OverflowException, which is not
                        // caught, so it reaches the caller instead of returning false.
                        value = Int32.Parse((String)value);
                    }
                    catch (System.FormatException)
                    {
                        return false;
                    }

                }
                // Only a boxed int passes; long, short or other numeric types return false even
                // when their value fits.
                if (!(value is int))
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// A WMQ Property validator for String property values that must be valid Queue Names
        /// Queue Names are only upto 48 Characters long
        /// </summary>
        [Serializable]
        public abstract class WMQQueueNamePropertyValidator : WMQStringPropertyValidator
        {
            /// <summary>
            /// Base Constructor, Derived from base clase WMQPropertyValidator, sets the Domain ID for this instance
            /// </summary>
            /// <param name="domain">integer constant denoting the domain ID</param>
            public WMQQueueNamePropertyValidator(int domain)
                : base(domain)
            {

            }
            /// <summary>
            /// Ensure that the value stored is a String of up to the maximum allowed length for a QueueName
            /// </summary>
            /// <param name="value">The object to be validated</param>
            /// <param name="parent">The containing PCPc or destination name</param>
            /// <returns>true if the value is a valid QueueName, false otherwise</returns>
            public override bool Validate(Object value, Object parent)
            {
                // A null value is not a string, so it returns false before the length check. An
                // empty string passes.
                if (value is string)
                {
                    string val = (String)(value);
                    // Lengths from 0 to 48 characters pass, e.g. 48 passes and 49 fails; no
                    // character set is checked.
                    if (val == null || val.Length > 48) { return false; }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// A WMQ Property validator for String property values that must be valid Channel Names
        /// Channel Names are only upto 20 Characters long
        /// </summary>
        [Serializable]
        public abstract class WMQChannelNamePropertyValidator : WMQStringPropertyValidator
        {
            /// <summary>
            /// Base Constructor, Derived from base clase WMQPropertyValidator, sets the Domain ID for this instance
            /// </summary>
            /// <param name="domain">integer constant denoting the domain ID</param>
            public WMQChannelNamePropertyValidator(int domain)
                : base(domain)
            {

            }

            /// <summary>
            /// checks if the value being stored is a valid channel name
            /// </summary>
            /// <param name="value">The object to be validated</param>
            /// <param name="parent">The containing PCPc or destination name</param>
            /// <returns>true if the value is a valid ChannelName, false otherwise</returns>
            public override bool Validate(Object value, Object parent)
            {
                // Null returns false here even though the base string validator accepts it.
                if (value is string)
                {
                    string val = (String)(value);
                    //String is used to check that the strings length doesn't exceed the maximum channel name size by mistake.
                    if (val == null || val.Length > 20) { return false; }
                    // Lengths from 0 to 20 characters pass; the content of the name is not
                    // checked.
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A WMQ Property validator for Boolean property values
        /// </summary>
        [Serializable]

        public abstract class WMQBooleanPropertyValidator : WMQPropertyValidator
        {
            /// <summary>
            /// Base Constructor, Derived from			            base clase WMQPropertyValidator, sets the Domain ID for this instance
            /// </summary>
            /// <param name="domain">integer constant denoting the domain ID</param>
            public WMQBooleanPropertyValidator(int domain)
                : base(domain)
            {

            }
            /// <summary>
            /// a function to perform property specific validations if any on the Property being verfied
            /// </summary>
            /// <param name="value">the object to be validated</param>
            /// <param name="parent">the parent containing this validatorInstance, usually the PCPc or the name of the WMQDestination if this is being allocated to a queue  </param>
            /// <returns>boolean if the validation resulted in a positive or negative conclusion</returns>
            public override bool Validate(Object value, Object parent)
            {
                if (value is string)
                {
                    // The match ignores case, so "true", "Yes" and "YES" all count as true.
                    // ToUpper follows the current culture.
                    if ((value != null &&
                        (((string)(value)).ToUpper().Equals("TRUE".ToUpper())
                         || ((string)(value)).ToUpper().Equals("YES".ToUpper()))))
                    {
                        value = true;
                    }
                    else
                    {
                        if (value != null &&
                            (((string)(value)).ToUpper().Equals("FALSE".ToUpper())
                            || ((string)(value)).ToUpper().Equals("NO".ToUpper())))
                        {
                            value = false;
                        }
                    }

                }

                // A string other than true, yes, false or no is left as a string and fails here;
                // the converted value is not returned to the caller.
                if (!(value is Boolean))
                {
                    return false;
                }
                return true;
            }


        }




        /// <summary>
        /// A WMQ Property validator for Trivial property values
        /// Trivial validation, just returns true, Always
        /// </summary>
        [Serializable]
        public abstract class WMQTrivialPropertyValidator : WMQPropertyValidator
        {
            /// <summary>
            /// Base Constructor, Derived from base clase WMQPropertyValidator, sets the Domain ID for this instance
            /// </summary>
            /// <param name="domain">integer constant denoting the domain ID</param>
            public WMQTrivialPropertyValidator(int domain)
                : base(domain)
            {

            }

            /// <summary>
            /// Return true always
            /// </summary>
            /// <param name="value">the object to be validated(Ignored)</param>
            /// <param name="parent">the parent containing this validatorInstance, usually the PCPc or the name of the WMQDestination if this is being allocated to a queue  (Ignored)</param>
            /// <returns>Always true</returns>
            public override bool Validate(Object value, Object parent)
            {
                // The value is not examined, so any object, including null, is accepted.
                return true;
            }
        }
    }
}
